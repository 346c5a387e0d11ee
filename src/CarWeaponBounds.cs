/*
 * Trigger volume that keeps the owner car's enemy and ally bound sets current as other cars enter
 * and leave. It works only for the local owner car, and the owner must be set first, either
 * serialized or through SetCar. The opponent check runs first, and a car that is neither opponent
 * nor friend is ignored.
 */
using UnityEngine;

public class CarWeaponBounds : MonoBehaviour
{
	[SerializeField]
	private Car m_car;

	public void SetCar(Car car)
	{
		m_car = car;
	}

	private void OnTriggerEnter(Collider other)
	{
		Car otherCar = other.transform.GetComponent<Car>();
		if (m_car != null && m_car.IsLocal && otherCar != null)
		{
			if (m_car.IsOpponent(otherCar))
			{
				m_car.AddEnemyBound(otherCar);
			}
			else if (m_car.IsFriend(otherCar))
			{
				m_car.AddAllyBound(otherCar);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		Car otherCar = other.transform.GetComponent<Car>();
		if (m_car != null && m_car.IsLocal && otherCar != null)
		{
			if (m_car.IsOpponent(otherCar))
			{
				m_car.RemoveEnemyBound(otherCar);
			}
			else if (m_car.IsFriend(otherCar))
			{
				m_car.RemoveAllyBound(otherCar);
			}
		}
	}
}
