using UnityEngine;

/// <summary>
/// One camera rumble from a force effect: a shake whose strength follows the effect's intensity
/// curve over its rumble time, up to m_maxRumbleIntensity across (x) and up (y). A Perlin rumble
/// wanders smoothly at the effect's Perlin frequency; a Random one jumps every frame.
/// </summary>
public class GameCameraRumble
{
	public enum RumbleType
	{
		Random,
		Perlin
	}

	private readonly ForceEffect m_effect;
	private readonly float m_intensity;
	private readonly float m_seed;
	private float m_duration;
	private float m_time;

	public GameCameraRumble(ForceEffect effect, float intensity)
	{
		m_effect = effect;
		m_intensity = intensity;
		m_duration = effect.m_rumbleTime;
		m_seed = Random.Range(0f, 100f);
	}

	public int Priority
	{
		get { return m_effect.m_priority; }
	}

	public bool Finished
	{
		get { return m_time >= m_duration; }
	}

	/// <summary>
	/// Lengthens the rumble; its intensity curve stretches over the new length.
	/// </summary>
	public void AddTime(float time)
	{
		m_duration += time;
	}

	/// <summary>
	/// Advances the rumble by deltaTime and returns the camera's offset along its right and up.
	/// </summary>
	public Vector2 Step(float deltaTime)
	{
		m_time += deltaTime;
		if (Finished)
			return Vector2.zero;

		float strength = m_intensity * (m_effect.m_intensityCurve != null ? m_effect.m_intensityCurve.Evaluate(m_time / m_duration) : 1f);
		Vector2 shake;
		if (m_effect.m_rumbleType == RumbleType.Perlin)
		{
			float t = m_time * m_effect.m_perlinFrequency;
			shake = new Vector2(Mathf.PerlinNoise(m_seed, t), Mathf.PerlinNoise(t, m_seed)) * 2f - Vector2.one;
		}
		else
		{
			shake = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
		}
		return Vector2.Scale(shake, m_effect.m_maxRumbleIntensity) * strength;
	}
}
