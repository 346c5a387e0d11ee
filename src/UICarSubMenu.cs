using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A car card: the slot the car model is put in, and the player's name under it.
/// </summary>
public class UICarSubMenu : MonoBehaviour
{
	[SerializeField] public Transform m_carMesh = null;
	[SerializeField] private Text m_nameText = null;

	public void SetUp(string playerName, bool showName, Vector3 carScale)
	{
		m_nameText.text = playerName;
		m_nameText.gameObject.SetActive(showName);
		m_carMesh.localScale = carScale;
	}
}
