// Stand-in for the classic Photon Unity Networking entry point (not the library itself): the
// connection, lobby and room operations go to the in-process room server (PhotonStandIn.RoomServer)
// and are answered on the next frame through the engine messages PUN sends (OnConnectedToMaster,
// OnJoinedLobby, OnJoinedRoom, OnLeftRoom, OnDisconnectedFromPhoton, OnCustomAuthenticationFailed,
// OnPhotonCreateRoomFailed, OnPhotonJoinRoomFailed, OnPhotonRandomJoinFailed, and for another player
// put into the room OnPhotonPlayerConnected and OnPhotonPlayerPropertiesChanged). Event payloads are
// carried as the objects themselves.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PhotonStandIn;
using UnityEngine;

public static class PhotonNetwork
{
	public delegate void EventCallback( byte eventCode, object content, int senderId );

	/// <summary>Called for every event the room server sends, while the message queue runs.</summary>
	public static EventCallback OnEventCall;

	public static AuthenticationValues AuthValues;

	public static bool connected { get; private set; }
	public static bool connecting { get; private set; }
	public static bool insideLobby { get; private set; }
	public static bool inRoom { get { return s_roomName != null; } }
	internal static string RoomName { get { return s_roomName; } }
	public static string ServerAddress { get; private set; }
	public static PhotonPlayer player { get; private set; }
	public static NetworkingPeer networkingPeer { get; private set; }

	/// <summary>The room server's clock in milliseconds, following the frame clock.</summary>
	public static int ServerTimestamp { get { return (int)( Time.unscaledTime * 1000f ); } }

	static string s_roomName;
	static int s_session;
	static bool s_messageQueueRunning;
	static readonly Queue<Tuple<byte, object, int>> s_incoming = new Queue<Tuple<byte, object, int>>();

	static PhotonNetwork()
	{
		Clear();
		EngineLoop.Resetting += Clear;
	}

	static void Clear()
	{
		OnEventCall = null;
		AuthValues = null;
		connected = connecting = insideLobby = false;
		ServerAddress = s_roomName = null;
		player = new PhotonPlayer();
		networkingPeer = new NetworkingPeer();
		s_session++;
		s_messageQueueRunning = true;
		s_incoming.Clear();
	}

	/// <summary>While false, events from the room server wait; they are dispatched on the frame after it turns true.</summary>
	public static bool isMessageQueueRunning
	{
		get { return s_messageQueueRunning; }
		set
		{
			s_messageQueueRunning = value;
			if ( value ) EngineLoop.Post( Dispatch );
		}
	}

	public static bool SwitchToProtocol( ConnectionProtocol protocol )
	{
		return true;
	}

	/// <summary>The stand-in has one room server and no regions.</summary>
	public static void OverrideBestCloudServer( CloudRegionCode region )
	{
	}

	public static bool ConnectToMaster( string masterServerAddress, int port, string appID, string gameVersion )
	{
		if ( connected || connecting )
		{
			Debug.LogWarning( "ConnectToMaster() failed: already connected or connecting." );
			return false;
		}
		connecting = true;
		ServerAddress = masterServerAddress + ":" + port;
		Answer( () =>
		{
			connecting = false;
			string refusal = RoomServer.Authenticate( AuthValues );
			if ( refusal != null )
			{
				EngineLoop.Broadcast( "OnCustomAuthenticationFailed", refusal );
				return;
			}
			connected = true;
			EngineLoop.Broadcast( "OnConnectedToMaster" );
		} );
		return true;
	}

	public static void Disconnect()
	{
		if ( !connected && !connecting ) return;
		if ( inRoom ) RoomServer.Leave( s_roomName, player.ID );
		connected = connecting = insideLobby = false;
		LeftRoom();
		s_session++;
		Answer( () => EngineLoop.Broadcast( "OnDisconnectedFromPhoton" ) );
	}

	public static bool JoinLobby()
	{
		if ( !connected || inRoom ) return false;
		Answer( () =>
		{
			insideLobby = true;
			EngineLoop.Broadcast( "OnJoinedLobby" );
		} );
		return true;
	}

	public static bool CreateRoom( string roomName, RoomOptions roomOptions )
	{
		bool visible = roomOptions == null || roomOptions.IsVisible;
		return EnterRoom( RoomServer.Entry.Create, roomName, visible, "OnPhotonCreateRoomFailed" );
	}

	public static bool JoinRoom( string roomName )
	{
		return EnterRoom( RoomServer.Entry.Join, roomName, true, "OnPhotonJoinRoomFailed" );
	}

	public static bool JoinRandomRoom()
	{
		return EnterRoom( RoomServer.Entry.Random, null, true, "OnPhotonRandomJoinFailed" );
	}

	static bool EnterRoom( RoomServer.Entry entry, string roomName, bool visible, string failMessage )
	{
		if ( !connected || inRoom ) return false;
		Hashtable properties = new Hashtable();
		foreach ( KeyValuePair<object, object> pair in player.CustomProperties ) properties[pair.Key] = pair.Value;
		Answer( () =>
		{
			int actor;
			string joined;
			object[] codeAndMsg = RoomServer.Enter( entry, roomName, visible, properties, out joined, out actor );
			if ( codeAndMsg != null )
			{
				EngineLoop.Broadcast( failMessage, codeAndMsg );
				return;
			}
			insideLobby = false;
			s_roomName = joined;
			player.ID = actor;
			EngineLoop.Broadcast( "OnJoinedRoom" );
		} );
		return true;
	}

	/// <summary>After leaving, the client is back on the master server, outside the lobby.</summary>
	public static bool LeaveRoom()
	{
		if ( !inRoom ) return false;
		string roomName = s_roomName;
		Answer( () =>
		{
			RoomServer.Leave( roomName, player.ID );
			LeftRoom();
			EngineLoop.Broadcast( "OnLeftRoom" );
			EngineLoop.Broadcast( "OnConnectedToMaster" );
		} );
		return true;
	}

	static void LeftRoom()
	{
		s_roomName = null;
		player.ID = -1;
		s_incoming.Clear();
	}

	/// <summary>Goes to the room server on the next frame; false outside a room.</summary>
	public static bool RaiseEvent( byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options )
	{
		if ( !inRoom ) return false;
		string roomName = s_roomName;
		int actor = player.ID;
		Answer( () => RoomServer.Receive( roomName, actor, eventCode, eventContent ) );
		return true;
	}

	/// <summary>Runs the server's answer on the next frame, unless the connection changed meanwhile.</summary>
	static void Answer( Action answer )
	{
		int session = s_session;
		EngineLoop.Post( () => { if ( session == s_session ) answer(); } );
	}

	/// <summary>Another player joined this client's room and the room server set its properties.</summary>
	internal static void OtherJoined( int actor, Hashtable properties )
	{
		PhotonPlayer other = new PhotonPlayer();
		other.ID = actor;
		other.SetCustomProperties( properties );
		Answer( () =>
		{
			EngineLoop.Broadcast( "OnPhotonPlayerConnected", other );
			EngineLoop.Broadcast( "OnPhotonPlayerPropertiesChanged", new object[] { other, properties } );
		} );
	}

	/// <summary>The room server sends an event to this client.</summary>
	internal static void Send( byte eventCode, object content, int senderId )
	{
		s_incoming.Enqueue( Tuple.Create( eventCode, content, senderId ) );
		EngineLoop.Post( Dispatch );
	}

	static void Dispatch()
	{
		while ( s_messageQueueRunning && s_incoming.Count > 0 )
		{
			Tuple<byte, object, int> e = s_incoming.Dequeue();
			try
			{
				if ( OnEventCall != null ) OnEventCall( e.Item1, e.Item2, e.Item3 );
			}
			catch ( Exception ex )
			{
				Debug.LogException( ex );
			}
		}
	}
}
