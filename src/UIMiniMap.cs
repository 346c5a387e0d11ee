using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map of the play area, which is the game's region-of-interest grid. Cars in view have icons;
/// the room's map updates give pips for where every player is; a wreck leaves an explosion mark
/// for m_explosionTime seconds.
/// </summary>
public class UIMiniMap : MonoBehaviour
{
	[Header("Template Set Up")]
	[SerializeField] private RectTransform m_map = null;
	[SerializeField] private Image m_carIconTemplate = null;
	[SerializeField] private Image m_pipTemplate = null;
	[SerializeField] private Image m_explosionTemplate = null;

	[Header("Settings")]
	[SerializeField] private Color m_localCarColour = Color.white;
	[SerializeField] private float m_explosionTime = 2f;

	private Dictionary<Car, Image> m_carIcons = new Dictionary<Car, Image>();
	private List<Image> m_pips = new List<Image>();
	private List<KeyValuePair<Image, float>> m_explosions = new List<KeyValuePair<Image, float>>();

	private void OnEnable()
	{
		m_carIconTemplate.gameObject.SetActive(false);
		m_pipTemplate.gameObject.SetActive(false);
		m_explosionTemplate.gameObject.SetActive(false);
	}

	/// <summary>
	/// The car's icon leaves the map; Update gives it a new one once the car is back in view.
	/// </summary>
	public void FireExplosion(Car car)
	{
		Image icon;
		if (m_carIcons.TryGetValue(car, out icon))
		{
			m_carIcons.Remove(car);
			if (icon != null)
			{
				Destroy(icon.gameObject);
			}
		}
	}

	public void AddExplosion(Car car, Vector3 position)
	{
		FireExplosion(car);

		Image explosion = Instantiate(m_explosionTemplate, m_explosionTemplate.transform.parent, false);
		explosion.transform.localPosition = WorldToMap(position);
		explosion.gameObject.SetActive(true);
		m_explosions.Add(new KeyValuePair<Image, float>(explosion, Time.time + m_explosionTime));
	}

	/// <summary>
	/// Each pair of bytes is a region-of-interest cell (x, then y) holding a player; a trailing odd
	/// byte is ignored.
	/// </summary>
	public void SetPips(byte[] locations)
	{
		int count = locations == null ? 0 : locations.Length / 2;
		while (m_pips.Count < count)
		{
			m_pips.Add(Instantiate(m_pipTemplate, m_pipTemplate.transform.parent, false));
		}

		for (int i = 0; i < m_pips.Count; i++)
		{
			m_pips[i].gameObject.SetActive(i < count);
			if (i < count)
			{
				Vector3 cellCentre = Game.Instance.m_ROIOffset + new Vector3((locations[i * 2] + 0.5f) * Game.Instance.m_ROISize, 0f, (locations[i * 2 + 1] + 0.5f) * Game.Instance.m_ROISize);
				m_pips[i].transform.localPosition = WorldToMap(cellCentre);
			}
		}
	}

	private void Update()
	{
		for (int i = 0; i < m_explosions.Count; i++)
		{
			if (m_explosions[i].Value <= Time.time)
			{
				Destroy(m_explosions[i].Key.gameObject);
				m_explosions.RemoveAt(i--);
			}
		}

		if (Game.Instance == null)
		{
			return;
		}

		foreach (Car car in Car.m_allCarsList)
		{
			bool shown = !car.ForUI && !car.IsDead && !car.IsDisabledForROI && car.gameObject.activeInHierarchy;
			Image icon;
			if (!m_carIcons.TryGetValue(car, out icon))
			{
				if (!shown)
				{
					continue;
				}
				icon = Instantiate(m_carIconTemplate, m_carIconTemplate.transform.parent, false);
				if (car == Car.LocalPlayerCar)
				{
					icon.color = m_localCarColour;
				}
				m_carIcons.Add(car, icon);
			}

			icon.gameObject.SetActive(shown);
			icon.transform.localPosition = WorldToMap(car.transform.position);
		}
	}

	/// <summary>
	/// The grid spans m_ROICount cells of m_ROISize from m_ROIOffset, drawn over the whole map
	/// rectangle: x maps to the map's x and z to its y.
	/// </summary>
	private Vector3 WorldToMap(Vector3 position)
	{
		Game game = Game.Instance;
		float u = (position.x - game.m_ROIOffset.x) / (game.m_ROICount.x * game.m_ROISize);
		float v = (position.z - game.m_ROIOffset.z) / (game.m_ROICount.y * game.m_ROISize);
		Rect rect = m_map.rect;
		return new Vector3(rect.xMin + Mathf.Clamp01(u) * rect.width, rect.yMin + Mathf.Clamp01(v) * rect.height);
	}
}
