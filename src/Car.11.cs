using PlayFab;
using PlayFab.ServerModels;
using Prime31;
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
}
