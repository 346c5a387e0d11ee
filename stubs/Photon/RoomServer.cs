// Stand-in for the game's real-time room server (not a rebuild of it): it checks that a client
// brings custom authentication values, keeps rooms and their actors, records the events clients
// raise, and sends a joining player the create (code 0) and spawn (code 1) events, after the events
// a test gives it to send on join. A test may also put another player with its properties into the
// client's room (its create event follows), or drop the client.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ExitGames.Client.Photon;
using UnityEngine;

namespace PhotonStandIn
{
	public static class RoomServer
	{
		internal enum Entry { Create, Join, Random }

		public class RaisedEvent
		{
			public int Actor;
			public byte Code;
			public object Content;
		}

		class Room
		{
			public bool Visible;
			public int NextActor = 1;
			public readonly Dictionary<int, Hashtable> Actors = new Dictionary<int, Hashtable>();
		}

		public const byte EventCreate = 0;
		public const byte EventSpawn = 1;

		/// <summary>Each actor owns a block of view IDs; a player's car takes the first.</summary>
		const int ViewIDsPerActor = 1000;

		static readonly Dictionary<string, Room> s_rooms = new Dictionary<string, Room>();
		static readonly List<RaisedEvent> s_received = new List<RaisedEvent>();
		static readonly List<RaisedEvent> s_onJoin = new List<RaisedEvent>();

		static RoomServer()
		{
			EngineLoop.Resetting += () => { s_rooms.Clear(); s_received.Clear(); s_onJoin.Clear(); };
		}

		/// <summary>Every event raised in a room, in the order the server got them.</summary>
		public static ReadOnlyCollection<RaisedEvent> Received { get { return s_received.AsReadOnly(); } }

		public static int ViewIDOf( int actor ) { return actor * ViewIDsPerActor + 1; }

		/// <summary>For a test playing the game server's part: sends the client in a room an event
		/// from the given actor (0: the server).</summary>
		public static void Send( byte code, object content, int sender = 0 )
		{
			if ( PhotonNetwork.inRoom ) PhotonNetwork.Send( code, content, sender );
		}

		/// <summary>For a test playing the game server's part: an event that every joining player gets
		/// ahead of its create and spawn, as the game's server sends a team room's message.</summary>
		public static void SendOnJoin( byte code, object content )
		{
			s_onJoin.Add( new RaisedEvent { Code = code, Content = content } );
		}

		/// <summary>For a test playing the game server's part: another player joins the client's room
		/// and the server sets its player properties (its car); the client then gets its create event.
		/// Returns its actor number.</summary>
		public static int AddPlayer( Hashtable properties )
		{
			Room room;
			if ( !PhotonNetwork.inRoom || !s_rooms.TryGetValue( PhotonNetwork.RoomName, out room ) ) return -1;
			int actor = room.NextActor++;
			room.Actors.Add( actor, properties );
			PhotonNetwork.OtherJoined( actor, properties );
			PhotonNetwork.Send( EventCreate, new int[] { actor, ViewIDOf( actor ), 0, 0 }, 0 );
			return actor;
		}

		/// <summary>For a test: the server drops the client's connection.</summary>
		public static void Drop()
		{
			PhotonNetwork.Disconnect();
		}

		/// <summary>Null when the values are accepted, otherwise the reason for refusing.</summary>
		internal static string Authenticate( AuthenticationValues auth )
		{
			if ( auth == null || auth.AuthType != CustomAuthenticationType.Custom )
				return "Custom authentication is required.";
			if ( string.IsNullOrEmpty( auth.GetParameter( "username" ) ) || string.IsNullOrEmpty( auth.GetParameter( "token" ) ) )
				return "Authentication failed: no user or token.";
			return null;
		}

		/// <summary>Null on success, otherwise the error code and message of the refusal.</summary>
		internal static object[] Enter( Entry entry, string roomName, bool visible, Hashtable properties, out string joined, out int actor )
		{
			joined = null;
			actor = -1;
			Room room = null;
			switch ( entry )
			{
				case Entry.Create:
					roomName = string.IsNullOrEmpty( roomName ) ? Guid.NewGuid().ToString() : roomName;
					if ( s_rooms.ContainsKey( roomName ) ) return new object[] { (short)32766, "A game with the name " + roomName + " already exists." };
					room = new Room { Visible = visible };
					s_rooms.Add( roomName, room );
					break;
				case Entry.Join:
					if ( roomName == null || !s_rooms.TryGetValue( roomName, out room ) ) return new object[] { (short)32758, "Game does not exist." };
					break;
				case Entry.Random:
					foreach ( KeyValuePair<string, Room> pair in s_rooms )
					{
						if ( !pair.Value.Visible ) continue;
						roomName = pair.Key;
						room = pair.Value;
						break;
					}
					if ( room == null ) return new object[] { (short)32760, "No match found." };
					break;
			}

			actor = room.NextActor++;
			room.Actors.Add( actor, properties );
			joined = roomName;

			foreach ( RaisedEvent e in s_onJoin ) PhotonNetwork.Send( e.Code, e.Content, 0 );
			// Create: four ints per car (actor number, view ID, equipped weapon CRC, upgrades).
			// Spawn: view ID, position x, y, z, yaw, an unread slot, score.
			int viewID = ViewIDOf( actor );
			PhotonNetwork.Send( EventCreate, new int[] { actor, viewID, 0, 0 }, 0 );
			PhotonNetwork.Send( EventSpawn, new object[] { viewID, 0f, 0f, 0f, 0f, 0, 0 }, 0 );
			return null;
		}

		/// <summary>An empty room closes.</summary>
		internal static void Leave( string roomName, int actor )
		{
			Room room;
			if ( roomName == null || !s_rooms.TryGetValue( roomName, out room ) ) return;
			room.Actors.Remove( actor );
			if ( room.Actors.Count == 0 ) s_rooms.Remove( roomName );
		}

		internal static void Receive( string roomName, int actor, byte code, object content )
		{
			Room room;
			if ( roomName == null || !s_rooms.TryGetValue( roomName, out room ) || !room.Actors.ContainsKey( actor ) ) return;
			s_received.Add( new RaisedEvent { Actor = actor, Code = code, Content = content } );
		}
	}
}
