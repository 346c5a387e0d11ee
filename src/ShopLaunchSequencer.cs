using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A roadside shop that cars drive into and are fired out of by its cannon. It shows other
/// players' launches: its side door opens as a car waits and closes when the car turns to aim,
/// its turntable follows the car's yaw and its lift the car's height. LastNetworkLaunch counts down
/// the seconds during which one launch is being shown, so only one is shown at a time. The cannon
/// destinations register themselves with their shop. The local car that drives into its trigger
/// keeps driving in, waits at the shop's pose while the HUD shop is open, and on leaving is fired
/// to the destination whose index the server sent (in the tutorial, the shop's own).
/// </summary>
public class ShopLaunchSequencer : MonoBehaviour
{
	[SerializeField] private Animator m_sideDoor;
	[SerializeField] private string m_sideDoorOpenBool = "Open";
	[SerializeField] private Transform m_turntable;
	[SerializeField] private Transform m_lift;
	[SerializeField] private Transform m_shopPose;
	[SerializeField] private float m_driveInTime = 0.5f;
	[SerializeField] private ShopUIController m_shopUI;
	[SerializeField] private PropKinematicTrack m_track;

	private List<CannonDestination> m_destinations = new List<CannonDestination>();
	private float m_lastNetworkLaunch;

	public float LastNetworkLaunch
	{
		get { return m_lastNetworkLaunch; }
		set { m_lastNetworkLaunch = value; }
	}

	void Update()
	{
		m_lastNetworkLaunch = Mathf.Max(0f, m_lastNetworkLaunch - Time.deltaTime);
	}

	void OnTriggerEnter(Collider other)
	{
		Car car = other.GetComponent<Car>();
		if (car == null || car != Car.LocalPlayerCar || car.InShop || car.NetworkShopState != Car.KinematicState.None)
			return;
		car.KeepDrivingIntoShop();
		StartCoroutine(DriveIn(car));
	}

	IEnumerator DriveIn(Car car)
	{
		yield return new WaitForSeconds(m_driveInTime);
		car.EnterShop(m_shopPose.position, m_shopPose.rotation);
		m_shopUI.Open(this);
	}

	public void LaunchCar()
	{
		Car car = Car.LocalPlayerCar;
		car.GetChassis().gameObject.SetActive(true);
		if (car.m_currentWeapon != null)
			car.m_currentWeapon.transform.localScale = Vector3.one;
		car.ExitShop();
		car.StartKinematicTrack(m_destinations[car.ShopExitIndex].gameObject, m_track, transform.position.y);
	}

	public void RegisterDestination(CannonDestination destination)
	{
		if (!m_destinations.Contains(destination))
			m_destinations.Add(destination);
	}

	public void OpenSideDoor()
	{
		if (m_sideDoor != null)
			m_sideDoor.SetBool(m_sideDoorOpenBool, true);
	}

	public void CloseSideDoor()
	{
		if (m_sideDoor != null)
			m_sideDoor.SetBool(m_sideDoorOpenBool, false);
	}

	public void SetNetworkSpin(float yaw)
	{
		if (m_turntable != null)
			m_turntable.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
	}

	public void SetNetworkHeight(Vector3 carPosition)
	{
		if (m_lift != null)
			m_lift.position = new Vector3(m_lift.position.x, carPosition.y, m_lift.position.z);
	}
}
