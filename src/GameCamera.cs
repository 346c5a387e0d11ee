using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match camera. It follows its target car from behind, turning with the car's yaw, at the
/// framing of the properties for the current screen orientation. The followed point can be held
/// at a fixed height, moved to an override object, or drawn towards a point of interest; after a
/// death it follows the killer. Force effects add a rumble and a push on top.
/// </summary>
public class GameCamera : MonoBehaviour
{
	[System.Serializable]
	public class Common
	{
		public float m_deathWaitBeforeTrack = 1f;
		public float m_deathTrackTime = 3f;
	}

	[SerializeField] private Camera m_camera;
	[SerializeField] private GameCameraProperties m_propertiesPortrait;
	[SerializeField] private GameCameraProperties m_propertiesLandscape;
	[SerializeField] private Common m_commonProperties = new Common();

	private Car m_target;
	private Car m_killerCar;
	private Transform m_overrideTarget;
	private bool m_overrideYEnabled;
	private float m_overrideY;
	private List<CameraPOI> m_POIs = new List<CameraPOI>();
	private int m_depthTextureUsers;

	private Vector3 m_focus;
	private float m_yaw;

	private bool m_idlingEnabled = true;
	private float m_stillTime;
	private float m_idleBlend;

	private GameCameraRumble m_rumble;
	private Vector2 m_rumbleOffset;
	private ForceEffect m_push;
	private float m_pushIntensity;
	private float m_pushTime;
	private float m_pushDuration;

	public Camera Camera
	{
		get { return m_camera; }
	}

	public Common CommonProperties
	{
		get { return m_commonProperties; }
	}

	public float SwipeSensitivity
	{
		get { return Properties.m_swipeSensitivity; }
	}

	public bool POIEnabled
	{
		get { return CurrentPOI() != null; }
	}

	private GameCameraProperties Properties
	{
		get { return Screen.height > Screen.width ? m_propertiesPortrait : m_propertiesLandscape; }
	}

	void Awake()
	{
		if (m_camera == null)
			m_camera = GetComponentInChildren<Camera>();
		if (m_propertiesLandscape == null)
			m_propertiesLandscape = ScriptableObject.CreateInstance<GameCameraProperties>();
		if (m_propertiesPortrait == null)
			m_propertiesPortrait = m_propertiesLandscape;
	}

	public void SetTarget(Car target)
	{
		m_target = target;
		m_killerCar = null;
		m_stillTime = 0f;
	}

	/// <summary>
	/// After the local player's death the camera follows the car that killed it.
	/// </summary>
	public void SetKillerCar(Car killer)
	{
		m_killerCar = killer;
	}

	/// <summary>
	/// Follows target instead of the car; the camera's own object hands it back to the car.
	/// </summary>
	public void SetOverrideTarget(GameObject target)
	{
		m_overrideTarget = target == null || target == gameObject ? null : target.transform;
	}

	public void SetOverrideY(float y)
	{
		m_overrideYEnabled = true;
		m_overrideY = y;
	}

	public void DisableOverrideY()
	{
		m_overrideYEnabled = false;
	}

	public void AddPOI(CameraPOI poi)
	{
		if (!m_POIs.Contains(poi))
			m_POIs.Add(poi);
	}

	public void RemovePOI(CameraPOI poi)
	{
		m_POIs.Remove(poi);
	}

	public void AddDepthTextureUser()
	{
		m_depthTextureUsers++;
		UpdateDepthTextureMode();
	}

	public void RemoveDepthTextureUser()
	{
		m_depthTextureUsers = Mathf.Max(0, m_depthTextureUsers - 1);
		UpdateDepthTextureMode();
	}

	/// <summary>
	/// The depth texture is drawn only while some effect uses it.
	/// </summary>
	private void UpdateDepthTextureMode()
	{
		if (m_camera != null)
			m_camera.depthTextureMode = m_depthTextureUsers > 0 ? DepthTextureMode.Depth : DepthTextureMode.None;
	}

	public void DisableIdling()
	{
		m_idlingEnabled = false;
	}

	public void OverrideProps(GameCameraProperties portrait, GameCameraProperties landscape)
	{
		m_propertiesPortrait = portrait;
		m_propertiesLandscape = landscape;
	}

	/// <summary>
	/// A force effect's rumble and push replace the running ones unless those have a higher
	/// priority.
	/// </summary>
	public void ApplyForceEffect(ForceEffect effect, float intensity = 1f)
	{
		if (effect.m_hasRumbleCamera && (m_rumble == null || m_rumble.Finished || m_rumble.Priority <= effect.m_priority))
			m_rumble = new GameCameraRumble(effect, intensity);

		if (effect.m_hasPushCamera && (m_push == null || m_pushTime >= m_pushDuration || m_push.m_priority <= effect.m_priority))
		{
			m_push = effect;
			m_pushIntensity = intensity;
			m_pushTime = 0f;
			m_pushDuration = effect.m_pushTime;
		}
	}

	/// <summary>
	/// Lengthens the running rumble and push, for example while a boost lasts longer than usual.
	/// </summary>
	public void AddForceEffectTime(float time)
	{
		if (m_rumble != null)
			m_rumble.AddTime(time);
		if (m_push != null)
			m_pushDuration += time;
	}

	public void SnapCameraImmediate()
	{
		Vector3 focus;
		float yaw;
		if (!GetFocus(out focus, out yaw))
			return;
		m_focus = focus;
		m_yaw = yaw;
		Place();
	}

	/// <summary>
	/// Places the camera as if its car stood at position facing yaw, for example where the car is
	/// about to spawn. A target, when given, becomes the camera's car.
	/// </summary>
	public void UpdateToPosition(Vector3 position, float yaw, Car target)
	{
		if (target != null)
			SetTarget(target);
		m_focus = position;
		m_yaw = yaw;
		Place();
	}

	/// <summary>
	/// Renders the current view into a new texture of the screen's size.
	/// </summary>
	public void RenderToTexture(ref Texture2D texture)
	{
		if (m_camera == null)
			return;
		RenderTexture target = new RenderTexture(Screen.width, Screen.height, 24);
		m_camera.targetTexture = target;
		m_camera.Render();
		RenderTexture.active = target;
		texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
		texture.Apply();
		RenderTexture.active = null;
		m_camera.targetTexture = null;
		Destroy(target);
	}

	public void StopRendering()
	{
		if (m_camera != null)
			m_camera.enabled = false;
	}

	void LateUpdate()
	{
		float deltaTime = Time.deltaTime;
		GameCameraProperties props = Properties;

		m_rumbleOffset = m_rumble != null ? m_rumble.Step(deltaTime) : Vector2.zero;
		m_pushTime += deltaTime;

		bool still = m_idlingEnabled && m_target != null && m_killerCar == null && m_target.SpeedFactor <= props.m_idleMaxSpeedFactor;
		m_stillTime = still ? m_stillTime + deltaTime : 0f;
		float idleGoal = m_stillTime >= props.m_idleDelay && still ? 1f : 0f;
		m_idleBlend = props.m_idleBlendTime > 0f ? Mathf.MoveTowards(m_idleBlend, idleGoal, deltaTime / props.m_idleBlendTime) : idleGoal;

		Vector3 focus;
		float yaw;
		if (!GetFocus(out focus, out yaw))
			return;
		m_focus = Vector3.Lerp(m_focus, focus, 1f - Mathf.Exp(-props.m_followRate * deltaTime));
		m_yaw = Mathf.LerpAngle(m_yaw, yaw, 1f - Mathf.Exp(-props.m_turnRate * deltaTime));
		Place();
	}

	/// <summary>
	/// The point the camera follows and the yaw it turns to. False when there is nothing to follow.
	/// </summary>
	private bool GetFocus(out Vector3 focus, out float yaw)
	{
		Transform followed = m_overrideTarget;
		if (followed == null)
		{
			Car car = m_killerCar != null ? m_killerCar : m_target;
			followed = car != null ? car.transform : null;
		}
		if (followed == null)
		{
			focus = m_focus;
			yaw = m_yaw;
			return false;
		}

		focus = followed.position;
		yaw = followed.eulerAngles.y;
		if (m_overrideYEnabled)
			focus.y = m_overrideY;

		CameraPOI poi = CurrentPOI();
		if (poi != null)
			focus = Vector3.Lerp(focus, poi.transform.position, poi.CameraFactor);
		return true;
	}

	/// <summary>
	/// The enabled point of interest of the highest priority; removed ones are forgotten.
	/// </summary>
	private CameraPOI CurrentPOI()
	{
		m_POIs.RemoveAll(p => p == null);
		CameraPOI best = null;
		foreach (CameraPOI poi in m_POIs)
		{
			if (poi.isActiveAndEnabled && (best == null || poi.Priority > best.Priority))
				best = poi;
		}
		return best;
	}

	private void Place()
	{
		GameCameraProperties props = Properties;
		Quaternion turn = Quaternion.AngleAxis(m_yaw, Vector3.up);
		Vector3 position = m_focus + turn * (props.m_offset + props.m_idleOffset * m_idleBlend);
		float fieldOfView = props.m_fieldOfView;

		if (m_push != null && m_pushTime < m_pushDuration)
		{
			float push = m_pushIntensity * (m_push.m_pushCurve != null ? m_push.m_pushCurve.Evaluate(m_pushTime / m_pushDuration) : 1f);
			if (m_push.m_hasPushLocation)
				position += turn * m_push.m_pushDirection * m_push.m_pushIntensity * push;
			if (m_push.m_hasPushFOV)
				fieldOfView += m_push.m_pushFOVOffset * push;
		}

		transform.position = position;
		transform.rotation = Quaternion.LookRotation(m_focus + turn * props.m_lookOffset - position);
		transform.position += transform.right * m_rumbleOffset.x + transform.up * m_rumbleOffset.y;
		if (m_camera != null)
			m_camera.fieldOfView = fieldOfView;
	}
}
