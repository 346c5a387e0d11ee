/*
 * Bootstraps the game from the loading scene. Start registers this object as the static instance,
 * clones each service prefab, marks each clone to be kept by DeleteSceneObjects, and starts
 * loading the main menu with activation held back. The held main menu is released in one of two
 * ways: CreatePhotonManager releases it, on the PLAYFAB_GOT_READONLY_DATA event, for a player who
 * has finished the tutorial, and FinishTutorial releases it otherwise. The game scene follows the
 * same load-then-release pattern through PhotonJoinedRoom and EnableGameScene. Other code reaches
 * the services through Instance and the properties below.
 */
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour {

	/// <summary>
	/// Each serialized prefab field is paired with a private instance field that Start fills with a
	/// clone. The public properties return those clones, so they are null until Start runs; the
	/// Photon one stays null until CreatePhotonManager runs.
	/// </summary>
	[SerializeField] private PlayfabManager		m_playfabManagerPrefab;
	private PlayfabManager                      m_playfabManagerInstance;
	[SerializeField] private FacebookManager	m_facebookManagerPrefab;
	private FacebookManager                     m_facebookManagerInstance;
	[SerializeField] private PhotonManager		m_photonManagerPrefab;
	private PhotonManager						m_photonManagerInstance;
	[SerializeField] private InventoryManager	m_inventoryManagerPrefab;
	private InventoryManager					m_inventoryManagerInstance;
	[SerializeField] private RewardManager		m_rewardManagerPrefab;
	private RewardManager                       m_rewardManagerInstance;
	[SerializeField] private DarkTonic.MasterAudio.MasterAudio	  m_masterAudioPrefab;
	private DarkTonic.MasterAudio.MasterAudio   m_masterAudioInstance;
	[SerializeField] private MasterPlaylist     m_masterPlaylistPrefab;
	private MasterPlaylist                      m_masterPlaylistInstance;
	[SerializeField] private ComboManager       m_comboManagerPrefab;
	private ComboManager						m_comboManagerInstance;

	[SerializeField] private AdManager			m_adManagerPrefab;
	private AdManager							m_adManagerInstance;
	[SerializeField] private TimedEventsManager m_timedEventsManagerPrefab;
	private TimedEventsManager					m_timedEventsManagerInstance;
	[SerializeField] private NotificationManager m_notificationManagerPrefab;
	private NotificationManager					m_notificationManagerInstance;
	[SerializeField] private MissionManager		m_missionManagerPrefab;
	private MissionManager						m_missionManagerInstance;
	[SerializeField] private DailyRewardManager m_dailyRewardManagerPrefab;
	private DailyRewardManager					m_dailyRewardManagerInstance;

	public PlayfabManager PlayfabManager { get { return m_playfabManagerInstance; } }
	public FacebookManager FacebookManager { get { return m_facebookManagerInstance; } }
	public PhotonManager PhotonManager { get { return m_photonManagerInstance; } }
	public InventoryManager InventoryManager { get { return m_inventoryManagerInstance; } }
	public RewardManager RewardManager { get { return m_rewardManagerInstance; } }
	public DarkTonic.MasterAudio.MasterAudio MasterAudio { get { return m_masterAudioInstance; } }
	public MasterPlaylist MasterPlaylist { get { return m_masterPlaylistInstance; } }
	public ComboManager ComboManager { get { return m_comboManagerInstance; } }
	public AdManager AdManager { get { return m_adManagerInstance; } }
	public TimedEventsManager TimedEventsManager { get { return m_timedEventsManagerInstance; } }
	public NotificationManager NotificationManager { get { return m_notificationManagerInstance; } }
	public MissionManager MissionManager { get { return m_missionManagerInstance; } }
	public DailyRewardManager DailyRewardManager { get { return m_dailyRewardManagerInstance; } }

	/// <summary>
	/// Instantiates the prefab, puts the clone on the DeleteSceneObjects keep list and parents it.
	/// The clone is renamed to the prefab's name so it has no "(Clone)" suffix. This SetParent call
	/// keeps the clone's world position.
	/// </summary>
	private T CreateInstance<T>( T prefab, DeleteSceneObjects deleteSceneObjects, Transform parent ) where T : MonoBehaviour
	{
		T newObject = Instantiate( prefab );
		deleteSceneObjects.AddToKeepList( newObject.gameObject );
		newObject.transform.SetParent( parent );
		newObject.gameObject.name = prefab.name;

		return newObject;
	}

	/// <summary>
	/// Variant for callers outside Start that looks up DeleteSceneObjects itself. SetParent with
	/// false keeps the prefab's local position, rotation and scale relative to the parent.
	/// </summary>
	public GameObject CreateInstance( GameObject prefab, Transform parent ) {
		GameObject newObject = Instantiate( prefab );
		GetComponent<DeleteSceneObjects>().AddToKeepList( newObject );
		newObject.gameObject.name = prefab.name;
		newObject.transform.SetParent( parent, false );
		
		return newObject;
	}

	
	[HideInInspector] public bool m_goToRewardsList;
	public Purchaser Purchaser;

	[SerializeField] public PropCarMakeModelList m_carMakeModelList;
	public PropCarMakeModelList CarMakeModelList { get { return m_carMakeModelList; } }
	[HideInInspector] public bool m_showDisconnectError;
	[HideInInspector] public bool m_migrating;
	[HideInInspector] public CarInstanceDefinition m_killerDefinition;

	/// <summary>
	/// Set first thing in Start and not cleared in this class, so Exists is false only until that
	/// point.
	/// </summary>
	private static Bootstrap m_instance;
	/// <summary>
	/// Held main menu load. It is set to null once released, which is how FinishTutorial tells
	/// whether a load is still waiting.
	/// </summary>
	private AsyncOperation m_mainMenuLoadAsync;
	public bool m_supressDisconnectMainMenuLoad;

	[SerializeField] public int m_overrideScore = -1;
	public int m_tutorialJoinTeam = -1;
	public static Bootstrap Instance{ get { return m_instance; } }
	public static bool Exists{ get { return m_instance != null; } }

	private AsyncOperation m_gameLoader;
	void Start()
    {
		// Assigned before the services are instantiated, so code that runs during their creation
		// can already reach Bootstrap.Instance.
		m_instance = this;

		Application.targetFrameRate = 60;

        DeleteSceneObjects deleteSceneObjects = GetComponent<DeleteSceneObjects>();
        if ( deleteSceneObjects == null ) {
			Debug.LogError( "Where is loading's DeleteSceneObject component?" );
			return;
        }

        // reset rooms to anywhere region if haven't played for 24 hours to ensure cycling
        try
        {
            DateTime today = DateTime.Now.Date;
            // Whole calendar dates are compared, so any later day gives Days of 1 or more, clears
            // the cloud region override and stores today. A first run only stores today's date.
            if ( PlayerPrefs.HasKey( "RegionResetDate" ) )
            {
                DateTime regionResetDate = DateTime.Parse( PlayerPrefs.GetString( "RegionResetDate" ) );
                if ( today.Subtract( regionResetDate ).Days > 0 )
                {
					PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.none );
                    PlayerPrefs.SetString( "RegionResetDate", today.ToString() );
				}
            }
            else
            {
				PlayerPrefs.SetString( "RegionResetDate", today.ToString() );
            }
        }
        catch
        {
			// Any failure, such as a stored string that DateTime.Parse cannot read, drops the key
			// so that the next launch stores a fresh date.
			PlayerPrefs.DeleteKey( "RegionResetDate" );
        }

		// Subscribed before the PlayfabManager is instantiated, so the handler is already
		// registered when that manager starts.
		GlobalEvents.Subscribe( GlobalEvents.Events.PLAYFAB_GOT_READONLY_DATA, CreatePhotonManager );

		m_playfabManagerInstance = CreateInstance( m_playfabManagerPrefab, deleteSceneObjects, transform );
		m_inventoryManagerInstance = CreateInstance( m_inventoryManagerPrefab, deleteSceneObjects, transform );
		m_rewardManagerInstance = CreateInstance( m_rewardManagerPrefab, deleteSceneObjects, transform );
		m_facebookManagerInstance = CreateInstance( m_facebookManagerPrefab, deleteSceneObjects, transform );
		m_masterAudioInstance = CreateInstance( m_masterAudioPrefab, deleteSceneObjects, null ); // if we don't pass null, there is 'too many very boring' console messages
		m_masterPlaylistInstance = CreateInstance( m_masterPlaylistPrefab, deleteSceneObjects, null );
		m_comboManagerInstance = CreateInstance( m_comboManagerPrefab, deleteSceneObjects, transform );
		m_adManagerInstance = CreateInstance( m_adManagerPrefab, deleteSceneObjects, transform );
		m_timedEventsManagerInstance = CreateInstance( m_timedEventsManagerPrefab, deleteSceneObjects, transform );
		m_dailyRewardManagerInstance = CreateInstance( m_dailyRewardManagerPrefab, deleteSceneObjects, transform );
		m_notificationManagerInstance = CreateInstance( m_notificationManagerPrefab, deleteSceneObjects, transform );
		m_missionManagerInstance = CreateInstance( m_missionManagerPrefab, deleteSceneObjects, transform );

		// With allowSceneActivation false, the scene loads in the background but is not switched
		// to until CreatePhotonManager or FinishTutorial sets it to true.
		m_mainMenuLoadAsync = SceneManager.LoadSceneAsync( "mainMenu" );
		m_mainMenuLoadAsync.allowSceneActivation = false;

        Achievement.Init();
	}

	/// <summary>
	/// Race event codes; 74 is the checkpoint event RacingCheckpoint raises.
	/// </summary>
	public enum NetEventType
	{
		RaceCancelled = 72,
		RaceTime = 73,
	}

	private void CancelError() 
	{
	}

	[SerializeField] private Car m_carPrefab;

	/// <summary>
	/// Builds a display-only car with input off and the UI flag set. Its rigidbody is made
	/// kinematic so physics cannot move it. A null definition gives null.
	/// </summary>
	public Car CreateCarForUI( CarInstanceDefinition def, Transform parent ) 
	{
		if ( def == null ) {
			return null;
		}
		Car newCar = Instantiate( m_carPrefab, parent );
		newCar.InputEnabled = false;
		newCar.UpdateFromGarageInfo( def );
		newCar.ForUI = true;
        newCar.GetComponent<Rigidbody>().isKinematic = true;
		return newCar;
	}

	[SerializeField] public SwitchRTT m_switchRTT;

	public void OpenMarketPage() 
	{
		Application.OpenURL( "market://details?id=com.drasatec.crashclub" );
	}

	/// <summary>
	/// Does nothing while a Photon manager exists. Otherwise it retries the PlayFab login when
	/// PlayFab is not connected, and logs an error in the remaining cases.
	/// </summary>
	public void TryReconnect() 
	{
		if ( m_photonManagerInstance != null ) {
		}
		else if( m_playfabManagerInstance != null ) {
			if ( m_playfabManagerInstance.Connected ) {
				Debug.LogError( "We are trying to reconnect, but Photon is null and Playfab is connected.  Something has gone horribly wrong!" );
			}
			else {
				m_playfabManagerInstance.TryLogin();
			}
		}
		else {
			Debug.LogError( "Neither Playfab nor Photon exists.  Something has gone horribly wrong!" );
		}
	}

	public void DebugGoToTutorial() 
	{
		SceneManager.LoadScene( "tutorial" );
	}

	/// <summary>
	/// Starts a fresh main menu load when no held load exists, either because CreatePhotonManager
	/// already released it or because Start returned early.
	/// </summary>
	public void FinishTutorial() 
	{
		if ( m_mainMenuLoadAsync == null ) {
			SceneManager.LoadSceneAsync( "mainMenu" );
		}
		else {
			// The pending load is let through rather than queuing a second one behind it, and a
			// later call sees null.
			m_mainMenuLoadAsync.allowSceneActivation = true;
			m_mainMenuLoadAsync = null;
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		IronSource.Agent.onApplicationPause(isPaused);
	}

	/// <summary>
	/// Handler for PLAYFAB_GOT_READONLY_DATA. When the tutorial is not done, the tutorial loads at
	/// once and the held main menu stays pending for FinishTutorial. In both branches the Photon
	/// manager is created last.
	/// </summary>
	private void CreatePhotonManager() 
	{
		if( m_playfabManagerInstance.DoneTutorial ) {
			m_mainMenuLoadAsync.allowSceneActivation = true;
			m_mainMenuLoadAsync = null;

			//If data dd doesnt contain lastVersion key, go to update content
			if (PlayerPrefs.GetFloat("LastVersion", 0f) < GetVersion)
			{
				PlayerPrefs.SetFloat("LastVersion", GetVersion);
				PlayerPrefs.SetInt("ShowUpdateContent", 0);

				Instance.DailyRewardManager.EnsureInitialDate();

				PlayerPrefs.SetInt("RateMeGames", 0);
				PlayerPrefs.SetInt("Rated", 0);

				PlayerPrefs.Save();
			}
		}
		else {
			SceneManager.LoadScene( "tutorial" );

			PlayerPrefs.SetFloat("LastVersion", GetVersion); //to avoid new players viewing update content
			PlayerPrefs.SetInt("ShowUpdateContent", 1); //to avoid new players viewing update content
			PlayerPrefs.Save();
		}
		m_photonManagerInstance = CreateInstance( m_photonManagerPrefab, GetComponent<DeleteSceneObjects>(), transform );
	}

	public void PhotonJoinedRoom() 
	{
		// Loads the game scene in the background and holds activation until EnableGameScene.
		m_gameLoader = SceneManager.LoadSceneAsync( "game" );
		m_gameLoader.allowSceneActivation = false;
	}

	public void EnableGameScene() 
	{
		// Does nothing when no load is pending. Clearing the field makes repeated calls harmless.
		if ( m_gameLoader != null ) {
			m_gameLoader.allowSceneActivation = true;
			m_gameLoader = null;
		}
	}

	public void CheckPlayfabError() 
	{
		if ( PlayfabManager.m_connectError == PlayFab.PlayFabErrorCode.AccountBanned ) {
			GlobalEvents.Invoke( GlobalEvents.Events.PLAYFAB_BANNED );
		}
	}

	/// <summary>
	/// Packs the dotted Application.version into one float, with each part worth a hundredth of the
	/// part before it. For example, "1.2.3" gives 1 + 2/100 + 3/10000 = 1.0203. A part that is not
	/// a number makes float.Parse throw.
	/// </summary>
	public float GetVersion
	{
		get
		{
			float version = 0f;
			float divisor = 1f;
			string[] parts = Application.version.Split('.');
			for(int i = 0; i < parts.Length; ++i)
			{
				version += float.Parse(parts[i]) / divisor;
				divisor *= 100f;
			}
			return version;
		}
	}
	
}
