using UnityEngine;

/// <summary>
/// Stores an inspector-set integer priority, default 0, and a float factor, default 0.5, and
/// exposes both as read-write properties.
/// </summary>
public class CameraPOI : MonoBehaviour {

	[SerializeField]
	private int m_priority			= 0;
	[SerializeField]
	private float m_cameraFactor	= 0.5f;

	public int Priority
	{
		get { return m_priority; }
		set { m_priority = value; }
	}

	public float CameraFactor
	{
		get { return m_cameraFactor; }
		set { m_cameraFactor = value; }
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}
}
