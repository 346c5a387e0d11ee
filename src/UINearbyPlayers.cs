using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Arrows on the screen edge pointing at cars in the region of interest that are off screen and
/// within m_range of the local car. Cars report their positions as they move.
/// </summary>
public class UINearbyPlayers : MonoBehaviour
{
	[Header("Template Set Up")]
	[SerializeField] private Image m_template = null;
	[SerializeField] private RectTransform m_canvas = null;

	[Header("Settings")]
	[SerializeField] private float m_range = 60f;
	// Arrows keep this far (as a fraction of the screen) from the edges.
	[SerializeField] private float m_edgeMargin = 0.05f;

	private Dictionary<Car, Vector3> m_positions = new Dictionary<Car, Vector3>();
	private Dictionary<Car, Image> m_arrows = new Dictionary<Car, Image>();

	private void OnEnable()
	{
		m_template.gameObject.SetActive(false);
	}

	public void RefreshCarPosition(Car car, Vector3 position)
	{
		m_positions[car] = position;
		if (!m_arrows.ContainsKey(car))
		{
			Image arrow = Instantiate(m_template, m_template.transform.parent, false);
			arrow.gameObject.SetActive(false);
			m_arrows.Add(car, arrow);
		}
	}

	public void RemoveCar(Car car)
	{
		Image arrow;
		if (m_arrows.TryGetValue(car, out arrow))
		{
			if (arrow != null)
			{
				Destroy(arrow.gameObject);
			}
			m_arrows.Remove(car);
		}
		m_positions.Remove(car);
	}

	private void LateUpdate()
	{
		Camera cam = Camera.main;
		Car localCar = Car.LocalPlayerCar;

		foreach (KeyValuePair<Car, Image> pair in m_arrows)
		{
			Vector3 position = m_positions[pair.Key];
			if (cam == null || localCar == null || pair.Key == null || pair.Key.IsDead || Vector3.Distance(position, localCar.transform.position) > m_range)
			{
				pair.Value.gameObject.SetActive(false);
				continue;
			}

			Vector3 viewportPos = cam.WorldToViewportPoint(position);
			bool onScreen = viewportPos.z > 0f && viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f;
			pair.Value.gameObject.SetActive(!onScreen);
			if (onScreen)
			{
				continue;
			}

			// Direction from the screen centre; behind the camera the projection is mirrored, so
			// it is turned round.
			Vector2 direction = new Vector2(viewportPos.x - 0.5f, viewportPos.y - 0.5f);
			if (viewportPos.z < 0f)
			{
				direction = -direction;
			}
			if (direction == Vector2.zero)
			{
				direction = Vector2.down;
			}

			// Scaled until it meets the margin box: with margin 0.05 a car at viewport (1.3, 0.7)
			// gets its arrow at (0.95, 0.6125).
			float half = 0.5f - m_edgeMargin;
			float scale = half / Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
			Vector2 edge = direction * scale + new Vector2(0.5f, 0.5f);

			pair.Value.transform.localPosition = new Vector3(edge.x * m_canvas.rect.width, edge.y * m_canvas.rect.height);
			pair.Value.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}
	}
}
