/*
 * Invokes inspector-wired UnityEvents when the local player's car enters or leaves this object's
 * trigger collider, and ignores all other objects.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class MainPlayerRange : MonoBehaviour 
{
	[SerializeField]
	private UnityEvent m_onEnter		= null;
	[SerializeField]
	private UnityEvent m_onExit			= null;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == Car.LocalPlayerCar.gameObject)
			m_onEnter.Invoke();
	}

	void OnTriggerExit(Collider other)
	{
		if (other.gameObject == Car.LocalPlayerCar.gameObject)
			m_onExit.Invoke();
	}
}
