/*
 * Tests of play inside a match. Each test starts with JoinMatch, which goes from the main menu to
 * a ready local car and keeps the built Game object in m_game for Find. Touches are queued and
 * stepped frame by frame through Swipe and TapOn, and HUD buttons are pressed through Click. The
 * game server's answers are sent with RoomServer.Send. What the game raised is counted or read
 * from RoomServer.Received, and Raised steps one frame first. ArmAndSpawnTarget and SendFireResult
 * read the last matching request from Received, so a call to either needs a request of that kind
 * already raised.
 */
using System.Linq;
using CrashyTownServerData;
using ExitGames.Client.Photon;
using PhotonStandIn;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Joining a match, driving, weapons, death and respawn, smashing and the in-match shop,
/// another player in the room and a dropped connection. The room stand-in sends only the
/// create and spawn events; a test plays the game server's other answers through RoomServer.</summary>
public class MatchTests : GameTest
{
	/// <summary>
	/// Set by JoinMatch; Find looks up every HUD, map and shop path under it.
	/// </summary>
	GameObject m_game;

	Car Me { get { return Car.LocalPlayerCar; } }

	/// <summary>From the main menu's play button (a call on the manager's prefab) to the local car
	/// spawned in the game scene, whose opening builds the Game object from its prefab. The player
	/// has a car and a name, as after the tutorial.</summary>
	void JoinMatch()
	{
		StartGame();
		Record.DisplayName = "Driver";
		StandInServer.GiveCar( PlayerId, "Compact1" );
		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu scene" );
		Resources.Load<GameObject>( "Managers/PhotonManager" ).GetComponent<PhotonManager>().JoinGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "game", 5f, "game scene" );
		m_game = Object.Instantiate( Resources.Load<GameObject>( "Game/Game" ) );
		// The same readiness wait as the game scene needs: Me must exist, be active and be IsReady
		// before a test sends input or events.
		RunUntil( () => Me != null && Me.gameObject.activeSelf && Me.IsReady, 5f, "local car" );
	}

	GameObject Find( string path ) { return m_game.transform.Find( path ).gameObject; }

	/// <summary>
	/// A press is both pointer calls with null event data, so the button must not need a pointer
	/// position to act.
	/// </summary>
	static void Click( Button3D button )
	{
		button.OnPointerDown( null );
		button.OnPointerUp( null );
	}

	/// <summary>One finger from one screen point to another over the given frames, then lifted; runs
	/// until the server has what the lift raised.</summary>
	static void Swipe( Vector2 from, Vector2 to, int frames = 5 )
	{
		// With frames 5 this queues six touches: Began, four Moved at 20%, 40%, 60% and 80% of the
		// way, and Ended. It then steps seven frames, one more than there are touches. A from
		// equal to to makes a tap at one point.
		Input.QueueTouches( new Touch { position = from, phase = TouchPhase.Began } );
		for ( int i = 1; i < frames; i++ )
			Input.QueueTouches( new Touch { position = Vector2.Lerp( from, to, (float)i / frames ), phase = TouchPhase.Moved } );
		Input.QueueTouches( new Touch { position = to, phase = TouchPhase.Ended } );
		for ( int i = 0; i <= frames + 1; i++ ) EngineLoop.Step();
	}

	static void TapOn( Car target )
	{
		// The car's world position turns into a screen point through the game camera. A two-frame
		// swipe at that point is a tap there.
		Vector2 point = Game.Instance.Camera.Camera.WorldToScreenPoint( target.transform.position );
		Swipe( point, point, 2 );
	}

	/// <summary>How many events of the code the server has got; a frame runs first, since raised
	/// events reach it on the next one.</summary>
	static int Raised( byte code )
	{
		EngineLoop.Step();
		return RoomServer.Received.Count( e => e.Code == code );
	}

	/// <summary>The server equips the local car with the gun and spawns the AI target that
	/// AIManager asks for, four units ahead.</summary>
	Car ArmAndSpawnTarget()
	{
		// The game server's equip event is sent first, giving the local car the machine gun. The
		// weapon's CRC is cast to int to fit the int array.
		RoomServer.Send( 20, new[] { Me.NetworkViewID, (int)Game.Instance.GetWeapon( "MachineGun" ).CRC } );
		Game.Instance.AIManager.CreateWeaponAI();
		RunFor( 0.1f );
		string definition = (string)RoomServer.Received.Last( e => e.Code == 98 ).Content;
		// The ID goes in right after the opening brace of the AI's JSON. For example, {"X":1}
		// becomes {"AI_ID":5001,"X":1}. This needs the definition to be a JSON object with at
		// least one field.
		RoomServer.Send( 98, "{\"AI_ID\":5001," + definition.Substring( 1 ), PhotonNetwork.player.ID );
		RunUntil( () => Car.GetByViewID( 5001 ) != null && Car.GetByViewID( 5001 ).IsReady, 2f, "AI target" );
		return Car.GetByViewID( 5001 );
	}

	/// <summary>The server's answer to the last fire request: what it rolled, 4 points a hit and 6 a crit.</summary>
	static void SendFireResult( byte hits, byte crits, byte misses )
	{
		// The answer echoes the request's weapon, sender, targets and time. Scores are 4 per hit
		// and 6 per crit, so 2 hits and 1 crit give 2*4+6 = 14.
		var request = (WeaponFireRequest)RoomServer.Received.Last( e => e.Code == 51 ).Content;
		RoomServer.Send( 19, new WeaponFireResult { m_weaponID = request.m_weaponID, m_senderViewID = request.m_senderViewID, m_targetViewIDs = request.m_targetViewIDs, m_hits = hits, m_crits = crits, m_misses = misses, m_hitPnts = 4, m_critPnts = 6, m_time = request.m_time } );
	}

	/// <summary>
	/// Fails on any logged line that starts with "Exception" or "Error".
	/// </summary>
	void NoExceptions() { Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) || l.StartsWith( "Error" ) ); }

	[Fact]
	public void JoiningARoomBuildsTheLocalCarFromTheCreateAndSpawnEvents()
	{
		JoinMatch();
		// Only the two scenes may load, in that order. The local car's view ID must be the one the
		// room assigns to the local actor.
		Assert.Equal( new[] { "mainMenu", "game" }, SceneManager.History );
		Assert.Equal( "Car (mine)", Me.name );
		Assert.Equal( RoomServer.ViewIDOf( PhotonNetwork.player.ID ), Me.NetworkViewID );
		Assert.Same( Me, Car.GetByViewID( Me.NetworkViewID ) );
		Assert.Same( Bootstrap.Instance.InventoryManager.CurrentCar, Me.m_carDefinition );
		Assert.True( Game.Instance.GotSpawnMessage && Game.Instance.Camera.enabled );

		RunFor( 0.5f );
		// Half a second lets the car send its first sync, code 54, and its code 56 event, whose
		// first element is the car's view ID.
		Assert.Contains( RoomServer.Received, e => e.Code == 54 && e.Actor == PhotonNetwork.player.ID );
		Assert.Contains( RoomServer.Received, e => e.Code == 56 && ( (object[])e.Content )[0].Equals( Me.NetworkViewID ) );
		NoExceptions();
	}

	[Fact]
	public void TouchesDriveSteerBrakeAndBoostAndTheHornShowsItsEmoji()
	{
		JoinMatch();
		Vector2 finger = new Vector2( 640, 200 );
		// A tap in place at the lower middle of the screen starts driving. One second later the
		// car is past z = 5.
		Swipe( finger, finger, 2 );
		RunFor( 1f );
		Assert.True( Me.transform.position.z > 5f );

		// A 20-frame drag to the right turns the car, leaving its yaw between 1 and 90 degrees.
		Swipe( finger, finger + new Vector2( 200, 0 ), 20 );
		float yaw = Me.transform.eulerAngles.y;
		Assert.InRange( yaw, 1f, 90f );

		// A downward swipe brakes. After 1.5 s the position must not change over a further 0.5 s.
		Swipe( finger, finger + new Vector2( 0, -100 ) );
		RunFor( 1.5f );
		Vector3 stopped = Me.transform.position;
		RunFor( 0.5f );
		Assert.Equal( stopped, Me.transform.position );

		// An upward swipe boosts and uses one of three charges. The HUD button boosts again once
		// CanBoost returns, and each boost raises one code 62 event.
		Swipe( finger, finger + new Vector2( 0, 100 ) );
		Assert.True( Me.IsBoosting );
		Assert.Equal( 2, Me.BoostAmmo );
		RunUntil( () => Me.CanBoost, 4f, "boost over" );
		Click( Find( "HUD/Boost/Holder/Button" ).GetComponent<Button3D>() );
		Assert.True( Me.IsBoosting );
		Assert.Equal( 1, Me.BoostAmmo );
		Assert.Equal( 2, Raised( 62 ) );

		Click( Find( "HUD/EmojiWindow/Open" ).GetComponent<Button3D>() );
		RunFor( 0.3f );
		Button3D horn = Find( "HUD/EmojiWindow/Window/Horn" ).GetComponent<Button3D>();
		// The horn stays on only while pressed: between down and up the car honks, one emoji
		// bubble other than the template shows, and a sync carries the honk flag.
		horn.OnPointerDown( null );
		RunFor( 0.3f );
		Assert.True( Me.IsHonking );
		Assert.Single( Find( "HUD/Emoji" ).GetComponentsInChildren<UIEmojiBubble>(), b => b.name != "Bubble" );
		Assert.Contains( RoomServer.Received, e => e.Code == 54 && ( (Car.NetworkSyncPacket)e.Content ).m_honking );
		horn.OnPointerUp( null );
		RunFor( 0.5f );
		Assert.False( Me.IsHonking );
		Assert.False( Find( "HUD/EmojiWindow/Window" ).activeSelf );
		NoExceptions();
	}

	[Fact]
	public void TheBoostAmmoRunsOutAfterThreeBoosts()
	{
		JoinMatch();
		Button3D boost = Find( "HUD/Boost/Holder/Button" ).GetComponent<Button3D>();
		// Each boost waits for CanBoost, so all three charges are spent. After that neither the
		// button nor a swipe boosts, and only three code 62 events exist.
		for ( int i = 0; i < 3; i++ )
		{
			RunUntil( () => Me.CanBoost, 4f, "boost ready" );
			Click( boost );
		}
		RunFor( 3f );
		Click( boost );
		Swipe( new Vector2( 640, 200 ), new Vector2( 640, 300 ) );
		Assert.False( Me.IsBoosting );
		Assert.Equal( 3, Raised( 62 ) );
	}

	[Fact]
	public void TappingATargetFiresTheGunAndTheServersResultScoresItsHitsAndCrits()
	{
		JoinMatch();
		Car target = ArmAndSpawnTarget();
		Assert.Equal( "MachineGun", Me.Weapon.WeaponName );
		// The tap on the target raises one fire request naming 5001 and the local car, and the car
		// starts firing.
		TapOn( target );
		Assert.Equal( 1, Raised( 51 ) );
		var request = (WeaponFireRequest)RoomServer.Received.Single( e => e.Code == 51 ).Content;
		Assert.Equal( new[] { 5001 }, request.m_targetViewIDs );
		Assert.Equal( Me.NetworkViewID, request.m_senderViewID );
		Assert.True( Me.IsFiring );

		RoomServer.Send( 9, new object[] { 5001, (byte)2, (byte)1, 0, 0, 0, 0 } );
		SendFireResult( 2, 1, 1 );
		// The miss number must appear within 20 HUD units of the target's viewport point scaled to
		// the HUD's size. One extra frame lets it settle there first.
		RunUntil( () => Find( "HUD/HitDamage" ).GetComponentsInChildren<UIHitNumber>().Any( n => n.m_damage.text == "Miss" ), 1f, "miss shown" );
		EngineLoop.Step();
		Transform miss = Find( "HUD/HitDamage" ).GetComponentsInChildren<UIHitNumber>().Single( n => n.m_damage.text == "Miss" ).transform;
		Rect hud = Find( "HUD" ).GetComponent<RectTransform>().rect;
		Vector3 onScreen = Game.Instance.Camera.Camera.WorldToViewportPoint( target.transform.position );
		Assert.InRange( Vector2.Distance( miss.localPosition, new Vector2( onScreen.x * hud.width, onScreen.y * hud.height ) ), 0f, 20f );
		RunUntil( () => Me.IsReloading, 1f, "reload" );
		RunFor( 0.5f );
		// 2 hits and 1 crit score 2*4+6 = 14, and the target keeps 1 health.
		Assert.Equal( 2 * 4 + 6, Me.Score );
		Assert.Equal( 1, target.Health );

		// A tap while reloading raises no request, and the count stays at 1. After the reload, a
		// tap raises the second request and empties the gun.
		TapOn( target );
		Assert.Equal( 1, Raised( 51 ) );
		RunUntil( () => !Me.IsReloading, 1.5f, "reloaded" );
		TapOn( target );
		Assert.Equal( 2, Raised( 51 ) );
		Assert.False( Me.Weapon.HasAmmo );
		// Three misses add nothing, so the score stays 14. The used-up weapon is removed and one
		// code 53 event is raised.
		SendFireResult( 0, 0, 3 );
		RunUntil( () => Me.Weapon == null, 5f, "weapon used up" );
		Assert.Equal( 14, Me.Score );
		Assert.Equal( 1, Raised( 53 ) );

		// The heal event's first two ints are the sender's and the target's view IDs.
		Me.m_currentHealer.SendHealthTo( target );
		Assert.Equal( 1, Raised( 55 ) );
		int[] heal = (int[])RoomServer.Received.Single( e => e.Code == 55 ).Content;
		Assert.Equal( new[] { Me.NetworkViewID, 5001 }, heal.Take( 2 ) );
		NoExceptions();
	}

	[Fact]
	public void AKillScoresForTheKillerAndTheLocalDeathLeavesForTheMenuWithItsRewards()
	{
		JoinMatch();
		Car target = ArmAndSpawnTarget();
		TapOn( target );
		// The wreck event for the target lists the local car as killer. With the fire result that
		// follows, the score is 14 for the hits plus 50 for the kill.
		RoomServer.Send( 2, new object[] { 5001, 0, new[] { Me.NetworkViewID }, 100, 0f, 0f, 4f, 2, false } );
		SendFireResult( 2, 1, 0 );
		RunUntil( () => target.IsDead, 2f, "target wrecked" );
		Assert.Equal( 14 + 50, Me.Score );
		Assert.Same( target.m_carDefinition, Bootstrap.Instance.RewardManager.Killed.Single() );

		// The respawn event brings the target back active at (10, 0, 20).
		RoomServer.Send( 4, new object[] { 5001, 10f, 0f, 20f, 90f } );
		RunFor( 0.1f );
		Assert.False( target.IsDead );
		Assert.True( target.gameObject.activeSelf );
		Assert.Equal( new Vector3( 10f, 0f, 20f ), target.transform.position );

		// The local wreck names 5001 as the killer and carries the coin, gem and XP rewards of
		// 120, 3 and 50 that RewardManager keeps.
		RoomServer.Send( 2, new object[] { Me.NetworkViewID, 0, new[] { 5001 }, Me.Score, 0f, 0f, 0f, 1, false, 120, 3, 50, 10 } );
		RunUntil( () => Me.IsDead, 5f, "local car wrecked" );
		RoomServer.Send( 7, new[] { Me.NetworkViewID, 2, 0, 0, 0, 0, 0, 0, 0, 0, 3, 5 } );
		RunFor( 0.1f );
		RewardManager rewards = Bootstrap.Instance.RewardManager;
		Assert.Equal( new[] { 120, 3, 50 }, new[] { rewards.CoinReward, rewards.GemReward, rewards.XPReward } );
		Assert.Same( target.m_carDefinition, rewards.Killer );
		Assert.Equal( 2, rewards.m_rewardsToGive[0].m_whatYouDid );
		// The death leaves the room for the menu with the rewards list flagged. The disconnect
		// error stays off.
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 6f, "main menu" );
		Assert.False( PhotonNetwork.inRoom );
		Assert.True( Bootstrap.Instance.m_goToRewardsList );
		Assert.False( Bootstrap.Instance.m_showDisconnectError );

		Transform menu = Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) ).transform;
		RunFor( 0.1f );
		int coins = Bootstrap.Instance.PlayfabManager.GetCurrency( "CN" );
		UIResultsScreen2 results = menu.GetComponentInChildren<UIResultsScreen2>();
		results.StartAnimating();
		RunUntil( () => Shown( menu, "Showroom/Results/Next" ), 10f, "next button" );
		Assert.Equal( new[] { "1", "+120", "+50" }, new[] { "Wrecked/Number", "Currency/Coins", "Currency/XP" }.Select( t => TextOf( menu, "Showroom/Results/Main/" + t ) ) );
		results.PressNext();
		RunFor( 0.1f );
		Assert.Equal( coins + 120, Bootstrap.Instance.PlayfabManager.GetCurrency( "CN" ) );
		Assert.Equal( 1, Bootstrap.Instance.PlayfabManager.XPLevel );

		// A second join that is then dropped must not show the earlier results again.
		Resources.Load<GameObject>( "Managers/PhotonManager" ).GetComponent<PhotonManager>().JoinGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "game", 5f, "game scene" );
		RoomServer.Drop();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 2f, "main menu" );
		menu = Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) ).transform;
		RunFor( 0.1f );
		Assert.False( Shown( menu, "Showroom/Results" ) );
		NoExceptions();
	}

	[Fact]
	public void SmashingScoresAndDropsTokensAndGemsThatTheShopAndUpgradesUse()
	{
		JoinMatch();
		Smashable[] bins = SmashableMaster.Instance.m_smashables;
		// The two events sent before the first smash set up the smashables. Their contents are
		// left as sent.
		RoomServer.Send( 13, null );
		RoomServer.Send( 14, new object[] { 0, new short[] { 1 }, 3 } );
		RunFor( 0.1f );
		int gems = Bootstrap.Instance.PlayfabManager.Gems;
		// SendNow delivers the trigger at once. The first bin scores 10 and drops a token, picked
		// up within three seconds, which raises one code 64 event.
		EngineLoop.SendNow( Me, "OnTriggerEnter", bins[0].GetComponent<Collider>() );
		Assert.Equal( Smashable.SmashedState.SMASHED, bins[0].GetSmashedState );
		Assert.Equal( 10, Me.Score );
		RunUntil( () => Me.Tokens == 1, 3f, "token picked up" );
		Assert.Equal( 1, Raised( 64 ) );

		EngineLoop.SendNow( Me, "OnTriggerEnter", bins[1].GetComponent<Collider>() );
		// The second bin gives a gem. Code 65 carries 1, and the player's gem count rises by one
		// while tokens stay at 1.
		RunUntil( () => RoomServer.Received.Any( e => e.Code == 65 ), 3f, "gem picked up" );
		Assert.Equal( 1, (int)RoomServer.Received.Single( e => e.Code == 65 ).Content );
		Assert.Equal( gems + 1, Bootstrap.Instance.PlayfabManager.Gems );
		Assert.Equal( 1, Me.Tokens );
		RunFor( 0.5f );
		// The code 56 events list the smashed indices 0 and 1 at element 2 of their contents.
		Assert.Equal( new short[] { 0, 1 }, RoomServer.Received.Where( e => e.Code == 56 ).SelectMany( e => (short[])( (object[])e.Content )[2] ) );

		GameObject shop = Find( "HUD/Shop" );
		shop.SetActive( true );
		RunFor( 0.1f );
		Button3D buy = shop.transform.Find( "ScoreBoost" ).GetComponent<Button3D>();
		// With one token the score boost is not bought. After the server's event for this car, two
		// presses still leave one token and show the tick.
		Click( buy );
		Assert.Equal( 1, Me.Tokens );
		shop.SetActive( false );
		RoomServer.Send( 23, new[] { Me.NetworkViewID, 2 } );
		RunFor( 0.1f );
		shop.SetActive( true );
		RunFor( 0.1f );
		Click( buy );
		Click( buy );
		Assert.Equal( 1, Me.Tokens );
		Assert.True( shop.transform.Find( "ScoreBoost/Tick" ).gameObject.activeSelf );

		// With upgrade (3, 1) granted, the third smash scores double. The total is 20 from the
		// first two smashes plus 2*10.
		RoomServer.Send( 22, new[] { Me.NetworkViewID, (int)Game.Instance.GetUpgrade( 3, 1 ).CRC } );
		RunFor( 0.1f );
		EngineLoop.SendNow( Me, "OnTriggerEnter", bins[2].GetComponent<Collider>() );
		Assert.Equal( 20 + 2 * 10, Me.Score );
		NoExceptions();
	}

	[Fact]
	public void AnotherPlayerPutInTheRoomLoadsItsOwnCarMovesHealsAndIsHit()
	{
		JoinMatch();
		// The new player's properties choose the Sports1 make and colour 2. Its car is built from
		// them, not from the local player's Compact1.
		int actor = RoomServer.AddPlayer( new Hashtable { { "MakeModel", "Sports1" }, { "Color", 2 } } );
		for ( int i = 0; i < 3; i++ )
		{
			// Three syncs move it from z = 4 to 8 at half-second steps. The test expects it to end
			// between 7 and 8, at or just behind the newest sample.
			RoomServer.Send( 18, new Car.NetworkSyncPacket { m_position = new Vector3( 4f, 0f, 4f + 2f * i ), m_rotation = Quaternion.identity, m_visualTime = 1f + 0.5f * i, m_health = 3 }, actor );
			RunFor( 0.5f );
		}
		Car other = Car.GetByActorNr( actor );
		Assert.True( other.IsReady );
		Assert.Equal( new[] { "Sports1", "Compact1" }, new[] { other.m_carDefinition, Me.m_carDefinition }.Select( d => d.m_carMakeAndModel.name ) );
		Assert.Equal( 2, other.m_carDefinition.m_color );
		Assert.InRange( other.transform.position.z, 7f, 8f );

		// A heal from the other car to the local one shows "5" in the hit numbers.
		RoomServer.Send( 25, new[] { other.NetworkViewID, Me.NetworkViewID, PhotonNetwork.ServerTimestamp, 1, 1, 5 } );
		RunUntil( () => Find( "HUD/HitDamage" ).GetComponentsInChildren<UIHitNumber>().Any( n => n.m_damage.text == "5" ), 3f, "heal's points shown on the local car" );

		RoomServer.Send( 20, new[] { Me.NetworkViewID, (int)Game.Instance.GetWeapon( "MachineGun" ).CRC } );
		RunFor( 0.1f );
		// The tap on the other car must name it as the only target, and the result scores 14 as
		// against the AI.
		TapOn( other );
		Assert.Equal( new[] { other.NetworkViewID }, ( (WeaponFireRequest)RoomServer.Received.Last( e => e.Code == 51 ).Content ).m_targetViewIDs );
		SendFireResult( 2, 1, 1 );
		RunFor( 1f );
		Assert.Equal( 2 * 4 + 6, Me.Score );
		NoExceptions();
	}

	[Fact]
	public void ADroppedConnectionTakesThePlayerToTheMenuWithPlayerDisconnected()
	{
		JoinMatch();
		// Dropping the room returns to the menu with the "Player Disconnected" message. The
		// disconnect flag is cleared afterwards.
		RoomServer.Drop();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 2f, "main menu" );
		Transform menu = Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) ).transform;
		RunFor( 0.1f );
		Assert.True( Shown( menu, "Messages/Generic" ) );
		Assert.Equal( "Player Disconnected", TextOf( menu, "Messages/Generic/Body" ) );
		Assert.False( Bootstrap.Instance.m_showDisconnectError );
		NoExceptions();
	}

	[Fact]
	public void ACarWithTokensDrivesIntoTheShopBuysAndIsFiredToTheDestinationTheServerNames()
	{
		JoinMatch();
		RoomServer.Send( 23, new[] { Me.NetworkViewID, 2 } );
		// Facing back and driving forward takes the car into the shop. Entering raises one code 66
		// event with true.
		Me.transform.rotation = Quaternion.Euler( 0, 180, 0 );
		Swipe( new Vector2( 640, 200 ), new Vector2( 640, 200 ), 2 );
		RunUntil( () => Me.InShop, 3f, "car in the shop" );
		Assert.Equal( 1, Raised( 66 ) );
		Assert.Equal( true, RoomServer.Received.Single( e => e.Code == 66 ).Content );
		// After the server's code 30 event the car sits at the shop pose. Buying the score boost
		// spends its token.
		RoomServer.Send( 30, 1 );
		RunFor( 0.5f );
		Assert.Equal( Find( "Map/Shop/Pose" ).transform.position, Me.transform.position );
		Click( Find( "HUD/Shop/ScoreBoost" ).GetComponent<Button3D>() );
		Assert.Equal( 0, Me.Tokens );
		Upgrade boost = Game.Instance.GetUpgrade( 3, 1 );
		RoomServer.Send( 22, new[] { Me.NetworkViewID, (int)boost.CRC } );
		// Leaving fires the car: input is off in flight and back on landing. The test expects it
		// within one unit of Destination1, with the shop state cleared and the upgrade kept.
		Click( Find( "HUD/Shop/Leave" ).GetComponent<Button3D>() );
		RunFor( 0.1f );
		Assert.False( Me.InputEnabled );
		RunUntil( () => Me.InputEnabled, 5f, "landing" );
		Vector3 destination = Find( "Map/Destination1" ).transform.position;
		Assert.InRange( Vector3.Distance( destination, Me.transform.position ), 0f, 1f );
		Assert.Equal( Car.KinematicState.None, Me.NetworkShopState );
		Assert.True( Me.HaveUpgrade( boost ) );

		// A new destination with nothing under it is expected to keep its position after a frame.
		GameObject overNothing = new GameObject( "Destination" );
		overNothing.transform.position = new Vector3( 300, 2, 300 );
		overNothing.AddComponent<CannonDestination>();
		RunFor( 0.1f );
		Assert.Equal( new Vector3( 300, 2, 300 ), overNothing.transform.position );
		NoExceptions();
	}
}
