/*
 * Each frame, scales the confetti bursts under the car's crown by the car's SpeedFactor. It finds
 * the root Car and the SPFX/Confetti emission on first use. For example, a SpeedFactor of 0.5
 * gives minCount (short)7.5 = 7 and maxCount 10.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class CarCrown : MonoBehaviour
{
	public Car m_car;

	private ParticleSystem.EmissionModule? m_emission;

	private ParticleSystem.Burst[] m_bursts = new ParticleSystem.Burst[2];

	private void Update()
	{
		if (m_car == null)
		{
			m_car = base.transform.root.GetComponent<Car>();
		}
		if (!m_emission.HasValue)
		{
			m_emission = base.transform.FindChild("SPFX").FindChild("Confetti").GetComponent<ParticleSystem>().emission;
		}
		// Only the first count entries, at most two, are filled. SetBursts writes the whole array
		// back.
		int count = m_emission.Value.GetBursts(m_bursts);
		for (int i = 0; i < count; i++)
		{
			m_bursts[i].minCount = (short)(15f * m_car.SpeedFactor);
			m_bursts[i].maxCount = (short)(20f * m_car.SpeedFactor);
		}
		m_emission.Value.SetBursts(m_bursts);
	}
}
