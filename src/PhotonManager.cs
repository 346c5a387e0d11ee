using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;

/// <summary>
/// Keeps the connection to the room server. It connects with the PlayFab Photon token as soon as
/// Bootstrap creates it, waits in the lobby until the main menu asks to play, then joins a room and
/// passes the room's events to the handlers the game scene registers.
/// </summary>
public class PhotonManager : MonoBehaviour
{
	public enum DebugRoomMode
	{
		CreatePrivate,
		CreatePublic,
		JoinExisting,
		BestFit,
	}

	public delegate void EventHandler(int sender, object data);

	[SerializeField] public int m_gameMatchVersion = 1;
	[SerializeField] private string m_masterServerAddress = "localhost";
	[SerializeField] private int m_udpPort = 5055;
	[SerializeField] private int m_tcpPort = 4530;
	[SerializeField] private string m_appID;
	/// <summary>Round trip time in milliseconds above which the connection counts as poor.</summary>
	[SerializeField] private int m_highLatencyRoundTrip = 400;

	private DebugRoomMode m_joinMode = DebugRoomMode.BestFit;
	private string m_roomName = string.Empty;

	private Dictionary<int, EventHandler> m_eventHandlers = new Dictionary<int, EventHandler>();

	// A join asked for before the lobby is reached waits here. The priority travels with the join
	// as a player property.
	private bool m_joinWaiting;
	private JSONObject m_priority;

	public string MasterServerAddress
	{
		get { return m_masterServerAddress; }
		set
		{
			// A new address only takes effect through a fresh connection.
			m_masterServerAddress = value;
			if (PhotonNetwork.connected || PhotonNetwork.connecting)
			{
				Bootstrap.Instance.m_supressDisconnectMainMenuLoad = true;
				PhotonNetwork.Disconnect();
				Connect();
			}
		}
	}

	public DebugRoomMode JoinMode
	{
		get { return m_joinMode; }
		set { m_joinMode = value; }
	}

	public string RoomName
	{
		get { return m_roomName; }
		set { m_roomName = value; }
	}

	public bool IsHighLatency
	{
		get { return PhotonNetwork.inRoom && PhotonNetwork.networkingPeer.RoundTripTime > m_highLatencyRoundTrip; }
	}

	void Start()
	{
		PhotonNetwork.OnEventCall += OnEvent;
		Connect();
	}

	void OnDestroy()
	{
		PhotonNetwork.OnEventCall -= OnEvent;
	}

	/// <summary>
	/// Bootstrap creates this manager from PlayfabManager's connected event, which can fire before
	/// the Photon token is stored, so the token is read here, a frame later, and on every reconnect.
	/// </summary>
	void Connect()
	{
		PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;

		AuthenticationValues auth = new AuthenticationValues();
		auth.AuthType = CustomAuthenticationType.Custom;
		auth.AddAuthParameter("username", playfab.PlayFabID);
		auth.AddAuthParameter("token", playfab.AuthToken);
		PhotonNetwork.AuthValues = auth;

		PhotonNetwork.SwitchToProtocol(playfab.UseTCP ? ConnectionProtocol.Tcp : ConnectionProtocol.Udp);
		PhotonNetwork.ConnectToMaster(m_masterServerAddress, playfab.UseTCP ? m_tcpPort : m_udpPort, m_appID, m_gameMatchVersion.ToString());
	}

	/// <summary>
	/// The main menu's play button. A button in the menu scene can only point at the prefab, so a
	/// call there is passed on to the live manager. Without a connection it connects first; the
	/// room is joined once the lobby is.
	/// </summary>
	public void JoinGame()
	{
		PhotonManager live = Bootstrap.Instance.PhotonManager;
		if (live != this)
		{
			if (live != null)
				live.JoinGame();
			return;
		}

		if (PhotonNetwork.inRoom)
			return;

		m_joinWaiting = true;
		m_priority = Bootstrap.Instance.PlayfabManager.GetJoinPriority();

		if (PhotonNetwork.insideLobby)
			JoinRoom();
		else if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
			Connect();
	}

	void JoinRoom()
	{
		m_joinWaiting = false;

		Hashtable properties = new Hashtable();
		properties["Priority"] = m_priority != null ? m_priority.ToString() : null;
		PhotonNetwork.player.SetCustomProperties(properties);

		switch (m_joinMode)
		{
			case DebugRoomMode.CreatePrivate:
				PhotonNetwork.CreateRoom(m_roomName, new RoomOptions { IsVisible = false });
				break;
			case DebugRoomMode.CreatePublic:
				PhotonNetwork.CreateRoom(m_roomName, new RoomOptions());
				break;
			case DebugRoomMode.JoinExisting:
				PhotonNetwork.JoinRoom(m_roomName);
				break;
			default:
				PhotonNetwork.JoinRandomRoom();
				break;
		}
	}

	public void Disconnect()
	{
		m_joinWaiting = false;
		PhotonNetwork.Disconnect();
	}

	public void AddEventHandler(int code, EventHandler handler)
	{
		EventHandler existing;
		m_eventHandlers.TryGetValue(code, out existing);
		m_eventHandlers[code] = existing + handler;
	}

	public void RemoveAllEventHandlers()
	{
		m_eventHandlers.Clear();
	}

	/// <summary>
	/// While paused, room events wait in Photon's queue; they are handed out in order once unpaused.
	/// </summary>
	public void SetPaused(bool paused)
	{
		PhotonNetwork.isMessageQueueRunning = !paused;
	}

	void OnEvent(byte eventCode, object content, int senderId)
	{
		EventHandler handler;
		if (m_eventHandlers.TryGetValue(eventCode, out handler))
			handler(senderId, content);
	}

	void OnConnectedToMaster()
	{
		PhotonNetwork.JoinLobby();
	}

	void OnJoinedLobby()
	{
		GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_JOINED_LOBBY);

		if (m_joinWaiting)
			JoinRoom();
	}

	void OnJoinedRoom()
	{
		// Events are held until Game has registered its handlers and unpauses.
		SetPaused(true);

		Bootstrap.Instance.PhotonJoinedRoom();
		GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_JOINED_ROOM);
		Bootstrap.Instance.EnableGameScene();
	}

	/// <summary>
	/// MigrateScene leaves the room to move to another one; the next room is joined with the
	/// migrate priority once Photon is back in the lobby.
	/// </summary>
	void OnLeftRoom()
	{
		if (Bootstrap.Instance.m_migrating)
		{
			m_joinWaiting = true;
			m_priority = Bootstrap.Instance.PlayfabManager.GetMigratePriority();
		}
	}

	/// <summary>
	/// The room server sets each player's car as player properties: element 0 is the player,
	/// element 1 the properties that changed.
	/// </summary>
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		PhotonPlayer player = (PhotonPlayer)playerAndUpdatedProps[0];
		Car.ReceivePropsSync(player.ID, (Hashtable)playerAndUpdatedProps[1]);
	}

	/// <summary>
	/// A disconnect the game asked for sets m_supressDisconnectMainMenuLoad first and moves on by
	/// itself; any other drop takes the player back to the menu with the disconnect message.
	/// </summary>
	void OnDisconnectedFromPhoton()
	{
		if (Bootstrap.Instance.m_supressDisconnectMainMenuLoad)
		{
			Bootstrap.Instance.m_supressDisconnectMainMenuLoad = false;
			return;
		}

		m_joinWaiting = false;
		Bootstrap.Instance.m_showDisconnectError = true;
		SceneManager.LoadSceneAsync("mainMenu");
	}

	/// <summary>
	/// No open room takes the player, so a new one is opened.
	/// </summary>
	void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		PhotonNetwork.CreateRoom(null, new RoomOptions());
	}

	void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		Failed("create room failed: " + codeAndMsg[1]);
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Failed("join room failed: " + codeAndMsg[1]);
	}

	void OnCustomAuthenticationFailed(string debugMessage)
	{
		Failed("authentication failed: " + debugMessage);
	}

	void Failed(string reason)
	{
		Debug.Log("Photon --> " + reason);
		m_joinWaiting = false;
		GlobalEvents.Invoke(GlobalEvents.Events.PHOTON_FAILED);
	}
}
