using UnityEngine;

/// <summary>
/// Plays the particle systems whose key matches the current key and stops the others, so one
/// effect can show, for example, dust on one ground tag and spray on another.
/// m_keys[i] is the key of m_particles[i].
/// </summary>
public class ParticleSwapKey : MonoBehaviour
{
	[SerializeField] private string[] m_keys = new string[0];
	[SerializeField] private ParticleSystem[] m_particles = new ParticleSystem[0];

	private string m_currentKey;

	public void SetKey(string key)
	{
		if (key == m_currentKey)
			return;

		m_currentKey = key;
		for (int i = 0; i < m_particles.Length; i++)
		{
			if (m_particles[i] == null)
				continue;
			if (i < m_keys.Length && m_keys[i] == key)
				m_particles[i].Play();
			else
				m_particles[i].Stop();
		}
	}

	public void Stop()
	{
		m_currentKey = null;
		foreach (ParticleSystem particles in m_particles)
		{
			if (particles != null)
				particles.Stop();
		}
	}
}
