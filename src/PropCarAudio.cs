/*
 * Audio settings asset for a car: the engine pitch curve and gear timing, plus sound references
 * for landings, collisions, skids, boost, shield and interface events. Each sound field carries a
 * MasterAudioBusGroup attribute naming Car, Upgrade or Interface. The Header attributes only group
 * the fields in the inspector.
 */
using UnityEngine;

public class PropCarAudio : ScriptableObject
{
	[Header("Engine")]
	[SerializeField]
	public AnimationCurve m_engineVelocityPitch;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioCollection m_engineIdle;

	[MasterAudioBusGroup(new string[] { "Car" })]
	[SerializeField]
	public MasterAudioCollection m_engineAccelerate;

	/// <summary>
	/// Numeric gear and damage settings, stored as plain values for the car audio code.
	/// </summary>
	[SerializeField]
	public int m_damagedIndex;

	[SerializeField]
	public int m_maxGears;

	[SerializeField]
	public float m_timeInFirstGear;

	[SerializeField]
	public float m_gearTimeAmplifier;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioLink m_gearChange;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioLink m_onFire;

	[SerializeField]
	[Header("Physics")]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioLink m_softLanding;

	[MasterAudioBusGroup(new string[] { "Car" })]
	[SerializeField]
	public MasterAudioLink m_hardLanding;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioCollection m_carCollide;

	[MasterAudioBusGroup(new string[] { "Car" })]
	[SerializeField]
	public MasterAudioCollection m_wallCollide;

	/// <summary>
	/// Has no SerializeField attribute, but Unity serializes public fields anyway, so it is still
	/// edited on the asset. It defaults to 0.4.
	/// </summary>
	public float m_minHornTime = 0.4f;

	[SerializeField]
	[Header("Skids")]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioCollection m_brake;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioCollection m_tractionBroken;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioCollection m_tractionRegain;

	[Header("Boost")]
	[MasterAudioBusGroup(new string[] { "Car" })]
	[SerializeField]
	public MasterAudioCollection m_sirenLoop;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioLink m_boostLoop;

	[MasterAudioBusGroup(new string[] { "Car" })]
	[SerializeField]
	public MasterAudioLink m_boostEnd;

	/// <summary>
	/// The shield sounds use the Upgrade group rather than Car.
	/// </summary>
	[MasterAudioBusGroup(new string[] { "Upgrade" })]
	[Header("Shield")]
	[SerializeField]
	public MasterAudioLink m_shieldLoopAudioLink;

	[MasterAudioBusGroup(new string[] { "Upgrade" })]
	[SerializeField]
	public MasterAudioLink m_shieldEndAudioLink;

	/// <summary>
	/// These event sounds use the Interface group.
	/// </summary>
	[MasterAudioBusGroup(new string[] { "Interface" })]
	[Header("Misc")]
	[SerializeField]
	public MasterAudioLink m_crownEquip;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Interface" })]
	public MasterAudioLink m_crownUnequip;

	[MasterAudioBusGroup(new string[] { "Interface" })]
	[SerializeField]
	public MasterAudioLink m_youWrecked;

	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Interface" })]
	public MasterAudioLink m_firstPlaceKill;

	/// <summary>
	/// Listed under Misc but tagged with the Car group, unlike its neighbours.
	/// </summary>
	[SerializeField]
	[MasterAudioBusGroup(new string[] { "Car" })]
	public MasterAudioLink m_splashDeath;
}
