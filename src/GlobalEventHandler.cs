/*
 * Connects one GlobalEvents event type to a UnityEvent set in the inspector, so OnEvent invokes
 * m_event whenever that type is raised. With m_callWhenDisabled set, the subscription lasts from
 * Awake until destroy or quit; otherwise it follows OnEnable and OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GlobalEventHandler : MonoBehaviour
{
	public UnityEngine.Events.UnityEvent m_event;
	public GlobalEvents.Events m_eventType;
	[SerializeField] bool m_callWhenDisabled = false;

	/// <summary>
	/// Stops a second registration, because GlobalEvents stores handlers in a list that accepts
	/// duplicates.
	/// </summary>
	bool m_subscribed = false;

	void Awake()
	{
		if (m_callWhenDisabled)
		{
			Subscribe();
		}
	}

	void OnEnable()
	{
		if (!m_callWhenDisabled)
		{
			Subscribe();
		}
	}

	void OnDisable()
	{
		if (!m_callWhenDisabled)
		{
			Unsubscribe();
		}
	}

	void OnApplicationQuit()
	{
		Unsubscribe();
	}

	void Subscribe()
	{
		if (m_subscribed)
		{
			Debug.Log("Attempting to re-subscribe!");
			return;
		}
		GlobalEvents.Subscribe(m_eventType, OnEvent);
		m_subscribed = true;
	}

	void Unsubscribe()
	{
		if (m_subscribed)
		{
			GlobalEvents.Unsubscribe(m_eventType, OnEvent);
			m_subscribed = false;
		}
	}

	void OnDestroy()
	{
		Unsubscribe();
	}

	void OnEvent()
	{
		m_event.Invoke();
	}
}
