/*
 * A static publish/subscribe registry keyed by the Events enum. Subscribe appends a parameterless
 * handler to the list for its type, and Unsubscribe removes it. Invoke calls every handler
 * currently registered for the type, in the order they subscribed. The dictionary is static, so
 * every caller in the process shares it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GlobalEvents
{
	public enum Events
	{
		PLAYFAB_CONNECTED,
		PLAYFAB_FAILED,

		PHOTON_FAILED,
		PHOTON_JOINED_LOBBY,
		PHOTON_JOINED_ROOM,

		PLAYFAB_GOT_NEWS,
		PLAYFAB_GOT_READONLY_DATA,
		PLAYFAB_PHOTON_AUTHENTICATED,

		RESET_UI,
		PLAYFAB_BANNED,
	}

	public delegate void EventHandler();

	static Dictionary<Events, List<EventHandler>> m_events = new Dictionary<Events, List<EventHandler>>();

	public static void Subscribe(Events eventType, EventHandler handler)
	{
		// The list for a type is created on its first subscribe and is never removed, so an empty
		// list stays behind after every handler has unsubscribed.
		if (!m_events.ContainsKey(eventType))
		{
			m_events.Add(eventType, new List<EventHandler>());
		}

		m_events[eventType].Add(handler);
	}

	public static void Unsubscribe(Events eventType, EventHandler handler)
	{
		if (!m_events.ContainsKey(eventType))
		{
			Debug.LogErrorFormat("Trying to unsubscribe from event {0}, but it's not subscribed to!", eventType);
			return;
		}

		if (!m_events[eventType].Contains(handler))
		{
			Debug.LogErrorFormat("Trying to unsubscribe from event {0}, but it's not subscribed to!", eventType);
			return;
		}

		// List.Remove takes out only the first matching entry, so a handler that was added twice
		// is still called once.
		m_events[eventType].Remove(handler);
	}

	public static void Invoke(Events eventType)
	{
		if (!m_events.ContainsKey(eventType))
		{
			return;
		}

		// Handlers are called from a copy of the list, so a handler that subscribes or unsubscribes
		// on this same event during Invoke does not disturb the enumeration.
		foreach (EventHandler handler in new List<EventHandler>(m_events[eventType]))
		{
			handler();
		}
	}
}
