/*
 * Holds one scene's references to the camera, HUD, managers and registered weapons and upgrades,
 * shares them through the static Instance, and turns network events into changes on cars and UI.
 * Start sets Instance, builds the weapon lookups and sets up any scene-placed car. It then
 * registers every event handler with Bootstrap's PhotonManager, and only then unpauses it, so no
 * event reaches a handler before the scene is ready. Spawn and create messages may arrive in
 * either order; m_gotSpawnMessage and m_spawnParams let whichever comes second finish the local
 * player's spawn. Update pushes local car network sends, mission progress, the tutorial ending and
 * the main-menu scene load; OnDestroy removes all event handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CrashyTownServerData;
using System.Linq;
using System;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Optional car placed in the scene; when set, Start makes it the local player, applies the
	/// current garage car and moves it to the spawn closest to the origin.
	/// </summary>
	public Car m_car;
	/// <summary>
	/// Prefab cloned for the developer car, every car named in a create message and every AI spawn.
	/// </summary>
	public Car m_carPrefab;
	[SerializeField] private GameCamera m_camera;
	[SerializeField] private UIHitDamageMessages m_UIHitDamageHandler;
	[SerializeField] private UIHitDamageMessages m_UIWreckedPointsHandler;
	[SerializeField] private UIDamageFeedback m_UIDamageFeedback;
	[SerializeField] private UICarLabels m_UITapToFire;
	[SerializeField] private UITapToFire m_UITapToActivate;
	[SerializeField] private UILeaderboardManager m_UILeaderboardManager;
	[SerializeField] private UICarLabels m_carLabels;
	[SerializeField] private UIMessageManager m_UIMessageManager;
	[SerializeField] private AIManager m_AIManager;

	[SerializeField] public UIEmojiPopUps m_emojiPopups;
	[SerializeField] public UIMiniMap m_miniMap;
	[SerializeField] PropCarMakeModelList m_carMakeModelList;
	[SerializeField] private Light m_mainLight;

	[SerializeField] private GameObject m_shopCompass;

	[SerializeField] private PlayerSpawner m_overrideSpawner;
	/// <summary>
	/// Offset subtracted from a world position before it is divided into ROI cells by
	/// PositionToROI.
	/// </summary>
	[SerializeField] public Vector3 m_ROIOffset = Vector3.zero;
	[SerializeField] public Vector2 m_ROICount = new Vector2(20, 20);
	/// <summary>
	/// Edge length of one ROI cell in world units; with a zero offset and a size of 5, x = 12 falls
	/// in cell 2.
	/// </summary>
	[SerializeField] public float m_ROISize = 5;
	[SerializeField] public int m_ROICheck = 1;

	[SerializeField] public ShopLaunchSequencer[] m_shops;
	[SerializeField] public UIStartPurchase m_startPurchase;

	/// <summary>
	/// View ID of the room leader's car; -1 means no leader message has arrived yet. Set by
	/// HandleMsgRoomLeader.
	/// </summary>
	private int m_leaderViewID = -1;
	/// <summary>
	/// Leader position sent by the server, returned by LeaderPosition while the leader's car is
	/// disabled for ROI.
	/// </summary>
	private Vector3 m_leaderPosition;

	private RoadManager m_roadManager;
	/// <summary>
	/// Set in Start, so Instance is null until this component's Start has run.
	/// </summary>
	private static Game m_instance;

	//This is used by the hud fader class
	[SerializeField] private CanvasGroup m_canvasGroup;
	[SerializeField] private GameObject m_killedHUD;

	[SerializeField] private Button3D m_boostButton ;

	/// <summary>
	/// Name and CRC lookups filled in Start from m_registeredWeapons; Dictionary.Add throws if two
	/// weapons share a name or a CRC.
	/// </summary>
	private Dictionary<string, WeaponProperties> m_registeredWeaponLookup = new Dictionary<string,WeaponProperties>();
	private Dictionary<uint, WeaponProperties> m_registeredWeaponCRCLookup = new Dictionary<uint,WeaponProperties>();
	public WeaponProperties[] m_registeredWeapons;
	public Upgrade[] m_registeredUpgrades;

	/// <summary>
	/// Clones a prefab under an optional parent without moving it into world space, adds it to the
	/// DeleteSceneObjects keep list, and renames it to the prefab's name so it drops the "(Clone)"
	/// suffix Unity adds.
	/// </summary>
	private T CreateInstance<T>(T prefab, Transform parent=null) where T : MonoBehaviour
	{
		T instance = Instantiate(prefab);
		instance.transform.SetParent(parent, false);
		GetComponent<DeleteSceneObjects>().AddToKeepList(instance.gameObject);
		instance.gameObject.name = prefab.name;
		return instance;
	}


	public void StartHUDFade(float delay, float time)
	{
	}

	public Light Light{
		get{
			return m_mainLight;
		}
	}

	/// <summary>
	/// Waits for the delay, then lowers the HUD canvas alpha linearly from 1 over the given time;
	/// with time 2, alpha is 0.75 after half a second. The loop stops once the timer reaches the
	/// time.
	/// </summary>
	private IEnumerator HUDFade(float delay, float time)
	{
		yield return new WaitForSeconds(delay);

		float timer = 0.0f;
		while(timer < time)
		{
			timer += Time.deltaTime;
			m_canvasGroup.alpha = 1.0f - (timer / time);
			yield return null;
		}
	}

	public void SetShootButtonVisible(bool value)
	{
	}

	public void SetLightIntensity(float intensity)
	{
		m_mainLight.intensity = intensity;
	}

	public void EnableShopCompass()
	{
		m_shopCompass.SetActive(true);
	}

	public Button3D BoostButton{
		get{
			return m_boostButton;
		}
	}

	[Header("Leader reward")]
	[SerializeField]
	private LeaderBonusManager m_leaderBonusManager;
	public LeaderBonusManager LeaderRewardManager{
		get{
			return m_leaderBonusManager ;
		}
	}

	/// <summary>
	/// Toggles the boost button's parent object rather than the button; the getter reads that
	/// parent's own active flag, so an inactive ancestor higher up does not make it return false.
	/// </summary>
	public  bool BoostButtonEnabled
	{
		get{
			return m_boostButton.transform.parent.gameObject.activeSelf ;
		}
		set{
			m_boostButton.transform.parent.gameObject.SetActive( value );
		}
	}

	/// <summary>
	/// Linear scan for the shop with the smallest distance; returns null when m_shops is empty, and
	/// on equal distances the earlier shop in the array is kept.
	/// </summary>
	public ShopLaunchSequencer FindNearestShop(Vector3 position)
	{
		float minDist = float.MaxValue;
		ShopLaunchSequencer closest = null;
		foreach( ShopLaunchSequencer shop in m_shops )
		{
			float dist = Vector3.Distance( shop.transform.position, position );
			if( dist < minDist )
			{
				minDist = dist;
				closest = shop;
			}
		}

		return closest;
	}

	[Header("Tutorial")]

	[SerializeField] public PlayerSpawner[] m_AISpawnersTutorial;
	[SerializeField] private UIMenuGenericMessagePopUp m_tutorialFinishedMessage;
	[SerializeField] private UIBlockingMessageManager m_blockingMessageManager;
	[SerializeField] public UITutorialMessagesManager m_tutorialMessagesManager;

	[Header("OnScreenAmmo")]
	[SerializeField] public UIWeaponAmmo m_onscreenAmmo;
	[SerializeField] public AutoFire m_fireButton;

	public void CheckTutorialAIDead()
	{
	}

	/// <summary>
	/// Ends the tutorial: stops the player's input and brakes, tells every living AI car to stop,
	/// then after 1.5 seconds shows the tutorial finished popup.
	/// </summary>
	private IEnumerator FinishTutorial()
	{
		Car.LocalPlayerCar.InputEnabled = false;
		Car.LocalPlayerCar.Brake();

		foreach( Car c in Car.LocalCars )
		{
			if( c.IsAI && !c.IsDead )
			{
				c.SetBehaviour( Car.AIBehaviour.Stop );
			}
		}

		yield return new WaitForSeconds( 1.5f );

		m_blockingMessageManager.CreateGenericMessage( m_tutorialFinishedMessage );
	}

	public void LeaveTutorial()
	{
		StartCoroutine( LeaveTutorialInternal() );
	}

	/// <summary>
	/// After half a second, captures the camera into the switch render texture and enables that
	/// overlay before stopping rendering, so the last frame stays on screen while Bootstrap leaves
	/// the tutorial.
	/// </summary>
	IEnumerator LeaveTutorialInternal()
	{
		yield return new WaitForSeconds( 0.5f );

		Instance.Camera.RenderToTexture( ref Bootstrap.Instance.m_switchRTT.m_texture );
		Bootstrap.Instance.m_switchRTT.Enable();
		Instance.Camera.StopRendering();

		Bootstrap.Instance.FinishTutorial();
	}

	/// <summary>
	/// First registered upgrade whose CRC matches, or null.
	/// </summary>
	public Upgrade GetUpgrade(uint id)
	{
		foreach (Upgrade up in m_registeredUpgrades)
		{
			if(up.CRC == id)
				return up;
		}

		return null;
	}

	/// <summary>
	/// Timed and untimed upgrades share server IDs and levels: an m_time of zero marks an untimed
	/// upgrade. The timed flag picks which kind may match, and the first match in array order is
	/// returned, or null.
	/// </summary>
	public Upgrade GetUpgrade(int serverID, int serverLevel, bool timed = false)
	{
		foreach (Upgrade up in m_registeredUpgrades)
		{
			if(up.m_time == 0.0f && timed == false && up.m_serverID == serverID && up.m_serverLevel == serverLevel)
				return up;
			if(up.m_time != 0.0f && timed == true && up.m_serverID == serverID && up.m_serverLevel == serverLevel)
				return up;
		}

		return null;
	}

	[Header("Migration")]
	[SerializeField] public GameObject m_migrationSpinner ;
	[SerializeField] public RawImage m_migrationImage ;

	/// <summary>
	/// Also clears Bootstrap's migrating flag; both the purchase-info and the team-info handlers
	/// call this when their message arrives.
	/// </summary>
	public void HideMigrateSpinner()
	{
		m_migrationSpinner.SetActive( false );
		Bootstrap.Instance.m_migrating = false;
	}

	[Header("Missions")]

	[SerializeField] public GameObject m_missionPopup ;
	[SerializeField] public GameObject m_missionCounter ;



	[Header("Racing")]

	public RaceManager RaceManager ;

	[Header("Debug")]
	[SerializeField] private bool m_debugSpawners = false;
	[SerializeField] public UIHitDamageMessages m_hitMessage;

	void Start()
	{
		// Instance is set before anything else so the rest of Start and any handler can use
		// Game.Instance.
		m_instance = this;
		m_roadManager = transform.GetComponent<RoadManager>();

		// After a migration, shows the spinner over the frame captured before the scene switch and
		// turns off the render-texture overlay.
		if( Bootstrap.Instance != null && Bootstrap.Instance.m_migrating )
		{
			m_migrationSpinner.SetActive( true );
			m_migrationImage.texture = Bootstrap.Instance.m_switchRTT.m_texture;
			Bootstrap.Instance.m_switchRTT.Disable();
		}

		foreach(WeaponProperties wp in m_registeredWeapons)
		{
			m_registeredWeaponLookup.Add(wp.name, wp);
			m_registeredWeaponCRCLookup.Add(wp.CRC, wp);
		}

		// Only a scene-placed car is set up here; networked cars are created later by
		// HandleMsgCreate.
		if (m_car != null)
		{
			m_car.SetLocalPlayer();
			m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
			m_car.transform.position = PlayerSpawner.GetClosestPos( Vector3.zero );
		}
		// Runs even when m_car is null, in which case the camera gets a null target until a car is
		// created.
		m_camera.SetTarget(m_car);

		//These has to be last because photon starts sending network messages to us right away

		SmashableMaster.Instance.AssignGuids();

		if( Bootstrap.Instance != null)
		{
			// Each call binds one event code to its handler; the codes must match what the server
			// sends, and a handler receives the sender's actor number and the payload.
			Bootstrap.Instance.PhotonManager.AddEventHandler( 0, HandleMsgCreate );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 1, HandleMsgSpawn );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 18, HandleMsgMove );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 19, HandleMsgFireWeapon );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 20, HandleMsgEquipWeapon );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 23, HandleMsgGetToken );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 21, HandleMsgRemoveWeapon );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 15, HandleMsgLeaderboard );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 2, HandleMsgDeath );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 4, HandleMsgRespawn );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 5, HandleUnregisterROI );

			Bootstrap.Instance.PhotonManager.AddEventHandler( 22, HandleMsgBuyUpgrade);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 6, HandleMsgRemoveUpgrade);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 7, HandleMsgReward);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 24, HandleMsgEmoji );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 8, HandleMsgSmashableRespawn );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 16, HandleMsgRoomLeader );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 26, HandleMsgTeamInfo);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 17, HandleMessageRoomMapUpdate);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 9, HandleMsgUpdateHealth);

			Bootstrap.Instance.PhotonManager.AddEventHandler( 10, HandleMsgMigrateRequest);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 11, HandleMsgMigrateFinished);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 12, HandleMsgAssist);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 3, HandleMsgFirstPlaceKill);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 25, HandleMsgSendHeal);

			Bootstrap.Instance.PhotonManager.AddEventHandler( 13, HandleMsgNextTokenSpawn );

			Bootstrap.Instance.PhotonManager.AddEventHandler( 27, HandleMsgPurchaseInfo );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 14, HandleMsgDailyGem );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 28, HandleMsgReportError );

			Bootstrap.Instance.PhotonManager.AddEventHandler( 29, HandleMsgStopBoost );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 30, HandleMsgShopExitIndex );

			Bootstrap.Instance.PhotonManager.AddEventHandler( 31, HandleMsgMissionComplete);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 32, HandleMsgMissionProgress);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 71, HandleMsgMissionSync);
			Bootstrap.Instance.PhotonManager.AddEventHandler( 33, HandleMsgWeaponCancel );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 98, HandleMsgAISpawn );
			Bootstrap.Instance.PhotonManager.AddEventHandler( 107, HandleSmashableChecksum );

			// Unpaused only after every handler is attached, so queued events find their handlers.
			Bootstrap.Instance.PhotonManager.SetPaused( false );
			Bootstrap.Instance.MasterPlaylist.Play("InGame",true, true);
		}

		// Runs whether or not Bootstrap exists, so the tutorial scene can spawn its own car.
		SpawnDevelopmentCarCheck();
	}

	/// <summary>
	/// Only in the scene named "tutorial": spawns the developer car with its default definition and
	/// rebuilds the leaderboard so it lists that car.
	/// </summary>
	void SpawnDevelopmentCarCheck()
	{
		if( SceneManagerHelper.ActiveSceneName == "tutorial" )
		{
			SpawnDevCar(null);

			this.UILeaderboardManager .RebuildScoreList();
		}
	}

	/// <summary>
	/// Creates a local player car without the network create message. It uses the given definition,
	/// or a fixed default, places it at the override spawner or else a random spawner, snaps the
	/// camera, and keeps the car in the keep list.
	/// </summary>
	public Car SpawnDevCar(CarInstanceDefinition def = null)
	{
		Car playerCar = Instantiate(m_carPrefab);
		playerCar.SetLocalPlayer ();
		Camera.SetTarget(playerCar);
		playerCar.gameObject.name = "Car (mine)";

		if( def == null )
		{
			// Default definition: the third entry of the make and model list, team 1 and fixed
			// cosmetic and component indices.
			def = new CarInstanceDefinition( m_carMakeModelList.m_carDefinitionList[2] );
			def.m_team = 1 ;
			def.m_color = 10 ;
			def.m_body = 3 ;
			def.m_decal = 5 ;
			def.m_aerial = 15 ;
			def.m_components[0] = 1 ;
			def.m_components[1] = 1 ;
			def.m_components[2] = 1 ;
		}
		

		if( Bootstrap.Instance != null )
		{
			// Keeps Bootstrap's tutorial team in line with the team set on the car.
			Bootstrap.Instance.m_tutorialJoinTeam = 1;
		}

		playerCar.UpdateFromGarageInfo( def );
		// The car starts with input off; FinishTutorial and the tutorial check in Update both read
		// this flag.
		playerCar.InputEnabled = false;

		// An assigned override spawner takes priority over a random one.
		Transform spawnPos = m_overrideSpawner == null ? null : m_overrideSpawner.transform;
		if( spawnPos == null )
			spawnPos = PlayerSpawner.GetRandomSpawner();
		playerCar.transform.position = spawnPos.position;
		// Keeps only the spawner's yaw, so the car stays level whatever the spawner's pitch or
		// roll.
		playerCar.transform.rotation = Quaternion.AngleAxis( spawnPos.rotation.eulerAngles.y, Vector3.up );


		// Snapped only after the car's position and rotation are final.
		Camera.SnapCameraImmediate();

		GetComponent<DeleteSceneObjects>().AddToKeepList(playerCar.gameObject);
		return playerCar;
	}

	public Car CarPrefab{
		get{
			return m_carPrefab;
		}
	}


	/// <summary>
	/// Returns null for a name that was not registered in Start.
	/// </summary>
	public WeaponProperties GetWeapon(string name)
	{
		if(m_registeredWeaponLookup.ContainsKey(name))
			return m_registeredWeaponLookup[name];

		return null;
	}

	/// <summary>
	/// Looks up by CRC, the form network messages use for weapon IDs; null if unknown.
	/// </summary>
	public WeaponProperties GetWeapon(uint name)
	{
		if(m_registeredWeaponCRCLookup.ContainsKey(name))
			return m_registeredWeaponCRCLookup[name];

		return null;
	}

	/// <summary>
	/// Picks uniformly from the registered weapons and rerolls while the pick is named
	/// "WeaponShield", so the shield is never returned here.
	/// </summary>
	public WeaponProperties RandomWeapon()
	{
		int index = UnityEngine.Random.Range(0, m_registeredWeapons.Length);
		while(m_registeredWeapons[index].name == "WeaponShield")
		{
			index = UnityEngine.Random.Range(0, m_registeredWeapons.Length);
		}
		return m_registeredWeapons[index];
	}

	public UIHitDamageMessages UIHitDamageHandler{
		get{
			return m_UIHitDamageHandler;
		}
	}

	public UIHitDamageMessages UIWreckedPointHandler{
		get{
			return m_UIWreckedPointsHandler;
		}
	}

	public AIManager AIManager{
		get{
			return m_AIManager;
		}
	}

	public UIDamageFeedback UIDamageFeedback{
		get{
			return m_UIDamageFeedback;
		}
	}

	public UIMessageManager UIMessageManager{
		get{
			return m_UIMessageManager;
		}
	}

	[SerializeField]
	public UINearbyPlayers m_nearbyPlayers;
	public UINearbyPlayers UINearbyPlayers{
		get{
			return m_nearbyPlayers;
		}
	}

	public UICarLabels UICarLabels{
		get{
			return m_carLabels;
		}
	}

	public UICarLabels UITapToFire{
		get{
			return m_UITapToFire;
		}
	}

	public UITapToFire UITapToActivate{
		get{
			return m_UITapToActivate;
		}
	}

	public UILeaderboardManager UILeaderboardManager{
		get{
			return m_UILeaderboardManager;
		}
	}

	public PropCarMakeModelList CarMakeModelList{
		get{
			return m_carMakeModelList;
		}
	}

	/// <summary>
	/// Removes every handler on the PhotonManager, not only the ones added in Start, then clears
	/// Car's actor sync data.
	/// </summary>
	void OnDestroy()
	{
		if(Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager != null)
			Bootstrap.Instance.PhotonManager.RemoveAllEventHandlers();
		Car.ClearActorSync();
	}

	/// <summary>
	/// Takes an instance of the prefab from its FastPool at the given position, rotation and
	/// parent.
	/// </summary>
	public Transform PooledInstantiate(GameObject baseObject, Transform parent, Vector3 position, Quaternion rotation)
	{
		FastPool pool = FastPoolManager.GetPool(baseObject, true);
		return pool.FastInstantiate(position, rotation, parent).transform;
	}

	/// <summary>
	/// Returns null for a null prefab. Otherwise it takes an instance from the pool and gives its
	/// SelfReturnToPool the prefab, which names the pool the instance goes back to. It also plays
	/// every child particle system, because a reused instance does not restart them on its own.
	/// </summary>
	public Transform TryPooledInstantiateSelfReturn(Transform baseObject, Transform parent, Vector3 position, Quaternion rotation)
	{
		if( baseObject == null )
			return null;

		FastPool pool = FastPoolManager.GetPool(baseObject.gameObject, true);
		Transform result = pool.FastInstantiate(position, rotation, parent).transform;
		SelfReturnToPool fx = result.GetComponent<SelfReturnToPool>();
		if(fx != null)
		{
			fx.Prefab = baseObject;
		}
		foreach( ParticleSystem ps in result.GetComponentsInChildren<ParticleSystem>() )
		{
			ps.Play();
		}
		return result;
	}

	/// <summary>
	/// The prefab passed must be the one the object was pooled from, since it selects the pool the
	/// object returns to.
	/// </summary>
	public void PooledDestroy(GameObject baseObject, GameObject obj)
	{
		FastPool pool = FastPoolManager.GetPool(baseObject, true);
		pool.FastDestroy(obj);
	}

	/// <summary>
	/// Ends ad game time, plays the death sting and starts the death camera sequence aimed at
	/// whoever killed the local player.
	/// </summary>
	public void GoToDeathCam()
	{
		Bootstrap.Instance.AdManager.GameTimeEnd();
		Bootstrap.Instance.MasterPlaylist.Play("DeathSting", false, false) ;
		StartCoroutine (ShowDeathScreenshot(false, Car.LocalPlayerCar.GetKillerCar()));
	}

	public void DebugDeathCam()
	{
		StartCoroutine(ShowDeathScreenshot(true, Car.LocalPlayerCar));
	}

	/// <summary>
	/// Outside debug: waits, points the camera at the killer, then waits for the tracking time.
	/// Debug skips both waits and the killer tracking. Either way it ends by allowing the main menu
	/// load.
	/// </summary>
	private IEnumerator ShowDeathScreenshot(bool debug, Car killer)
	{
		if(!debug)
		{
			yield return new WaitForSeconds(Camera.CommonProperties.m_deathWaitBeforeTrack);
			Camera.SetKillerCar(killer);
		}

		if(!debug)
		{
			yield return new WaitForSeconds(Camera.CommonProperties.m_deathTrackTime);
		}
		AllowGoToMainMenu();
	}

	public void GoToMenuAfterDeath()
	{
		// Only sets Bootstrap's flag; the menu load itself is driven by AllowGoToMainMenu and
		// WaitForMainMenuLoad.
		Bootstrap.Instance.m_supressDisconnectMainMenuLoad = true;
	}

	private bool m_allowGoToMainMenu = false;

	/// <summary>
	/// Disconnects and raises the flag WaitForMainMenuLoad polls from Update each frame.
	/// </summary>
	public void AllowGoToMainMenu()
	{
		Bootstrap.Instance.PhotonManager.Disconnect();
		m_allowGoToMainMenu = true;
	}

	private bool m_startMainMenuLoad = false;
	private AsyncOperation m_mainMenuLoad = null;

	/// <summary>
	/// Polled every frame. The first call after AllowGoToMainMenu starts an async load of
	/// "mainMenu" with activation held back. Later calls wait for it to be ready, request mission
	/// progress, capture the last frame into the switch texture, then activate the scene and reset
	/// both fields.
	/// </summary>
	public void WaitForMainMenuLoad()
	{
		if( m_allowGoToMainMenu )
		{
			if( m_mainMenuLoad == null )
			{
				m_mainMenuLoad = SceneManager.LoadSceneAsync( "mainMenu" );
				m_mainMenuLoad.allowSceneActivation = false;
			}
			else
			{
				// With allowSceneActivation false, Unity holds progress at 0.9 once loading is
				// done, so this value marks a load that is ready to activate.
				if( m_mainMenuLoad.progress == 0.9f ) //This progress magic value came from https://docs.unity3d.com/ScriptReference/AsyncOperation-progress.html
				{
					Bootstrap.Instance.PlayfabManager.RequestMissionProgress();

					Instance.Camera.RenderToTexture( ref Bootstrap.Instance.m_switchRTT.m_texture );
					Bootstrap.Instance.m_switchRTT.Enable();
					Instance.Camera.StopRendering();

					m_mainMenuLoad.allowSceneActivation = true;
					m_allowGoToMainMenu = false;
					m_mainMenuLoad = null;
				}
			}
		}
	}

	public static Game Instance{
		get{
			return m_instance;
		}
	}

	public GameCamera Camera{
		get{
			return m_camera;
		}
	}

	public RoadManager RoadManager{
		get{
			return m_roadManager;
		}
	}

	public bool IsDebuggingSpawners{
		get{
			return m_debugSpawners;
		}
	}

	[SerializeField]
	public int m_bonusTeam;

	/// <summary>
	/// Gives each local car a chance to send its network state every frame.
	/// </summary>
	void Update () {

		for(int index = 0; index < Car.m_localCars.Count; index++ )
		{
			Car.m_localCars[index].TrySendNetwork();
		}

		// Survive missions advance with time: elapsed seconds are added as assumed progress, which
		// is reset whenever the server reports progress.
		if( Bootstrap.Instance != null && Bootstrap.Instance.MissionManager.CurrentMission != null && Bootstrap.Instance.MissionManager.CurrentMission.Key == "Survive" )
		{
			Bootstrap.Instance.MissionManager.AssumedExtraProgress += Time.deltaTime;
		}

		CarBullbar.RemoveCollisionParticles();


		// In the tutorial, a disabled player input returns early, which also skips
		// WaitForMainMenuLoad for that frame.
		if( SceneManagerHelper.ActiveSceneName == "tutorial" )
		{
			if( !Car.LocalPlayerCar.InputEnabled )
				return;

			// The tutorial ends once the player is first on the leaderboard and at least three
			// shots are counted; the flag makes it trigger only once.
			if( Car.LocalPlayerCar.LeaderboardPosition == 1 && !m_tutorialOverTriggered )
			{
				if( Instance.m_tutorialMessagesManager.ShotsCounted >= 3 )
				{
					m_tutorialOverTriggered = true;
					StartCoroutine( KickOffTutorialOverCameraShift() );
				}
			}
		}

		WaitForMainMenuLoad();
		
	}

	[SerializeField] GameCameraProperties m_tuteCameraPropsPort;
	[SerializeField] GameCameraProperties m_tuteCameraPropsLand;

	/// <summary>
	/// Waits two seconds, stops camera idling and applies the tutorial camera properties for
	/// portrait and landscape, then runs FinishTutorial.
	/// </summary>
	private IEnumerator KickOffTutorialOverCameraShift()
	{
		yield return new WaitForSeconds( 2 );

		Camera.DisableIdling();
		Camera.OverrideProps( m_tuteCameraPropsPort, m_tuteCameraPropsLand );

		StartCoroutine (FinishTutorial ());
	}

	private bool m_tutorialOverTriggered = false;

	/// <summary>
	/// Casting to int truncates toward zero, so positions just either side of the offset share cell
	/// 0. With a zero offset and size 5, x = -3 and x = 3 both map to 0. The result holds the x and
	/// z cells as floats.
	/// </summary>
	public Vector2 PositionToROI(Vector3 position)
	{
		float x = (int)((position.x - m_ROIOffset.x) / m_ROISize);
		float z = (int)((position.z - m_ROIOffset.z) / m_ROISize);
		return new Vector2(x, z);
	}

	/// <summary>
	/// True only when a leader ID has been received and a car with that view ID is registered.
	/// </summary>
	public bool HaveLeaderPosition{
		get{
			return m_leaderViewID != -1 && Car.GetByViewID(m_leaderViewID) != null;
		}
	}

	/// <summary>
	/// False when there is no local player; otherwise the leader must be known and be the local
	/// player's view ID.
	/// </summary>
	public bool AmILeader{
		get{
			if(Car.LocalPlayerCar == null)
				return false;
			
			return (HaveLeaderPosition && m_leaderViewID == Car.LocalPlayerCar.NetworkViewID);
		}
	}

	/// <summary>
	/// Live transform position while the leader's car is active for ROI, otherwise the last
	/// position the server sent. Logs an error and returns zero when no leader car exists.
	/// </summary>
	public Vector3 LeaderPosition{
		get{
			Car leader = Car.GetByViewID(m_leaderViewID);
			if(leader != null)
			{
				if( !leader.IsDisabledForROI )
					return leader.transform.position;
				else
					return m_leaderPosition;
			}

			Debug.LogError("Getting leader position but they don't exist - please check HaveLeaderPosition first!");
			return Vector3.zero;
		}
	}

	/// <summary>
	/// A nonzero m_AI_ID is the view ID of an AI car. Zero means a player's packet, resolved
	/// through the sender's actor number. The packet is dropped if that car is missing, disabled or
	/// marked for the death scene.
	/// </summary>
	private void HandleMsgMove(int sender, object data)
	{
		Car.NetworkSyncPacket packet = data as Car.NetworkSyncPacket;
		if(packet == null) return;

		int viewID = (int)packet.m_AI_ID;
		if( viewID == 0 )
		{
			if( Car.GetByActorNr( sender ) == null )
				return;
			viewID = Car.GetByActorNr( sender ).NetworkViewID;
		}

		if (Car.GetByViewID(viewID) != null && Car.GetByViewID(viewID).enabled == true && !Car.GetByViewID(viewID).ForDeathScene)
			Car.GetByViewID(viewID).ReceiveTransform(packet);
	}

	private void HandleMsgLeaderboard(int sender, object data)
	{
		// The payload is cast directly and handed to the leaderboard UI as the full entry list.
		LeaderboardEntry[] entries = (LeaderboardEntry[])data;
		Instance.UILeaderboardManager.SetLeaderboardEntries(entries);
	}

	/// <summary>
	/// Set when the server asks for migration; read through MigrateQueued.
	/// </summary>
	private bool m_migrateQueued = false;
	public bool MigrateQueued{
		get{
			return m_migrateQueued;
		}
	}

	private void HandleMsgMigrateRequest( int sender, object data )
	{
		Debug.Log( "We are being asked to migrate!" );
		m_migrateQueued = true;
	}

	/// <summary>
	/// Captures the current frame into the switch render texture before loading "migration"
	/// synchronously; the next Game's Start shows that texture under the spinner.
	/// </summary>
	private void HandleMsgMigrateFinished( int sender, object data )
	{
		Debug.Log( "Migrate underway!" );

		Instance.Camera.RenderToTexture( ref Bootstrap.Instance.m_switchRTT.m_texture );
		Bootstrap.Instance.m_switchRTT.Enable();

		SceneManager.LoadScene("migration");
	}

	/// <summary>
	/// Payload layout: [0] victim view ID, [2], [3] and [7] passed to KillWhenHit, [4..6] explosion
	/// position, [8] a flag for dying without a hit, [9..12] local rewards. Fewer than nine entries
	/// or an unknown victim are ignored.
	/// </summary>
	private void HandleMsgDeath(int sender, object data)
	{
		object[] package = data as object[];
		if(package == null || package.Length < 9)
			return;
		Debug.Log("Got death message for "+((int)package[0]).ToString());
		Car carKilled = Car.GetByViewID((int)package[0]);
		if(carKilled != null)
		{
			// With the flag set, the local player explodes locally while a remote car is simply
			// hidden and marked dead.
			if((bool)package[8])
			{
				Debug.Log("Welcome to splash town!");
				if(carKilled == Car.LocalPlayerCar)
				{
					carKilled.JustExplodeLocal (false);
				}
				else
				{
					carKilled.gameObject.SetActive(false);
					carKilled.IsDead = true;
				}
			}
			else
			{
				carKilled.KillWhenHit((int[])package[2], (int)package[3], (int)package[7]);
			}


			// Rewards are read only for the local player and only when the payload carries all
			// thirteen entries.
			if(carKilled == Car.LocalPlayerCar && package.Length >= 13)
			{
				Bootstrap.Instance.RewardManager.CoinReward = (int)package[9];
				Bootstrap.Instance.RewardManager.GemReward = (int)package[10];
				Bootstrap.Instance.RewardManager.XPReward = (int)package[11];
				Bootstrap.Instance.RewardManager.XPPerKill = (int)package[12];

				Bootstrap.Instance.AdManager.DisconnectedCleanly = true;
			}

			Vector3 position = new Vector3((float)package[4], (float)package[5], (float)package[6]); 
			if(Instance.m_miniMap != null)
				Instance.m_miniMap.AddExplosion(carKilled, position);
		}
	}

	/// <summary>
	/// Only human cars are told about the assist, and they record it against the local player's
	/// view ID.
	/// </summary>
	public void HandleMsgAssist(int sender, object data)
	{
		object[] package = data as object[];
		if(package == null || package.Length < 1)
			return;
		Car assist = Car.GetByViewID((int)package[0]);
		if(assist != null && !assist.IsAI)
			assist.SetAssistKill(Car.LocalPlayerCar.NetworkViewID);
	}

	/// <summary>
	/// The spinner is hidden whatever the payload. A nonempty body sets up a head start: camera
	/// moved to [1..3] with [4], head start string sent, mission sync requested if a mission is
	/// active, then cost taken, ads prepared, the shield deployed if bought, and head start rewards
	/// cleared.
	/// </summary>
	public void HandleMsgPurchaseInfo(int sender, object data)
	{
		object[] package = (object[])data;

		string body = package[0] as string;

		Instance.HideMigrateSpinner();

		if(string.IsNullOrEmpty(body) == false)
		{
			Instance.Camera.UpdateToPosition(new Vector3((float)package[1], (float)package[2], (float)package[3]), (float)package[4], null);

			PhotonNetwork.RaiseEvent(70, Bootstrap.Instance.PlayfabManager.GetHeadStartString(), true, new RaiseEventOptions());

			if(Bootstrap.Instance.MissionManager.CurrentMission != null)
			{
				PhotonNetwork.RaiseEvent(71, null, true, new RaiseEventOptions());
			}

			Bootstrap.Instance.PlayfabManager.TakeCostForHeadStart();
			Bootstrap.Instance.AdManager.PlayGameForInterstitial(); //So that interstitials can appear

			if(Bootstrap.Instance.AdManager.WantInterstitial(true))
				Bootstrap.Instance.AdManager.LoadIntersitial();

			if(Bootstrap.Instance.PlayfabManager.HeadStartHaveShield)
			{
				Car.LocalPlayerCar.DeployShield(60);//60 is the duration, keep it synced between you and the server
			}

			Bootstrap.Instance.PlayfabManager.ClearHeadStartRewards();
		}
	}

	/// <summary>
	/// Ignored while the local player is dead. Otherwise each listed car that is not local is
	/// deregistered from ROI using the float in [1]; local cars keep running.
	/// </summary>
	public void HandleUnregisterROI(int sender, object data)
	{
		if(Car.LocalPlayerCar != null && Car.LocalPlayerCar.IsDead ==true)
			return;

		object[] package = data as object[];
		if(package == null || package.Length < 2)
			return;
		int[] carIDList = package[0] as int[];
		if(carIDList == null)
			return;

		foreach(int id in carIDList)
		{
			Car car = Car.GetByViewID(id);
			if(car != null && car.IsLocal == false)
			{
				car.DeregisterForROI((float)package[1]);
			}
		}
	}

	private void HandleMsgPlayerLeaderboard(int sender, object data)
	{
		Car.LocalPlayerCar.LeaderboardUpdate((byte)data);
	}

	/// <summary>
	/// The payload reuses WeaponFireRequest, with m_weaponID holding the upgrade CRC. Local cars
	/// are skipped because their upgrades change locally.
	/// </summary>
	private void HandleMsgRemoveUpgrade(int sender, object data)
	{
		WeaponFireRequest packet = data as WeaponFireRequest;
		if(packet != null)
		{
			Car attacker = Car.GetByViewID(packet.m_senderViewID);
			if(attacker != null && attacker.IsLocal == false)
			{
				attacker.RemoveUpgrade(Instance.GetUpgrade(packet.m_weaponID));
			}
		}
	}



	/// <summary>
	/// Each entry is a smashable index that SmashableMaster respawns.
	/// </summary>
	private void HandleMsgSmashableRespawn(int sender, object data)
	{
		short[] smashables = data as short[];
		if(smashables == null)
			return;
		foreach(short index in smashables)
		{
			SmashableMaster.Instance.Respawn(index);
		}
	}

	/// <summary>
	/// Stays true once the first spawn message arrives; create, team info and token handlers branch
	/// on it.
	/// </summary>
	private bool m_gotSpawnMessage = false;
	public bool GotSpawnMessage{
		get{
			return m_gotSpawnMessage;
		}
	}

	/// <summary>
	/// Kept so HandleMsgCreate can finish the local spawn when the spawn message came first.
	/// </summary>
	object[] m_spawnParams;

	/// <summary>
	/// If the local car exists, it is activated, refreshed from its definition and finished with
	/// these parameters. Otherwise only the stored parameters and flag remain for HandleMsgCreate.
	/// </summary>
	private void HandleMsgSpawn(int sender, object  data)
	{
		m_spawnParams = (object[])data;
		m_gotSpawnMessage = true;
		if(Car.LocalPlayerCar == null)
		{
			Debug.Log("Local player is null, got spawn message - setting m_gotSpawnMessage to true");
		}
		else
		{
			Car.LocalPlayerCar.gameObject.SetActive(true);
			Car.LocalPlayerCar.UpdateFromGarageInfo( Car.LocalPlayerCar.m_carDefinition );
			Car.LocalPlayerCar.FinishedSpawn(  m_spawnParams );
		}
	}

	/// <summary>
	/// [0] leader view ID, [1..3] leader position; shorter payloads are ignored.
	/// </summary>
	private void HandleMsgRoomLeader(int sender, object data)
	{
		object[] package = data as object[];
		if(package == null || package.Length < 4)
			return;
		m_leaderViewID = (int)package[0];
		m_leaderPosition = new Vector3((float)package[1], (float)package[2], (float)package[3]);
	}

	/// <summary>
	/// Hides the spinner before checking the payload. Before the first spawn it shows the club
	/// bonus screen and join-team popup. [2] and [3] are reinterpreted as uint by copying their
	/// bytes, so -1 becomes 4294967295. [7..9] are team counts logged as percent from their mean:
	/// 12, 9, 9 gives 20%, -10%, -10%.
	/// </summary>
	private void HandleMsgTeamInfo(int sender, object data)
	{
		int[] package = data as int[];

		Instance.HideMigrateSpinner();

		if(package == null || package.Length < 10)
			return;

		if( !m_gotSpawnMessage )
		{
			int clubID = package[0];
			int rankID = package[1];
			uint statusHash = BitConverter.ToUInt32( BitConverter.GetBytes( package[2] ), 0 );
			uint statusHashCol = BitConverter.ToUInt32( BitConverter.GetBytes( package[3] ), 0 );
			m_clubBonus.SetUpScreen( clubID, package[4], rankID, statusHash, statusHashCol );
			m_blockingMessageManager.CreateGenericMessage( m_joinTeamPopup );
		}

		float avg = (package[7]+package[8]+package[9])/3.0f;


		float[] percents = new float[3];
		for (int i = 0; i < 3; i++) {
			percents[i] = package[7+i]/avg ;
			percents[i] = (percents[i]-1.0f)*100.0f ;

		}

		Debug.Log(string.Format("R: [{0}] {3}%, B: [{1}] {4}%, G: [{2}] {5}%",
			package[7],
			package[8],
			package[9],
			percents[0].ToString("F2"),
			percents[1].ToString("F2"),
			percents[2].ToString("F2")));
	}

	[SerializeField]
	public UIMenuGenericMessagePopUp m_joinTeamPopup;
	[SerializeField] public UISelectClubBonus m_clubBonus;


	/// <summary>
	/// Only handled when [0] is the local player's view ID; [1] tokens are added one at a time. The
	/// message popup appears only after the spawn message, but tokens are counted either way.
	/// </summary>
	private void HandleMsgGetToken(int sender, object data)
	{
		int[] package = data as int[];
		if(package == null || package.Length < 2 || Car.LocalPlayerCar == null)
			return;
		if(Car.LocalPlayerCar.NetworkViewID != package[0])
			return;

		for(int index = 0; index < package[1]; index++)//This is the number of tokens rewarded the body was hit
		{

			if(Car.LocalPlayerCar != null && Instance.m_gotSpawnMessage)
			{
				Instance.UIMessageManager.CreateMessage(global::UIMessageManager.MessageSprite.TOKEN,
				                                        Car.LocalPlayerCar.PropCurrency.m_tokenMessageColor, "Got A Token",
				                                        0,
				                                        null);
			}

			Car.LocalPlayerCar.AddTokens(1, true);
			Instance.UILeaderboardManager.AddToken();
		}
	}

	/// <summary>
	/// Only cars other than the local player's are reset here: alive, fresh health, hit effects and
	/// time alive, moved to [1..3] with yaw [4]. Cars simulated on this client also get physics
	/// reset and are reactivated.
	/// </summary>
	private void HandleMsgRespawn(int sender, object data)
	{
		object[] package = (object[])data;
		int viewID = (int)package[0];
		Car car = Car.GetByViewID(viewID);
		bool isMe = false;

		if(car != null)
		{
			if(isMe || car != Car.LocalPlayerCar)
			{
				car.IsDead = false;
				car.RepickWobbleSign();
				car.ResetHealth();
				car.ResetHitEffects();
				car.ResetTimeAlive();
				car.transform.position = new Vector3((float)package[1], (float)package[2], (float)package[3]);
				car.transform.rotation = Quaternion.AngleAxis((float)package[4], Vector3.up);
				if(car == Car.LocalPlayerCar)
				{
					Camera.SnapCameraImmediate();
				}
				
				if(car.IsLocal == true)
				{
					car.ResetPhysics();
					car.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Only acts when the reward is for the local player. It builds the end list from a position
	/// entry (rank [1] unless a score override is set) and an XP entry from the ahead-of count [10]
	/// and player count [11], followed by bonus rewards.
	/// </summary>
	private void HandleMsgReward(int sender, object data)
	{
		int[] package = data as int[];
		if(package == null || package.Length < 12)
			return;
		int viewID = package[0];
		int rank = package[1];

		Car killed = Car.GetByViewID(viewID);
		Debug.Log ("Got reward message for " + viewID);
		if(killed == Car.LocalPlayerCar)
		{
			Bootstrap.Instance.m_goToRewardsList = true;
			List<RewardInstance> rewardList = new List<RewardInstance>();

			RewardInstance instancePosition = new RewardInstance();
			if (Bootstrap.Instance.m_overrideScore == -1)
			{
				instancePosition.m_multiplier = package[1];
				instancePosition.m_whatYouDid = package[1];
			}
			else 
			{
				instancePosition.m_multiplier = Bootstrap.Instance.m_overrideScore ;
				instancePosition.m_whatYouDid = Bootstrap.Instance.m_overrideScore;	
			}
			instancePosition.m_reward = Bootstrap.Instance.RewardManager.m_pointsReward;
			rewardList.Add(instancePosition);

			RewardInstance instanceXP = new RewardInstance();
			instanceXP.m_reward = Bootstrap.Instance.RewardManager.m_rewardXP;
			Debug.Log("You were ahead of " + package[10]);
			instanceXP.m_multiplier = package[10]+1 ;
			instanceXP.m_whatYouDid = package[10] ;
			instanceXP.m_playersInGame = package[11];
			rewardList.Add(instanceXP);

			// Players minus those beaten; 10 players with 4 beaten gives 6.
			UIAnimateEndCap.m_lastValidLeaderboard = package[11]-package[10];

			if(Bootstrap.Instance.RewardManager.Killer == null)
			{
				Bootstrap.Instance.RewardManager.Killer = Bootstrap.Instance.m_killerDefinition;
			}

			List<RewardInstance> bonusRewards = new List<RewardInstance>();
			// Each server index from First up to 9 reads its value from the payload and looks for
			// a matching definition in the list at index minus 2; values with no match add
			// nothing.
			for(RewardDefinition.ServerIndex index = RewardDefinition.ServerIndex.First; (int)index < 10; index = index + 1)
			{
				RewardDefinition target = Bootstrap.Instance.RewardManager.m_rewardListList[(int)index-2].FindWithValue(package[(int)index]);
				if(target != null)
				{
					RewardInstance instanceReward = new RewardInstance();
					instanceReward.m_whatYouDid = package[(int)index];
					instanceReward.m_reward = target;
					bonusRewards.Add(instanceReward);
				}
			}
			//We can have more goodies to show, so crop it off by priority
			bonusRewards = bonusRewards.OrderByDescending(reward => reward.m_reward.m_priority).Take(3).ToList();
			rewardList.AddRange(bonusRewards);

			Bootstrap.Instance.RewardManager.m_rewardsToGive = rewardList;
		}
	}

	/// <summary>
	/// Passes the byte payload to the minimap as its pips.
	/// </summary>
	private void HandleMessageRoomMapUpdate(int sender, object message)
	{
		byte[] locations = message as byte[];
		Instance.m_miniMap.SetPips( locations );
	}
	
	/// <summary>
	/// The payload is groups of four ints: actor, view ID, held weapon CRC, upgrades. A trailing
	/// partial group is skipped by the integer division, and a view ID already mapped makes
	/// Dictionary.Add throw.
	/// </summary>
	private void HandleMsgCreate(int sender, object msg)
	{
		Debug.Log ("My actor is " + PhotonNetwork.player.ID);

		if (msg is int[])
		{
			int[] list = (int[])msg;
			for (int index = 0; index < list.Length/4; index++)
			{
				Car newCar = Instantiate(m_carPrefab);
				
				int actorID = list[index * 4 + 0];
				int viewID = list[index * 4 + 1];
				uint itemType = (uint)list[index*4 + 2];
				int upgrades = list[index*4 + 3];

				Car.m_carViewToActorMapping.Add(viewID, actorID);

				// The own car becomes the local player. It is active only if the spawn message has
				// already arrived, in which case the spawn finishes here and the render-texture
				// overlay is dropped.
				if( PhotonNetwork.player.ID == actorID )
				{
					Debug.Log ("Got create message for me (" + actorID + "), viewID is " + viewID);

					newCar.gameObject.name = "Car (mine)";
					newCar.SetLocalPlayer();
					Camera.SetTarget(newCar);

					newCar.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
					newCar.RegisterAsNetworkCar(actorID, viewID, false, true);

					newCar.gameObject.SetActive(m_gotSpawnMessage);

					if( m_gotSpawnMessage )
					{
						Bootstrap.Instance.m_switchRTT.Disable();
						Car.LocalPlayerCar.FinishedSpawn( m_spawnParams );
					}

				}
				else
				{

					Debug.Log ("Got create message for other (" + actorID + "), viewID is " + viewID);

					// Other players' cars start with visuals off until ROI activates them, bullbar
					// off, their held weapon if the CRC is nonzero, and their upgrades queued.
					newCar.gameObject.name = "Car (actor " + viewID + ")";
					newCar.VisualDeactivateROI();
					newCar.RegisterAsNetworkCar(actorID, viewID, true, true);
				
					newCar.m_bullbar.enabled = false;
				
					if(itemType != 0)
						newCar.GiveWeapon(Instance.GetWeapon(itemType), false);

					newCar.QueueUpgrades(upgrades);
				}
			}

			// Rebuilt once after all cars in the message are created.
			Instance.UILeaderboardManager .RebuildScoreList();
		}
	}

	private void HandleMsgBuyUpgrade(int sender, object data)
	{
		int[] package = data as int[];
		if(package == null) return;
		Car buyer = Car.GetByViewID(package[0]);
		if(buyer != null)
		{
			// The int is reinterpreted bit for bit as the uint CRC, since the payload carries it
			// as a signed int.
			uint upgradeCRC = BitConverter.ToUInt32(BitConverter.GetBytes(package[1]), 0);
			
			//Make sure:
			// 1. This is not us, as we do local updates from the upgrade shop
			// 2. We don't already have this upgrade
			if(buyer == Car.LocalPlayerCar && buyer.HaveUpgrade(upgradeCRC))
				return;
			else
				buyer.AddNetworkUpgrade(upgradeCRC);

		}
	}

	/// <summary>
	/// Equips the fired weapon on the owner first, so the remote fire runs on the right weapon even
	/// if the equip message was missed; logs a warning when the weapon or owner is unknown.
	/// </summary>
	private void HandleMsgFireWeapon(int sender, object data)
	{
		WeaponFireResult package = data as WeaponFireResult;
		if(package == null) return;
		
		WeaponProperties properties = Instance.GetWeapon(package.m_weaponID);
		Car weaponOwner = Car.GetByViewID(package.m_senderViewID);

		if(properties != null && weaponOwner != null)
		{
			weaponOwner.GiveWeapon(properties, false);
			weaponOwner.Weapon.FireNetworkRemote(package.m_targetViewIDs, package);
		}
		else
		{
			Debug.LogWarning("Firing a weapon, but the thing doesn't exist...");
		}
	}

	/// <summary>
	/// The payload is not read; any cancel stops the local player's current firing.
	/// </summary>
	void HandleMsgWeaponCancel( int sender, object data )
	{
		if( Car.LocalPlayerCar != null && Car.LocalPlayerCar.Weapon != null )
		{
			Car.LocalPlayerCar.Weapon.CancelFiring();
		}
	}

	/// <summary>
	/// [0] car view ID, [1] weapon CRC; unlike the fire path, GiveWeapon is called with true here.
	/// </summary>
	private void HandleMsgEquipWeapon(int sender, object data)
	{
		int[] package = data as int[];
		if(package == null || package.Length < 2)
			return;
		Car carToGetWeapon = Car.GetByViewID(package[0]);
		WeaponProperties wepProperties = Instance.GetWeapon((uint)package[1]);
		if(wepProperties != null && carToGetWeapon != null)
		{
			carToGetWeapon.GiveWeapon(wepProperties, true);
		}
	}

	/// <summary>
	/// The payload must be a boxed int view ID; any other type is ignored.
	/// </summary>
	private void HandleMsgRemoveWeapon(int sender, object data)
	{
		int? viewID = data as int?;
		if(!viewID.HasValue)
			return;
		Car eventCar = Car.GetByViewID(viewID.Value);
		if(eventCar != null)
		{
			eventCar.RemoveWeaponNetwork();
		}
	}

	/// <summary>
	/// [2] packs state in bits: value 4 is the healing flag and the low two bits are desired health
	/// 0 to 3, so 6 means healing with desired health 2. The leaderboard label refreshes only when
	/// position [1] changes, and score [3] is only ever raised.
	/// </summary>
	private void HandleMsgUpdateHealth(int sender, object data)
	{
		object[] package = data as object[];
		if(package == null || package.Length < 7)
			return;
		Car carToUpdate = Car.GetByViewID((int)package[0]);

		if(carToUpdate == null)
			return;

		byte healthStatus = (byte)package[2];

		carToUpdate.SetHealing( ( healthStatus & 4 ) != 0 );
		carToUpdate.SetDesiredHealth( (byte)( healthStatus & 3 ) );

		int pulseID = (int)package[4];
		int pulseScore = (int)package[5];
		int scoreFromPulse = (int)package[6];

		if((byte)package[1] != carToUpdate.LeaderboardPosition)
		{

			carToUpdate.LeaderboardPosition = (byte)package[1];
			Instance.UICarLabels.UpdateLeaderboardPosition(carToUpdate, carToUpdate.LeaderboardPosition);
		}

		if(carToUpdate.Score < (int)package[3])
		{
			carToUpdate.SetScoreRemote((int)package[3]);
		}

		//Lockon and v2 battering
		carToUpdate.ValidateROIPulseScore(pulseID, pulseScore, scoreFromPulse);
	}

	/// <summary>
	/// A string payload is parsed into an AI definition. The sending actor owns the AI: on the
	/// sender's client it runs locally, elsewhere it is remote with visuals off. AI spawned for a
	/// target stops four units ahead of the local player; others drive and shoot from their spawn
	/// point with a random yaw.
	/// </summary>
	private void HandleMsgAISpawn( int sender, object data )
	{
		if( data is string )
		{
			Car playerCar = Instantiate( m_carPrefab );
			CarInstanceDefinition def = new CarInstanceDefinition( (string)data );
			def.m_live = true;
			playerCar.gameObject.name = "Car (AI " + def.m_AI_ID + ")";
			
			if( PhotonNetwork.player.ID == sender )
			{
				playerCar.SetAI( def );
			}
			else
			{
				playerCar.SetAIRemote( def );
				playerCar.VisualDeactivateROI();
			}

			playerCar.RegisterAsNetworkCar( sender, def.m_AI_ID,
				PhotonNetwork.player.ID != sender, false
			);

			playerCar.UpdateFromGarageInfo( def );
			if( Instance.AIManager.IsSpawnForTarget )
			{
				playerCar.transform.position = Car.LocalPlayerCar.transform.position + Car.LocalPlayerCar.transform.forward * 4;
				playerCar.SetBehaviour( Car.AIBehaviour.Stop );
			}
			else
			{
				playerCar.transform.position = def.m_AI_SpawnPos;
				playerCar.transform.rotation = Quaternion.AngleAxis( UnityEngine.Random.Range( 0.0f, 360.0f ), Vector3.up );
				playerCar.SetBehaviour( Car.AIBehaviour.DriveAndShoot );
			}
		}
	}

	void HandleMsgEmoji(int sender, object data)
	{
	}

	/// <summary>
	/// Adds score [1] only when [0] is the local player's view ID.
	/// </summary>
	void HandleMsgFirstPlaceKill( int sender, object data )
	{
		int[] package = data as int[];
		if( package == null || package.Length < 2 || Car.LocalPlayerCar == null )
			return;
		if( package[0] == Car.LocalPlayerCar.NetworkViewID )
		{
			Car.LocalPlayerCar.AddScore(package[1], Car.ScoreSource.Other);
		}
	}

	/// <summary>
	/// Passes five ints to the target car's current healer; logs a warning when the target is
	/// unknown.
	/// </summary>
	void HandleMsgSendHeal( int sender, object data )
	{
		int[] package = data as int[];
		if(package == null || package.Length < 6)
			return;
		Car target = Car.GetByViewID(package[0]);
		if(target != null)
		{
			target.m_currentHealer.HealNetworkRemote(
				package[1],
				package[2],
				package[3],
				package[4],
				package[5]
			);
		}
		else
		{
			Debug.LogWarning("Can't find who is sending health.");
		}
	}
	
	void HandleMsgNextTokenSpawn( int sender, object data )
	{
		// The payload is ignored; the message only flags that the next token is ready.
		Car.LocalPlayerCar.NextTokenReady = true;
	}

	/// <summary>
	/// Marks each listed smashable as a gem spawner. Max gems comes from [2] when present, else the
	/// manager's value, and remaining is max minus the number listed, so a max of 5 with 2 indices
	/// leaves 3.
	/// </summary>
	void HandleMsgDailyGem( int sender, object data )
	{
		object[] package = data as object[];
		if(package == null || package.Length < 2)
			return;
		int timestamp = (int)package[0];
		short[] indices = package[1] as short[];
		if(indices == null)
			return;

		for(int i = 0; i < indices.Length; ++i)
		{
			SmashableMaster.Instance.MarkGemSpawner(indices[i]);
		}

		int maxGems = package.Length >= 3 ? (int)package[2] : Bootstrap.Instance.PlayfabManager.MaxDailyGems;
		Bootstrap.Instance.PlayfabManager.SetDailyGems( timestamp, maxGems-indices.Length, maxGems);
	}

	void HandleMsgReportError(int sender, object data)
	{

	}

	void HandleMsgStopBoost( int sender, object data )
	{
	}

	void HandleMsgShopExitIndex( int sender, object data )
	{
		// The payload is cast directly to an int index.
		Car.LocalPlayerCar.ShopExitIndex = (int)data;
	}

	/// <summary>
	/// [0] becomes the current mission index and [1] the completed one, with assumed progress reset
	/// before the completion is simulated and mission capping requested.
	/// </summary>
	void HandleMsgMissionComplete( int sender, object data )
	{
		object[] package = data as object[];
		if(package == null || package.Length < 2)
			return;

		Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0.0f;
		Bootstrap.Instance.MissionManager.CurrentMissionIndex = (int)package[0];
		Bootstrap.Instance.MissionManager.CompletedMissionPending = true;
		Bootstrap.Instance.MissionManager.CompletedMissionIndex = (int)package[1];

		Bootstrap.Instance.PlayfabManager.SimulateMissionFinished();

		Bootstrap.Instance.PlayfabManager.RequestMissionCapping();

		Debug.Log("Completed Mission");
	}

	void HandleMsgMissionProgress( int sender, object data )
	{
		// Server progress replaces the value, so locally assumed progress starts again from zero.
		Bootstrap.Instance.MissionManager.Progress = (float)data;
		Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0.0f;
	}


	/// <summary>
	/// [0] mission index and [1] progress; the mission counter and popup are shown once synced.
	/// </summary>
	void HandleMsgMissionSync( int sender, object data )
	{
		object[] package = data as object[];
		if(package == null || package.Length < 2)
			return;

		Bootstrap.Instance.MissionManager.CurrentMissionIndex = (int)package[0];
		Bootstrap.Instance.MissionManager.Progress = (float)package[1];
		Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0.0f;

		m_missionCounter.SetActive( true );
		m_missionPopup.SetActive( true );
	}

	/// <summary>
	/// Entries with an index of zero or more are checked against SmashableMaster when they carry
	/// five fields; a mismatch activates the error marker. A negative index ends the run and [1] is
	/// the expected count. If the marker is still off at that point it is turned on green to show a
	/// pass, so a failure keeps its existing color.
	/// </summary>
	void HandleSmashableChecksum( int sender, object data )
	{
		object[] package = data as object[];
		if( package == null || package.Length < 2 )
			return;

		int index = (int)package[0];

		if( index < 0 )
		{
			if( SmashableMaster.Instance.m_smashables.Length != (int)package[1] )
			{
				Debug.LogFormat("Smashable Check : index {0} is marked as last entry", (int)package[1]);
				Instance.m_errorMarker.SetActive(true);
			}

			if(!Instance.m_errorMarker.activeSelf)
			{
				Instance.m_errorMarker.SetActive(true);
				Instance.m_errorMarker.GetComponent<Image>().color = Color.green;
			}

			Debug.Log("Finished");
		}
		else
		{
			if( package.Length >= 5 && !SmashableMaster.Instance.Check( index, (bool)package[1], (int)package[2], (int)package[3], (int)package[4]))
			{
				Instance.m_errorMarker.SetActive( true );
			}
		}
	}

	[SerializeField] public Transform m_shopDestinationList;

	/// <summary>
	/// Shared error marker used by the smashable checksum run.
	/// </summary>
	[SerializeField] public UnityEngine.GameObject m_errorMarker;
}
