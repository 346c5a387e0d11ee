/*
 * Holds the serialized tuning blocks, child objects, debug switches and a large body of runtime
 * state for a car that may be the local player, a local AI, a remote AI or a networked car. DoAI
 * does the AI driving. It casts a front ray and two side rays against wall layers and turns away
 * from the nearer wall, using distance thresholds to pick the turn rate. That rate is held for a
 * steer timer. In Drive mode it also fires any locked weapon and ends the car once its random
 * lifetime passes. SetAI and SetAIRemote set up local and remote AI. MakeRoadHelperDecision picks
 * a heading from a road helper, and SetBehaviour clears that heading. PropSteering and PropSpeed
 * return the boost variants while the boost timer is positive. The static lists and dictionaries
 * are shared by every Car instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public partial class Car : MonoBehaviour
{
	/// <summary>
	/// PropSteering and PropSpeed only return m_propSteering and m_propSpeed while m_boostTimer is
	/// zero or below; otherwise they return the boost blocks held in m_propWeapons.
	/// </summary>
	[Header ("Properties handling")]
	[SerializeField]
	private PropCarBraking m_propBraking;
	[SerializeField]
	private PropCarSteering m_propSteering;
	[SerializeField]
	private PropCarSpeed m_propSpeed;
	[SerializeField]
	private PropCarCollision m_propCollision;
	
	[Header ("Properties visual")]
	[SerializeField]
	private PropCarEffects m_propEffects;
	[SerializeField]
	private PropCarVisual m_propVisual;
	[SerializeField]
	private GameObject[] m_damageVisualEffects;
	
	[Header ("Properties other")]
	[SerializeField]
	private PropCarNetworking m_propNetworking;
	[SerializeField]
	private PropCarAI m_propAI;
	[SerializeField]
	private PropCarWeapons m_propWeapons;
	[SerializeField]
	private PropCarCurrency m_propCurrency;
	[SerializeField]
	private PropCarAudio m_propAudio;
	
	[Header ("Properties suspension")]
	[SerializeField]
	private PropCarSuspension m_propSuspensionLowered;
	[SerializeField]
	private PropCarSuspension m_propSuspensionNormal;
	[SerializeField]
	private PropCarSuspension m_propSuspensionRaised;
	[SerializeField]
	private PropCarSuspension m_propSuspensionMonster;

	[Header ("Subobjects")]
	[SerializeField]
	public CarBullbar m_bullbar;
	/// <summary>
	/// The children at indices AISensors.Left and AISensors.Right give the side ray directions, and
	/// the left child also sets the height of all three AI rays. Only SetAI activates this object.
	/// </summary>
	[SerializeField]
	private GameObject m_AISensors;
	[SerializeField]
	private GameObject m_aerialBase;
	[SerializeField]
	public PropKinematicTrack m_debugCannonTest;
	[SerializeField]
	private MeshFilter m_aerialTopper;
	[SerializeField]
	private Material m_ghostMaterial;
	[SerializeField]
	public Material m_carTexturesMaskedMaterial;
	[SerializeField]
	private Transform m_crown;
	private Transform m_crownInstance;
	[SerializeField]
	private Transform m_shieldPrefab;
	private Transform m_shieldInstance;
	[SerializeField]
	private TargetRingNewAnimations m_targetRing;

	[Header ("Debug")]
	[SerializeField]
	private bool m_debugBraking;
	[SerializeField]
	private bool m_debugSuspension;
	[SerializeField]
	private bool m_debugSystems;
	[SerializeField]
	private bool m_debugWeapons;
	[SerializeField]
	public bool m_debugDisableIdle;
	[SerializeField]
	public bool m_debugNetworkInfo;
	[SerializeField]
	public bool m_debugDropSyncs;
	[SerializeField]
	public bool m_debugLocalInvicible;
	[SerializeField]
	public bool m_debugHealth;
	[SerializeField]
	[Range(0,3)]
	private int m_debugHealthValue = 3; // can't use HealthValue enum due to Unity nonsense
	[SerializeField]
	private ForceEffect m_debugForceEffect;

	public CarInstanceDefinition m_carDefinition;

	private bool m_forDeathScene = false;
	private bool m_cinematic = false;
	public bool m_hasSunk;
	private float m_wobbleDistance;
	private int m_explodeSource = -1;
	private int m_explodedSource = -1;
	private int m_explodeScore = 0;
	private bool m_explodeFirstPlace = false;
	private int m_assistSource = -1;
	private bool m_wasInShop;

	#region Network message assembly

	/// <summary>
	/// A negative value means no lifetime has been drawn yet. DoAI calls ResetTimeAlive on its
	/// first Drive pass to fill it in.
	/// </summary>
	private float m_timeForAILife = -1;
	/// <summary>
	/// Compared against m_timeForAILife in DoAI, and set back to zero by ResetTimeAlive.
	/// </summary>
	private float m_timeAlive = 0;

	#endregion

	private bool m_inputEnabled = true;
	private float m_carInputSensitivity = 1.0f;
	private float m_inputInversion = -1.0f;
	private bool m_inputSwipeControl = true;
	private bool m_inputSwipeBrake = true;
	private bool m_inputSwipeBoost = true;

	private bool m_isLocal;
	private bool m_isAI;

	/// <summary>
	/// Stop brakes the car. Every behaviour except Drive removes the weapon, and Drive restarts the
	/// lifetime timer. Each call also empties m_AIHelpers and resets the road heading, so no
	/// earlier heading survives a behaviour change.
	/// </summary>
	public void SetBehaviour( AIBehaviour aiBehaviour )
	{
		m_AIBehaviour = aiBehaviour;
		if (aiBehaviour == AIBehaviour.Stop)
		{
			Brake();
		}
		if (aiBehaviour != AIBehaviour.Drive)
		{
			RemoveWeapon();
		}
		else
		{
			ResetTimeAlive();
		}
		m_AIHelpers.Clear();
		// Puts the road heading back to its starting value of float.MaxValue, which drops any
		// angle set by MakeRoadHelperDecision.
		m_roadCorrection = float.MaxValue;
	}

	/// <summary>
	/// Only AI cars get a new lifetime. For example, a draw of 150 means DoAI ends the car once
	/// m_timeAlive exceeds 150. In the tutorial scene the lifetime is float max, so it never runs
	/// out.
	/// </summary>
	public void ResetTimeAlive()
	{
		m_timeAlive = 0;
		if (m_isAI)
		{
			// AI cars can exist forever in tutorial
			// Otherwise they time out
			if(SceneManagerHelper.ActiveSceneName == "tutorial")
				m_timeForAILife = System.Single.MaxValue;
			else
				m_timeForAILife = Random.Range(MIN_AI_LIFE, MAX_AI_LIFE);
		}
	}

	/// <summary>
	/// Writes into the definition object stored by SetAI or SetAIRemote. m_AIInstanceDefinition is
	/// only assigned there, so one of them must run first.
	/// </summary>
	public void ForceAITeam( int team )
	{
		m_AIInstanceDefinition.m_team = team;
	}

	public bool AIDetectedSomething
	{
		get { return m_aiDetectedSomething; }
	}
	/// <summary>
	/// The AI lifetime is drawn between these bounds, 60 and 300 seconds.
	/// </summary>
	private const float MIN_AI_LIFE = 60.0f;
	private const float MAX_AI_LIFE = 60.0f * 5;
	/// <summary>
	/// The nearby-players UI is refreshed before the Stop check, so a stopped AI still updates its
	/// marker. The rays are cast, the steering is decided, and Drive-only actions run last.
	/// </summary>
	private void DoAI()
	{
		if (m_bodyLoaded && Game.Instance != null && Game.Instance.UINearbyPlayers != null)
		{
			Game.Instance.UINearbyPlayers.RefreshCarPosition(this, transform.position);
		}
		if (m_AIBehaviour == AIBehaviour.Stop)
		{
			return;
		}
		// Each distance is float.MaxValue when its ray hits nothing within m_propAI.m_rayDistance,
		// so each branch below tests for MaxValue before comparing.
		float aiFrontDistance = DoAIRaycast(transform.forward);
		float aiLeftDistance = DoAIRaycast(m_AISensors.transform.GetChild( (int)AISensors.Left ).position - transform.position);
		float aiRightDistance = DoAIRaycast(m_AISensors.transform.GetChild( (int)AISensors.Right ).position - transform.position);
		// Keeps only the yaw and discards any pitch and roll, so the car's rotation stays level.
		transform.rotation = Quaternion.AngleAxis( transform.rotation.eulerAngles.y, Vector3.up );
		// A new steering choice is made only when the steer timer is zero. The side-wall branches
		// set it to 1, so their turn rate holds until TimerTowardsZero brings it back down.
		if ( m_steerTime == 0.0f )
		{
			m_debugDistanceLeft = aiLeftDistance;
			m_debugDistanceRight = aiRightDistance;
			// If really close to walls on both sides, use the recovery turn
			if ( aiRightDistance != float.MaxValue && aiLeftDistance != float.MaxValue && aiLeftDistance < m_propAI.m_emergencyDistance && aiRightDistance < m_propAI.m_emergencyDistance && aiFrontDistance != float.MaxValue)
			{
				// This needs the front ray to hit as well as both side rays inside the emergency
				// distance. It does not set m_steerTime, so the check runs again on the next call.
				m_currentTurnRate = m_propAI.m_recoveryTurn;
				m_aiDetectedSomething = true;
				// The road heading is dropped only while m_AIHelpers is empty; otherwise the
				// helper's heading is kept.
				if (m_AIHelpers.Count == 0)
				{
					m_roadCorrection = float.MaxValue;
				}
			}
			// AI wall turning
			else if ( aiRightDistance != float.MaxValue && aiRightDistance < aiLeftDistance )
			{
				// A nearer right wall gives a positive turn rate, chosen by threshold. For
				// example, with m_emergencyDistance 2 and m_fastDistance 5, a right hit at 3.5
				// fails the first test and passes the second, so m_fastTurn is used.
				if ( aiRightDistance < m_propAI.m_emergencyDistance )
				{
					m_currentTurnRate = m_propAI.m_emergencyTurn;
				}
				else if ( aiRightDistance < m_propAI.m_fastDistance )
				{
					m_currentTurnRate = m_propAI.m_fastTurn;
				}
				else
				{
					m_currentTurnRate = m_propAI.m_slowTurn;
				}
				m_aiDetectedSomething = true;
				m_steerTime = 1.0f;
				if (m_AIHelpers.Count == 0)
				{
					m_roadCorrection = float.MaxValue;
				}
			}
			else if ( aiLeftDistance != float.MaxValue && aiLeftDistance < aiRightDistance )
			{
				if ( aiLeftDistance < m_propAI.m_emergencyDistance )
				{
					m_currentTurnRate = -m_propAI.m_emergencyTurn;
				}
				else if ( aiLeftDistance < m_propAI.m_fastDistance )
				{
					m_currentTurnRate = -m_propAI.m_fastTurn;
				}
				else
				{
					m_currentTurnRate = -m_propAI.m_slowTurn;
				}
				m_aiDetectedSomething = true;
				m_steerTime = 1.0f;
				if (m_AIHelpers.Count == 0)
				{
					m_roadCorrection = float.MaxValue;
				}
			}
			else
			{
				// Reached when neither side wall is strictly nearer, including when both rays
				// miss. The car accelerates only when physics is on and it has traction, and the
				// turn rate eases toward zero through FactorDown.
				m_aiDetectedSomething = false;
				if ( m_physicsOn && HaveTraction() )
				{
					m_isAccelerating = true;
				}
				m_currentTurnRate = MathExtensions.FactorDown( m_currentTurnRate, 0.1f );
			}
		}
		else
		{
			// While the timer is positive, the turn rate chosen earlier is left as it is.
			MathExtensions.TimerTowardsZero( ref m_steerTime );
		}
		if ( m_AIBehaviour == AIBehaviour.Drive )
		{
			// Fires only once the weapon reports Locked.
			if ( m_currentWeapon != null && m_currentWeapon.Locked )
			{
				m_currentWeapon.Fire();
			}
			if ( m_timeForAILife < 0.0f )
			{
				ResetTimeAlive();
			}
			// Only the owning client ends the car. It calls JustExplodeLocal and then raises
			// Photon event code 60 with this car's view ID, with the reliable flag set and default
			// options.
			if (m_timeAlive > m_timeForAILife && IsLocal)
			{
				JustExplodeLocal(true);
				PhotonNetwork.RaiseEvent(60, m_networkViewID, true, RaiseEventOptions.Default);
			}
		}
	}
	/// <summary>
	/// Zeroes the vertical part of the direction, normalizes it, and casts from the car position at
	/// the left sensor's height against the AIWalls and Walls layers. It returns the hit distance,
	/// or float.MaxValue on a miss.
	/// </summary>
	private float DoAIRaycast(Vector3 direction)
	{
		direction.y = 0;
		direction = direction.normalized;
		RaycastHit hit;
		Vector3 basePosition = transform.position;
		basePosition.y = m_AISensors.transform.GetChild((int)AISensors.Left).position.y;
		Ray ray = new Ray( basePosition, (direction) );
		Debug.DrawRay( basePosition, direction * m_propAI.m_rayDistance );
		if ( Physics.Raycast( ray, out hit, m_propAI.m_rayDistance, (1<<Layers.AIWalls) | (1<<Layers.Walls) ) )
		{
			return hit.distance;
		}
		else
		{
			return float.MaxValue;
		}
	}
	/// <summary>
	/// Pool of fallback names. SetAI, SetAIRemote and GetRandomName pick from it at random.
	/// </summary>
	private static readonly string[] m_AINames = {
		"Adam",
		"Annie",
		"Billy",
		"Barbara",
		"Charles",
		"Charlotte",
		"Daniel",
		"Diane",
		"Evan",
		"Effie",
		"Frank",
		"Francine",
		"George",
		"Georgia",
		"Harry",
		"Henriette",
		"Ivan",
		"Indiana",
		"James",
		"Jill",
		"Keanu",
		"Kara",
		"Lester",
		"Leanne",
		"Michael",
		"Michaela",
		"Norm",
		"Nancy",
		"Oliver",
		"Oprah",
		"Peter",
		"Patsy",
		"Quentin",
		"Quvenzhane",
		"Richard",
		"Rachel",
		"Sam",
		"Stacy",
		"Tom",
		"Tania",
		"Usher",
		"Ursula",
		"Victor",
		"Victoria",
		"Walter",
		"Wanda",
		"Xavier",
		"Xena",
		"Yoshi",
		"Yolanda",
		"Zac",
		"Zelda"
	};
	/// <summary>
	/// The index is shifted to be one-based before it is formatted into the localized "Car AI"
	/// string, so index 0 gives number 1. This replaces the random name set by SetAI.
	/// </summary>
	public void SetAINickname( int index )
	{
		m_nickname = I2.Loc.ScriptLocalization.GetFormat( "Car AI", index + 1 );
	}
	public bool IsAI
	{
		get { return m_isAI; }
	}
	public static string GetRandomName()
	{
		// The integer Random.Range excludes its upper bound, so the index always falls within the
		// array.
		return m_AINames[ Random.Range( 0, m_AINames.Length ) ];
	}
	/// <summary>
	/// Marks the car as a local AI. It joins the shared m_localCars list, and each call adds it
	/// again. It turns on the sensors, switches the car and bullbar to the AI layers, and starts
	/// the engine.
	/// </summary>
	public void SetAI( CarInstanceDefinition definition )
	{
		m_isAI = true;
		m_isLocal = true;
		m_localCars.Add(this);
		m_AISensors.SetActive( true );
		m_AIInstanceDefinition = definition;
		m_nickname = m_AINames[ Random.Range( 0, m_AINames.Length ) ];
		gameObject.layer = Layers.AICar;
		m_bullbar.gameObject.layer = Layers.AIBullbar;
		EnableEngine();
	}
	/// <summary>
	/// Custom directions are kept only if the turn from the current yaw is under 135 degrees. For
	/// example, at yaw 10 a custom 90 (delta 80) is kept, but a custom 200 (delta -170) is dropped.
	/// Cardinal flags are added without this filter. The helper must leave at least one option,
	/// because the choice indexes into the list.
	/// </summary>
	public void MakeRoadHelperDecision( AIRoadHelper helper )
	{
		float flatRotation = transform.rotation.eulerAngles.y;
		List<float> options = new List<float>();
		
		foreach (float rotation in helper.m_customDirections)
		{
			if (Mathf.Abs( Mathf.DeltaAngle( flatRotation, rotation ) ) < 135.0f)
			{
				options.Add(rotation);
			}
		}
		
		// The cardinal flags map to yaw headings in degrees: north 0, south 180, east 270 and west
		// 90.
		if (helper.m_north)
		{
			options.Add( 0.0f );
		}
		if (helper.m_south)
		{
			options.Add( 180.0f );
		}
		if (helper.m_east)
		{
			options.Add( 270.0f );
		}
		if (helper.m_west)
		{
			options.Add( 90.0f );
		}
		
		int newDecision = Random.Range( 0, options.Count );
		
		m_roadCorrection = options[newDecision];
	}
	/// <summary>
	/// Marks the car as AI and gives it a random name only. It does not make the car local, enable
	/// the sensors, change layers or start the engine.
	/// </summary>
	public void SetAIRemote( CarInstanceDefinition definition )
	{
		m_isAI = true;
		m_AIInstanceDefinition = definition;
		m_nickname = m_AINames[ Random.Range( 0, m_AINames.Length ) ];
	}
	public void SetAITurnRate( float amount )
	{
		m_currentTurnRate = amount;
	}
	/// <summary>
	/// SetBehaviour empties this set. DoAI drops the road heading only while it is empty.
	/// </summary>
	private HashSet<GameObject> m_AIHelpers = new HashSet<GameObject>();
	private CarInstanceDefinition m_AIInstanceDefinition;
	private AIBehaviour m_AIBehaviour;
	private float m_debugDistanceLeft;
	private float m_debugDistanceRight;
	/// <summary>
	/// Set to 1 by a side-wall turn and counted down by DoAI; new steering choices wait until it
	/// reaches zero.
	/// </summary>
	private float m_steerTime;
	private bool m_aiDetectedSomething;
	private float m_tokenChanceIn = 50.0f;
	private List<ROIPulseTrack> m_roiPulseTrack = new List<ROIPulseTrack>();
	private List<HealerRocket> m_healersHitting = new List<HealerRocket>();
	private List<Car> m_alliesInBounds = new List<Car>();
	/// <summary>
	/// Local AI cars are also local, so the AI check keeps them out of this test.
	/// </summary>
	public bool IsMyCar
	{
		get { return m_isLocal && !m_isAI; }
	}
	public TargetRingNewAnimations TargetRing
	{
		get { return m_targetRing; }
	}
	public PropCarVisual PropVisual
	{
		get { return m_propVisual; }
	}
	/// <summary>
	/// While the boost timer is positive, the boost steering block stands in for the normal one.
	/// </summary>
	public PropCarSteering PropSteering
	{
		get
		{
			if (m_boostTimer > 0)
			{
				return m_propWeapons.m_boostSteering;
			}
			return m_propSteering;
		}
	}
	public PropCarSpeed PropSpeed
	{
		get {
			if (m_boostTimer > 0)
			{
				return m_propWeapons.m_boostSpeed;
			}
			return m_propSpeed;
		}
	}
	public PropCarCurrency PropCurrency
	{
		get { return m_propCurrency; }
	}
	public PropCarWeapons PropWeapons
	{
		get { return m_propWeapons; }
	}

	public bool IsLocalInvincible
	{
		get
		{
			return m_debugLocalInvicible;
		}
	}

	#region Setup (non-network)
	/// <summary>
	/// Registers the car both in the shared local list and as the single static local player.
	/// </summary>
	public void SetLocalPlayer()
	{
		m_isLocal = true;
		m_localCars.Add(this);
		m_localPlayerCar = this;
	}
	
	/// <summary>
	/// m_carStandardParts is static, so readiness also depends on the shared standard parts being
	/// loaded, not only on this car's chassis and body.
	/// </summary>
	public bool IsReady
	{
		get { return m_chassisLoaded && m_bodyLoaded && m_carStandardParts != null; }
	}
	
	public static Car LocalPlayerCar
	{
		get { return m_localPlayerCar; }
	}
	
	public static IEnumerable<Car> LocalCars
	{
		get { return m_localCars; }
	}
	
	/// <summary>
	/// This list is shared by all cars. SetAI and SetLocalPlayer add to it.
	/// </summary>
	public static List<Car> m_localCars = new List<Car>();

	private int m_shopExitIndex;
	private static Car m_localPlayerCar;
	
	
	public static List<Car> m_allCarsList = new List<Car>();
	
	private bool m_markedForDeath = false;
	private bool m_dead = false;

	private ResourceRequest m_chassisLoadRequest = null;
	private bool m_chassisLoaded = false;
	private float m_wheelRotationFront;
	private float m_wheelRotationBack;
	private bool m_supressAccelSuspension = false;
	#endregion
	
	#region Body setup
	private ResourceRequest m_bodyLoadRequest = null;
	private int m_wheelIndex = 0;
	private string m_chassisName = string.Empty;
	private string m_bodyName = string.Empty;
	private int m_bodyIndex = -1;
	private bool m_bodyLoaded = false;
	private Transform m_rotationNode;
	private Transform m_bodyNode;
	private Transform m_chassisNode;
	private Transform m_weaponNode;
	private Transform m_brakeLightNodeL;
	private Transform m_brakeLightNodeR;
	
	private Vector3 m_initialBodyOffset = Vector3.zero;
	private Vector3 m_suspensionLeft;
	private Vector3 m_suspensionRight;
	private Vector3 m_suspensionFront;
	private Vector3 m_suspensionBack;
	#endregion
	private PropCarSuspension.SuspensionHeight m_suspensionHeight;

	/// <summary>
	/// One entry per wheel, four in all, matching the four suspension visuals below.
	/// </summary>
	private CarWheel[] m_wheels = new CarWheel[4];
	private Transform[] m_suspensionVisual = new Transform[4];
	public CarSpring m_rollSpring = new CarSpring();
	public CarSpring m_pitchSpring = new CarSpring();
	public CarSpring m_bobSpring = new CarSpring();
	private float m_wobbleRollSign = 1;
	private float m_wobblePitchSign = 1;
	
	#region Leaderboards
	private int m_lbPosition = -1;
	private int m_lastLeaderboardPos = -1;
	#endregion
	
	#region Gear
	private int m_currentGear = 1;
	private bool m_playTractionRegain = true;
	#endregion
	private bool m_allowHorns = true;
	
	#region Audio
	private MasterAudioLoopLink m_engineAudioLoopLink = null;
	private MasterAudioLoopLink m_fireAudioLoopLink = null;
	private MasterAudioLoopLink m_skidAudioLoopLink = null;
	private MasterAudioLoopLink m_hornAudioLoopLink = null;
	#endregion
	
	#region Gear related
	private float m_gearSwitchTimer = 0;
	#endregion
	
	#region Horn related
	private bool m_isHonking = false;
	private bool m_audioPlaying;
	private float m_startHonk;
	private int m_boostAmmo = 3;
	private float m_boostTimer;
	private float m_boostReload;
	private Transform m_leftBoostParticles;
	private Transform m_rightBoostParticles;
	private MasterAudioLoopLink m_boostAudioLoopLink;
	#endregion
	
	#region Siren/shield
	private MasterAudioLoopLink m_sirenAudioLoopLink;

	private float m_shieldTimer;
	private MasterAudioLoopLink m_shieldLoopLink;
	private bool m_pendingShield;
	#endregion
	
	#region for network
	private int m_score;
	private int m_tokens;
	public HealerInstance m_currentHealer;
	private bool m_resetVirtualTouch;
	private float m_turnTime;
	private bool m_touchIsMove;
	#endregion
	
	private bool m_isHighLatency;
	private float m_virtualTouchPos;
	private float m_lastTouchLocation;

	private bool m_kinematicTracking;
	private KinematicTrackInstance m_kinematicTrack;
	private float m_kinematicTrackTime;
	private float m_currentKinematicTrackVelocity;
	private bool m_isInShop;

	[Header("Hack cannon")]
	private float m_hackCurrentFireUp;
	private float m_hackCurrentFireMove;
	private Vector3 m_hackFireUpStart;
	private GameObject m_hackFireUpDest;

	private float m_startY;
	private float m_endY;
	
	private POIItem m_livePOIItem;
	private List<POIItem> m_POIItems = new List<POIItem>();
	private Dictionary<int,POIItem> m_POIItemsHash = new Dictionary<int, POIItem>();

	private float m_velocity = 0.0f;
	private float m_changeInVelocity = 0.0f;
	private bool m_isAccelerating = false;
	private float m_accelerationProgress = 0.0f;
	private Rigidbody m_rigidBody;
	private bool m_everMoved = false;
	private bool m_isBraking = false;
	private float m_startBrakingSpeedFactor;
	private float m_brakeProgress;
	private List<PerkDefinition> m_perks = new List<PerkDefinition>();
	private List<PerkSlot> m_perkSlots = new List<PerkSlot>();

	private bool m_postTouchTurning = false;
	public float m_currentTurnRate = 0.0f;
	
	private bool m_tractionBroken = false;
	private bool m_recoveringFromTractionLoss = false;

	private Vector3 m_moveDirection = Vector3.zero;

	private int m_currentAngularSample = 0;
	private Vector3 m_previousAngles = Vector3.zero;
	/// <summary>
	/// Sized by the constant m_angularSampleCount, which holds 5. Constants are fixed at compile
	/// time, so their later declaration does not matter here.
	/// </summary>
	private Vector3[] m_angularSamples = new Vector3[m_angularSampleCount];
	private Vector3 m_angularVelocity = Vector3.zero;
	private float m_previousY = 0.0f;
	private int m_currentYChangeSample = 0;
	private float[] m_yChangeSamples = new float[m_yChangeSampleCount];
	private float m_yChangeVelocity = 0.0f;

	private const int m_angularSampleCount = 5;
	private const int m_yChangeSampleCount = 5;

	Quaternion m_wallDesiredDirection;
	Quaternion m_wallDesiredStart;
	private bool m_isWallTurning = false;
	private float m_wallDesiredTime;
	private float m_wallTurnFactor;
	private float m_wallTurnTime;
	private float m_engineWaitAfterWall;
	private GameObject m_wallObjectTurningFrom;
	private int m_groundCollisions = 0;
	private int m_wallCollisions = 0;
	private bool m_wallDoReduceTime = true;

	private bool m_firstGroundHit = true;

	private float m_physicsOffTouch = 0.0f;
	private float m_disablePhysicsTimer;
	private float m_enablePhysicsTimer;
	private float m_settleLandTimer;
	private float m_landingSafetyTimer;
	private bool m_physicsOn = false;
	private float m_leaveGroundVelocity;
	private float m_timeInAir;

	/// <summary>
	/// Starts at float.MaxValue, the same value SetBehaviour and DoAI reset it to.
	/// MakeRoadHelperDecision replaces it with a yaw angle.
	/// </summary>
	private float m_roadCorrection = float.MaxValue;
	private Vector3 m_fixedAngleThisFrame = Vector3.zero;

	private float m_velocityOverrideFactor = 1.0f;
	
	#region Skids
	[Header("Skids")]
	[SerializeField]
	private bool m_useFrontSkids = false;
	
	private SkidReason m_currentFrontReasons = SkidReason.None;
	private SkidReason m_currentBackReasons = SkidReason.None;
	#endregion
	private float m_armourTimeout = 0.0f;
	
	/// <summary>
	/// Keys are compared with UpgradeSlotComparer rather than the default equality.
	/// </summary>
	private Dictionary<Upgrade.UpgradeFunction.Slot, List<Upgrade.UpgradeFunction>> m_upgradeFunctions = new Dictionary<Upgrade.UpgradeFunction.Slot, List<Upgrade.UpgradeFunction>>( new UpgradeSlotComparer() );
	private List<Upgrade> m_upgrades = new List<Upgrade>();
	private Dictionary<Upgrade.UpgradeFunction.Slot, Upgrade> m_upgradeMap = new Dictionary<Upgrade.UpgradeFunction.Slot, Upgrade>();
	private Dictionary<Upgrade, List<Transform> > m_upgradeParticles = new Dictionary<Upgrade, List<Transform>>();
	private Dictionary< Upgrade.UpgradeFunction.Slot, List< ParticleSystem > > m_upgradeParticlesSlot = new Dictionary< Upgrade.UpgradeFunction.Slot, List< ParticleSystem > >();
	private Dictionary< Upgrade.UpgradeFunction.Slot, MasterAudioLoopLink > m_upgradeAudioLoopSlot = new Dictionary< Upgrade.UpgradeFunction.Slot, MasterAudioLoopLink >();
	private List<UpgradeTimeout> m_upgradeTimeouts = new List<UpgradeTimeout>();
	private List<Upgrade> m_haltedUpgrades = new List<Upgrade>();
	private List<Upgrade> m_cachedUpgrades = new List<Upgrade>();
	
	public WeaponInstance m_currentWeapon;
	private List<WeaponRocket> m_rocketsHitting = new List<WeaponRocket>();
	private List<Car> m_enemiesInBounds = new List<Car>();
	[HideInInspector]
	public Vector3 m_lastNetworkWeaponFirePos = Vector3.zero;

	/// <summary>
	/// A fixed buffer of 40 hit slots, allocated once per car.
	/// </summary>
	private RaycastHit[] m_fireRaycasts = new RaycastHit[40];
	
	private float m_timeTillROIPoll;
	private Vector3 m_lastSentPosition;
	private float m_nextROIPulseSend;
	private float m_nextScoreSend = 2.0f;
	private float m_nextSmashableSend = 1.5f;
	private float m_nextSyncSend = 0.1f;
	private bool m_sentDead = false;

	private float m_networkTimeAheadWeHave;
	private ShopHoldState m_shopHoldState;
	private Queue<NetworkSyncPacket> m_networkPacketQueue = new Queue<NetworkSyncPacket>();
	private int m_transformsReceived;
	private float m_lastTransformReceivedTime;

	private Quaternion m_packetLossStartRotation = Quaternion.identity;

	/// <summary>
	/// Static maps from network actor ID and view ID to Car, shared across all instances.
	/// </summary>
	private static Dictionary<int,Car> m_networkActorCars = new Dictionary<int,Car>();
	private static Dictionary<int,Car> m_networkViewCars = new Dictionary<int,Car>();
	public static Dictionary<int,int> m_carViewToActorMapping = new Dictionary<int, int>();
	
	private bool m_isNetworked = false;

	private int m_networkDesiredHealth = (int)HealthValue.Full;
	private int m_networkCurrentHealth = (int)HealthValue.Full;

	private byte m_localHealthEmulation = 100;

	private static Dictionary<int,string> m_registeredNicknames = new Dictionary<int,string>();
	private NetworkSyncPacket m_currentInterpolatorStart;
	private float m_networkCurrentLerpTime;
	private float m_timeWithoutInterpolation;
	private float m_networkBehind;
	private bool m_healing = false;

	private KinematicState m_networkShopAction;
	private bool m_playShopLandEffect = false;
	private ShopLaunchSequencer m_nearestShop = null;
	private int m_upgradeWaitInstatiateNetwork = 0;

	private static Dictionary<int,CarInstanceDefinition> m_networkActorDefinitions = new Dictionary<int, CarInstanceDefinition>();
	
	#region Network debug OSD
	private System.IO.TextWriter m_networkDebugTR = null;
	#endregion
	
	private int m_upgradesToCreate;
	
	#region Minimap reset
	private bool m_firstForDistance = true;
	#endregion
	
	#region Car information messages
	private int m_networkActorID = -1;
	private int m_networkViewID = -1;
	#endregion
	
	private bool m_forUI = false;
	private bool m_forMaskedUIList = false;

	private float m_unregisterVisualTime = -1f;
	
	private string m_nickname = string.Empty;
	
	private List<short> m_smashablesSmashed = new List<short>();
	private short m_lastSentROI = -1;
	private int m_scoreFromSmashables = 0;
	private int m_scoreFromPulse = 0;
	private int m_currentROIPulseIndex;
	
	private int m_totalTokensSpawned = 0;
	private bool m_tokenOnNextSmashable = false;
	
	private Color m_meshesColor = Color.black;
	/// <summary>
	/// Evaluates to about 434.78, computed in single-precision float.
	/// </summary>
	private const float flashTime = 10000.0f / 23.0f;
	#region Emergency vehicle related
	private Dictionary< MeshRenderer, int > m_emergencyLights = new Dictionary<MeshRenderer, int>();
	#endregion
	
	bool m_disabledForROI = false;
	
	#region Appearance

	private Material m_carPaintMaterial;
	private Material m_windshieldMaterial;
	[SerializeField]
	private Material m_carTexturesMaterial;
	[SerializeField]
	private Material m_carChromeMaterial;
	[SerializeField]
	private Material m_whiteMaterial;
	[SerializeField]
	private Material m_redMaterial;
	[SerializeField]
	private Texture2D m_paintTex;
	
	bool m_meshesColorised = false;
	float m_returnToDefaultMaterialTimer = 0.0f;
	#endregion
	private Material[] m_backupMaterials;
	
	private bool m_appliedPaint = false;
	
	private static Transform m_carStandardParts;
	private static Transform m_carStandardPartsAxle;
	private static Transform m_carStandardPartsSuspension;
	private static Transform[] m_wheelParts;
	private static Transform[] m_monsterWheelParts;
	private static ResourceRequest m_carStandardPartsRequest = null;
	private Transform[] m_axles;
	private Transform[] m_suspension;
	private Mesh m_shadowMesh;
	private Mesh m_ghostMesh;
	private static ResourceRequest m_wheelPartsRequest = null;
	private static ResourceRequest m_monsterWheelPartsRequest = null;
	
	public Renderer m_bodyRenderer = null;
	
	#region Sparks etc
	private Transform m_wheelSparks;
	#endregion
	
	#region Damage related
	private Transform m_damageNode;
	#endregion
	
	#region Collisions
	private GameObject m_meshColliderConcave;
	private Transform m_playEffectOnLand;
	private bool m_collisionEnterThisFrame = false;
	private Vector3 m_collisionEnterNormal;
	private GameObject m_collisionEnterObject;
	#endregion
	
	#region Wheels
	private Collider m_meshBodyCollider = null;
	private Transform m_meshBodyColliderHome = null;
	#endregion
	
	#region Hit effect
	private List<Transform> m_registeredHitEffects = new List<Transform>();
	private int m_decalIndex = -1;
	private float m_hitEffectStiffnessMultiplier = 1.0f;
	private float m_hitEffectDampingMultiplier = 1.0f;
	private float m_hitEffectPitch;
	private float m_hitEffectRoll;
	private float m_hitEffectBob;
	private float m_hitEffectTimer;
	#endregion
	
	#region Body quickset settings
	private bool m_forcedMonster;
	#endregion
	private float m_currentMonsterFactor = 0.0f;
	private float m_gutterPitch;
	private float m_gutterRoll;
	private float m_gutterBob;
	private float m_UIRoll;
	private float m_UIPitch;
	private float m_damageRoll;
	private float m_damagePitch;
	private Transform[] m_wheelNodes;
	private Vector3 m_wheelNodeScaleBack = Vector3.one;
	private Vector3 m_wheelNodeScaleFront = Vector3.one;
	private bool m_meshesLoaded = false;
	private CarMakeAndModel m_currentMakeAndModel;
	
	private GameObject m_ghostObject;

	private ComponentWrapper[] m_components;
	
	#region Monster truck height adjustment
	[Header("Leader Visual")]
	public bool m_debugIsLeaderVisual = false;
	#endregion

	private Color m_trailColorBRDF;
	private Color m_bottomBRDFColor;
	private Color m_topBRDFColor;

	// Override steer.
	public float m_steerOverride = 0.0f;

	/// <summary>
	/// True once m_carDefinition has been assigned.
	/// </summary>
	public bool GotCarDefinition
	{
		get
		{
			return m_carDefinition != null;
		}
	}
}
