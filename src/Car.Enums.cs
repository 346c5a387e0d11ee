using PlayFab;
using System;
using UnityEngine;

public partial class Car : MonoBehaviour
{
	public enum ShopHoldState
	{
		None,
		Shown,
		Hidden
	}

	/// <summary>
	/// Bit flags, so several skid reasons can hold at once and combine with bitwise OR.
	/// </summary>
	[Flags]
	public enum SkidReason
	{
		None = 0,
		Accelerating = 1,
		Braking = 2,
		Traction = 4,
		WallGrind = 8,
		Network = 16
	}

	/// <summary>
	/// Room event codes raised by the client. They share the byte range with the numbered codes
	/// raised elsewhere (50, 52, 55, 59, 60, 61, 66, 70, 71, 74, 98, 106), so none repeats them.
	/// </summary>
	public enum PhotonEventID
	{
		WeaponFire = 51,
		WeaponEnded = 53,
		SetPosition = 54,
		ROIPulse = 56,
		ROIPoll = 57,
		NETWORKEVT_BOOST_CALL = 62,
		NETWORKEVT_BOOST_RELOAD = 63,
		NETWORKEVT_CURRENCY_COUNT = 64,
		NETWORKEVT_GEM_COLLECT = 65,
	}
}
