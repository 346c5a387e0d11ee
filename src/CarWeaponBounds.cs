using UnityEngine;

public class CarWeaponBounds : MonoBehaviour
{
	[SerializeField]
	private Car m_car;

	public void SetCar(Car car)
	{
		m_car = car;
	}

	/// <summary>
	/// Enemy and ally lists are only kept for local cars. A car that is neither opponent nor friend
	/// is ignored.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		Car component = other.transform.GetComponent<Car>();
		if (m_car != null && m_car.IsLocal && component != null)
		{
			if (m_car.IsOpponent(component))
			{
				m_car.AddEnemyBound(component);
			}
			else if (m_car.IsFriend(component))
			{
				m_car.AddAllyBound(component);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		Car component = other.transform.GetComponent<Car>();
		if (m_car != null && m_car.IsLocal && component != null)
		{
			if (m_car.IsOpponent(component))
			{
				m_car.RemoveEnemyBound(component);
			}
			else if (m_car.IsFriend(component))
			{
				m_car.RemoveAllyBound(component);
			}
		}
	}
}
