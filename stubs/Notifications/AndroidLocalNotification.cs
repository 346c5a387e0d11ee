// Stand-in for the local-notification plug-in (not the real one): notifications are not sent;
// each one asked for is recorded in Sent for tests.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidLocalNotification
{
	public enum NotificationExecuteMode { Inexact }

	/// <summary>A notification that would have been scheduled.</summary>
	public class Notification
	{
		public int id;
		public long delaySeconds;
		public string message;
	}

	static AndroidLocalNotification()
	{
		EngineLoop.Resetting += () => Sent.Clear();
	}

	/// <summary>The stand-in's record of every notification asked for (not part of the real API).</summary>
	public static readonly List<Notification> Sent = new List<Notification>();

	public static void SendNotification( int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode )
	{
		Sent.Add( new Notification { id = id, delaySeconds = delay, message = message } );
	}
}
