using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label over every other car in view with its leaderboard position and nickname. A label is
/// made when its car is first seen alive and in the region of interest, and removed on request.
/// </summary>
public class UICarLabels : MonoBehaviour
{
	private class Label
	{
		public Text m_text;
		public string m_nickname;
		public int m_position;
	}

	[Header("Template Set Up")]
	[SerializeField] private Text m_template = null;
	[SerializeField] private RectTransform m_canvas = null;
	[SerializeField] private Vector3 m_worldOffset = new Vector3(0f, 2f, 0f);
	// {0} is the leaderboard position, {1} the nickname.
	[SerializeField] private string m_positionFormat = "{0}. {1}";

	private Dictionary<Car, Label> m_labels = new Dictionary<Car, Label>();

	private void OnEnable()
	{
		m_template.gameObject.SetActive(false);
	}

	public void UpdateLeaderboardPosition(Car car, int position)
	{
		Label label;
		if (m_labels.TryGetValue(car, out label))
		{
			label.m_position = position;
			Refresh(label);
		}
	}

	public void UpdateNickname(Car car, string nickname)
	{
		Label label;
		if (m_labels.TryGetValue(car, out label))
		{
			label.m_nickname = nickname;
			Refresh(label);
		}
	}

	public void RemoveLabel(Car car)
	{
		Label label;
		if (m_labels.TryGetValue(car, out label))
		{
			Destroy(label.m_text.gameObject);
			m_labels.Remove(car);
		}
	}

	private void LateUpdate()
	{
		List<Car> gone = new List<Car>();
		foreach (Car car in m_labels.Keys)
		{
			if (car == null)
			{
				gone.Add(car);
			}
		}
		foreach (Car car in gone)
		{
			RemoveLabel(car);
		}

		foreach (Car car in Car.m_allCarsList)
		{
			if (car != Car.LocalPlayerCar && !car.ForUI && !car.IsDead && !car.IsDisabledForROI && car.gameObject.activeInHierarchy && !m_labels.ContainsKey(car))
			{
				Label label = new Label();
				label.m_text = Instantiate(m_template, m_template.transform.parent, false);
				label.m_text.gameObject.SetActive(true);
				label.m_nickname = car.Nickname;
				label.m_position = car.LeaderboardPosition;
				Refresh(label);
				m_labels.Add(car, label);
			}
		}

		Camera cam = Camera.main;
		if (cam == null)
		{
			return;
		}

		foreach (KeyValuePair<Car, Label> pair in m_labels)
		{
			Vector3 viewportPos = cam.WorldToViewportPoint(pair.Key.transform.position + m_worldOffset);
			// A dead or hidden car keeps its label until it is removed, but the label is not drawn,
			// nor is it when behind the camera.
			pair.Value.m_text.enabled = viewportPos.z > 0f && !pair.Key.IsDead && pair.Key.gameObject.activeInHierarchy;
			pair.Value.m_text.transform.localPosition = new Vector3(viewportPos.x * m_canvas.rect.width, viewportPos.y * m_canvas.rect.height);
		}
	}

	private void Refresh(Label label)
	{
		label.m_text.text = label.m_position > 0 ? string.Format(m_positionFormat, label.m_position, label.m_nickname) : label.m_nickname;
	}
}
