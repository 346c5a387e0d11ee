/*
 * End-to-end tests of whole game flows: the tutorial, the race track, AI spawning, the club choice
 * on joining, the results screen and the debug panels. Most tests first bring the player to a
 * scene through StartTutorial or JoinMatch. Those helpers wait on the active scene's name and then
 * build that scene's objects from a Resources prefab. Input goes in by firing buttons directly and
 * by calling PhotonNetwork.OnEventCall as if the room server had sent an event. Results are read
 * back from HUD text, the player record and RoomServer.Received, the events the game raised.
 * RunFor and RunUntil advance time between steps, and RunUntil takes a label for what it waits on.
 */
using System;
using System.Linq;
using PhotonStandIn;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MatchFlowTests : GameTest
{
	/// <summary>
	/// Builds a fresh copy of the prefab at the Resources path and returns its component of type T.
	/// GetComponent gives null if the root lacks one, so a wrong T shows up later as a null
	/// reference.
	/// </summary>
	static T Load<T>( string path ) where T : Component
	{
		return UnityEngine.Object.Instantiate( Resources.Load<GameObject>( path ) ).GetComponent<T>();
	}

	/// <summary>A new player's start, then the tutorial scene's objects built from their prefab.</summary>
	static GameObject StartTutorial()
	{
		StartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "tutorial", 5f, "tutorial scene" );
		GameObject tutorial = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "Game/Tutorial" ) );
		// The short run lets the new objects' start-up code run before a test taps anything in
		// them.
		RunFor( 0.2f );
		return tutorial;
	}


	/// <summary>
	/// Calls FireEvents on the Button3D found at the path under root. This bypasses pointer input,
	/// so a tap needs no touch or camera. A wrong path makes Find return null and the call throws.
	/// </summary>
	static void Tap( GameObject root, string button ) { root.transform.Find( button ).GetComponent<Button3D>().FireEvents(); }

	/// <summary>Taps a club, then the join button, in the club pop-up.</summary>
	static void JoinClub( GameObject root, string club )
	{
		Tap( root, "Popups/ClubSelect/Window/Clubs/" + club + "/Button" );
		Tap( root, "Popups/ClubSelect/Window/Join/Button" );
	}

	/// <summary>A named player with a car presses play; the game scene's objects are built from their
	/// prefab. The action runs just before play is pressed.</summary>
	static GameObject JoinMatch( bool admin = false, Action beforeJoin = null )
	{
		StartGame();
		Record.DisplayName = "Racer";
		if ( admin ) Record.ReadOnlyData["Admin"] = "true";
		StandInServer.GiveCar( PlayerId, "Compact1" );
		// The restart comes after the record changes, so the game starts again with the name, the
		// car and the admin flag already in the player's data.
		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu scene" );
		// Runs in the main menu before JoinGame, so anything it queues for the room is in place
		// when the join happens.
		if ( beforeJoin != null ) beforeJoin();
		Bootstrap.Instance.PhotonManager.JoinGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "game", 5f, "game scene" );
		GameObject game = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "Game/Game" ) );
		// The game scene alone is not enough: tests drive the local car, so this waits until it
		// exists, is active and reports IsReady.
		RunUntil( () => Car.LocalPlayerCar != null && Car.LocalPlayerCar.gameObject.activeSelf && Car.LocalPlayerCar.IsReady, 5f, "local car" );
		return game;
	}

	/// <summary>An event from the room server, as the room library hands it to the game.</summary>
	static void ServerSends( byte code, object content, int sender = 0 ) { PhotonNetwork.OnEventCall( code, content, sender ); }

	/// <summary>
	/// Contents of every event the room server got under the code, in order of arrival. The test
	/// casts them to the type it expects for that code.
	/// </summary>
	static object[] Raised( byte code ) { return RoomServer.Received.Where( e => e.Code == code ).Select( e => e.Content ).ToArray(); }


	[Fact]
	public void TutorialRunsItsMessagesThroughAShopVisitToTheEndAndLeavesForTheMenu()
	{
		// Walks the tutorial in the order its messages require. Each RunUntil waits for the next
		// message, and its timeout bounds how long that step may take.
		GameObject tutorial = StartTutorial();
		UITutorialMessagesManager messages = Game.Instance.m_tutorialMessagesManager;
		JoinClub( tutorial, "Blues" );
		RunUntil( () => Shown( tutorial.transform, "TutorialMessages/Welcome" ), 2f, "welcome" );
		RunUntil( () => Shown( tutorial.transform, "TutorialMessages/Boost" ), 6f, "boost message" );
		Tap( tutorial, "HUD/Boost/Holder/Button" );
		RunUntil( () => Shown( tutorial.transform, "TutorialMessages/Smash" ), 3f, "smash message" );
		// One 20-point smash is not enough: the test expects the smash message to stay up, and
		// only the second 20 points make the token ready.
		Car.LocalPlayerCar.AddScore( 20, Car.ScoreSource.Smashable );
		RunFor( 1f );
		Assert.True( Shown( tutorial.transform, "TutorialMessages/Smash" ) );
		Car.LocalPlayerCar.AddScore( 20, Car.ScoreSource.Smashable );
		RunUntil( () => Car.LocalPlayerCar.NextTokenReady, 9f, "tutorial token" );
		// The test grants the token itself and then tells the message manager about it, which
		// moves the tutorial on to the shop message.
		Car.LocalPlayerCar.AddTokens( 1 );
		messages.RespondToToken();
		RunUntil( () => Shown( tutorial.transform, "TutorialMessages/Shop" ), 5f, "shop message" );
		// Putting the car at the origin facing back, with a yaw of 180, places it so that it
		// enters the shop as the next step expects.
		Car.LocalPlayerCar.transform.position = Vector3.zero;
		Car.LocalPlayerCar.transform.rotation = Quaternion.Euler( 0, 180, 0 );
		RunUntil( () => Car.LocalPlayerCar.InShop && Shown( tutorial.transform, "HUD/Shop" ), 3f, "shop visit" );
		Tap( tutorial, "HUD/Shop/Armour" );
		// Buying armour spends the single token granted above, leaving 0.
		Assert.Equal( 0, Car.LocalPlayerCar.Tokens );
		RunFor( 1f );
		Tap( tutorial, "HUD/Shop/Leave" );
		RunUntil( () => Car.LocalPlayerCar.InputEnabled, 5f, "landing" );
		// After leaving the shop the car flies to Destination0 and regains input on landing; the
		// test allows up to one unit of error.
		Assert.InRange( Vector3.Distance( tutorial.transform.Find( "Map/Destination0" ).position, Car.LocalPlayerCar.transform.position ), 0f, 1f );
		RunUntil( () => Shown( tutorial.transform, "TutorialMessages/Shoot" ), 5f, "shoot message" );
		// Three shots and 100 smash points complete the training, and the popup comes with the
		// car's input switched off.
		for ( int shot = 0; shot < 3; shot++ ) messages.RespondToShoot();
		Car.LocalPlayerCar.AddScore( 100, Car.ScoreSource.Smashable );
		RunUntil( () => Shown( tutorial.transform, "Popups/TrainingComplete" ), 8f, "training complete" );
		Assert.False( Car.LocalPlayerCar.InputEnabled );

		tutorial.transform.Find( "Popups/TrainingComplete/AllDone/Next" ).GetComponent<Button>().Press();
		// The name typed at the end of training is the one written to the player record on submit.
		tutorial.transform.Find( "Popups/TrainingComplete/NameEntry/Field" ).GetComponent<InputField>().text = "Rookie";
		tutorial.transform.Find( "Popups/TrainingComplete/NameEntry/Submit" ).GetComponent<Button>().Press();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu" );
		Assert.Equal( "Rookie", Record.DisplayName );

		GameObject menu = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		RunFor( 0.1f );
		Assert.True( Shown( menu.transform, "Showroom/EndOfTutorial" ) );
		// Choosing the first end-of-tutorial option is expected to mark the tutorial done and
		// select Compact2. The record's SelectedCar must hold that car's PlayFab ID.
		menu.transform.Find( "Showroom/EndOfTutorial/Choose1" ).GetComponent<Button>().Press();
		RunUntil( () => Bootstrap.Instance.PlayfabManager.DoneTutorial, 3f, "tutorial finished" );
		Assert.Equal( "Compact2", Bootstrap.Instance.InventoryManager.CurrentCar.m_carMakeAndModel.name );
		Assert.Equal( Record.ReadOnlyData["SelectedCar"], Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID );
		RunFor( 0.5f );
		Assert.False( Shown( menu.transform, "Showroom/EndOfTutorial" ) );
		// Any logged line starting with "Exception" fails the test, even when every assertion
		// passed.
		Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) );
	}

	[Fact]
	public void TutorialAIRankWithThePlayerOnTheLeaderboard()
	{
		GameObject tutorial = StartTutorial();
		JoinClub( tutorial, "Greens" );
		RunFor( 0.1f );
		// Picking Greens puts the player on team 2, the same value the club test later expects to
		// see stored.
		Assert.Equal( 2, Car.LocalPlayerCar.m_carDefinition.m_team );
		// Ordering by view ID gives a fixed order for the two AI cars, so the name and position
		// checks can compare arrays.
		Car[] ai = Car.m_allCarsList.Where( c => c.IsAI ).OrderBy( c => c.NetworkViewID ).ToArray();
		Assert.Equal( new[] { "Driver 1", "Driver 2" }, ai.Select( c => c.Nickname ) );
		// Waiting 1.6 s lets the leaderboard refresh before the positions are read. At the start
		// the two AI rank 1 and 2 and the player ranks 3.
		RunFor( 1.6f );
		Assert.Equal( new[] { 1, 2 }, ai.Select( c => c.LeaderboardPosition ) );
		Assert.Equal( 3, Car.LocalPlayerCar.LeaderboardPosition );

		// With 45 points the player moves up to second. The HUD then shows "2", and Driver 1 stays
		// in the first row.
		Car.LocalPlayerCar.AddScore( 45, Car.ScoreSource.Smashable );
		RunFor( 1.6f );
		Assert.Equal( 2, Car.LocalPlayerCar.LeaderboardPosition );
		Assert.Equal( "2", TextOf( tutorial.transform, "HUD/Leaderboard/Position" ) );
		Assert.Equal( "Driver 1", TextOf( tutorial.transform, "HUD/Leaderboard/Row1/Name" ) );
	}

	[Fact]
	public void RaceLapsKeepTheBestTimeAndAWrongCheckpointOrATimeoutEndsTheRace()
	{
		GameObject game = JoinMatch();
		RacingCheckpoint[] track = Load<Transform>( "Game/RaceTrack" ).GetComponentsInChildren<RacingCheckpoint>();
		Collider car = Car.LocalPlayerCar.GetComponent<Collider>();
		RaceManager race = Game.Instance.RaceManager;
		// Three laps over gates 0, 3, 2, 1, with every leg in a lap lasting 1.5 s, 1 s and then 2
		// s. A lap closes on the next pass through gate 0. The laps therefore take about 6, 4 and
		// 8 s, and the best is the middle one.
		foreach ( float legTime in new[] { 1.5f, 1f, 2f } )
		{
			foreach ( int checkpoint in new[] { 0, 3, 2, 1 } )
			{
				track[checkpoint].OnTriggerEnter( car );
				RunFor( legTime );
			}
		}
		// The final gate-0 pass closes the third lap. The 8 s lap that ends here does not beat the
		// best.
		track[0].OnTriggerEnter( car );
		RunFor( 0.1f );
		// Code 73 contents are read as lap times. laps[1] is the 4 s lap, allowed up to 4.2 s for
		// frame steps.
		float[] laps = Raised( 73 ).Cast<float>().ToArray();
		Assert.Equal( 3, laps.Length );
		Assert.InRange( laps[1], 4f, 4.2f );
		// The stored best is the lap time floored to hundredths, for example 4.017 becomes 4.01,
		// and the HUD shows it through FormatTime.
		Assert.Equal( Mathf.Floor( laps[1] * 100f ) / 100f, Bootstrap.Instance.PlayfabManager.GetBestRaceTime(), 3 );
		Assert.Equal( "Best: " + RaceManager.FormatTime( Bootstrap.Instance.PlayfabManager.GetBestRaceTime() ), TextOf( game.transform, "HUD/Race/Panel/Best" ) );
		// The test expects gate 0 in the code 74 list only once, at the start. Each later gate-0
		// pass closes a lap and does not add a 0.
		Assert.Equal( new object[] { 0, 3, 2, 1, 3, 2, 1, 3, 2, 1 }, Raised( 74 ) );

		// Entering gate 2 straight after gate 0 is out of order: the race is dropped and one code
		// 72 event is raised.
		track[2].OnTriggerEnter( car );
		RunFor( 0.1f );
		Assert.Null( race.CurrentCheckpoint );
		Assert.Single( Raised( 72 ) );
		// Gate 0 starts a new race, and 10.5 s with no further gate goes past the timeout the test
		// expects. The race ends, a second code 72 is raised and the race panel is hidden.
		track[0].OnTriggerEnter( car );
		RunFor( 10.5f );
		Assert.Null( race.CurrentCheckpoint );
		Assert.Equal( 2, Raised( 72 ).Length );
		Assert.False( Shown( game.transform, "HUD/Race/Panel" ) );

		// The second gate 0 after 0, 3 restarts the lap instead of ending the race. The lap then
		// runs 3, 2, 1, 0 at 0.5 s each, which is why the last lap time is near 2 s.
		foreach ( int checkpoint in new[] { 0, 3, 0, 3, 2, 1, 0 } )
		{
			track[checkpoint].OnTriggerEnter( car );
			RunFor( 0.5f );
		}
		Assert.InRange( Raised( 73 ).Cast<float>().Last(), 1.9f, 2.1f );
	}

	[Fact]
	public void AIRequestedFromTheRoomServerDriveLocallyWhenItSpawnsThem()
	{
		JoinMatch();
		// The AI manager asks the room server for two AI cars as code 98 requests. The wait of 1.1
		// s gives time for both to be raised.
		Game.Instance.AIManager.CreateAIPlayers( 2, Car.AIBehaviour.DriveAndShoot );
		RunFor( 1.1f );
		string[] requests = Raised( 98 ).Cast<string>().ToArray();
		Assert.Equal( 2, requests.Length );
		for ( int i = 0; i < requests.Length; i++ )
			ServerSends( 98, requests[i].TrimEnd( '}' ) + ",\"AI_ID\":" + ( 1002 + i ) + ",\"AI_X\":10,\"AI_Y\":0,\"AI_Z\":5}", PhotonNetwork.player.ID );
		// View ID 1003 is the second AI sent back. It must start at (10, 0, 5) and have moved one
		// second later.
		Car ai = Car.GetByViewID( 1003 );
		Assert.True( ai.IsAI && ai.IsLocal );
		Assert.Equal( new Vector3( 10, 0, 5 ), ai.transform.position );
		RunFor( 1f );
		Assert.NotEqual( new Vector3( 10, 0, 5 ), ai.transform.position );
	}

	[Fact]
	public void ATeamRoomsMessageOnJoinOpensTheClubPickWithTheBonusAndJoinsTheChosenClub()
	{
		// The message is handed to the room before the join, so the club pop-up is open as soon as
		// the game scene is built.
		GameObject game = JoinMatch( beforeJoin: () => RoomServer.SendOnJoin( 26, new[] { 1, 5, 0, 0, 2, 0, 0, 10, 20, 30 } ) );
		Assert.True( Shown( game.transform, "Popups/ClubSelect/Window" ) );
		Assert.Equal( "Greens Start Bonus", TextOf( game.transform, "Popups/ClubSelect/Window/Heading" ) );
		Assert.True( Shown( game.transform, "Popups/ClubSelect/Window/Clubs/Blues/FullTag" ) );
		// Only one bonus tab is expected, reading "5 Tokens".
		Assert.Equal( new[] { "5 Tokens" }, game.GetComponentsInChildren<UIBonusTab>().Select( t => t.m_text.text ) );

		Tap( game, "Popups/ClubSelect/Window/Clubs/Greens/Button" );
		Assert.Equal( "Join Greens", TextOf( game.transform, "Popups/ClubSelect/Window/Join/Button/Visual/Text" ) );
		Assert.True( Shown( game.transform, "Popups/ClubSelect/Window/StartBonus" ) );
		Tap( game, "Popups/ClubSelect/Window/Join/Button" );
		RunFor( 0.5f );
		Assert.False( Shown( game.transform, "Popups/ClubSelect/Window" ) );
		// Joining Greens raises code 59 with team 2. The car's stored custom data holds that team
		// as its eighth comma-separated field, at index 7.
		Assert.Equal( new object[] { 2 }, Raised( 59 ) );
		Assert.Equal( "2", Record.Inventory.Single( i => i.ItemId == "CAR" ).CustomData["Custom"].Split( ',' )[7] );
	}

	[Fact]
	public void ResultsScreenCountsTheMatchAndPaysTheMissionCoinsAndXP()
	{
		JoinMatch();
		int me = Car.LocalPlayerCar.NetworkViewID;
		// These events are sent before the wreck event, so the reward list is already built when
		// it arrives. The test checks the list's order.
		ServerSends( 31, new object[] { 1, 0 } );
		ServerSends( 7, new[] { me, 850, 1, 0, 1, 0, 1, 1, 0, 1, 3, 8 } );
		Assert.Equal( new[] { "Points", "XP", "MostKills", "MostTokens", "Revenge" }, Bootstrap.Instance.RewardManager.m_rewardsToGive.Select( r => r.m_reward.name ) );
		// The wreck event for the local car carries the values that show below as 850 points, +120
		// coins and +90 XP.
		ServerSends( 2, new object[] { me, 0, new int[0], 850, 0f, 0f, 0f, 1, true, 120, 0, 90, 10 } );
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 15f, "main menu after the match" );

		GameObject menu = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		RunFor( 0.1f );
		UIResultsScreen2 results = menu.GetComponentInChildren<UIResultsScreen2>();
		int coins = Bootstrap.Instance.PlayfabManager.GetCurrency( "CN" );
		// The coin count is taken before the animation. The first Next pays only the mission
		// reward, so coins rise by exactly that amount.
		results.StartAnimating();
		RunUntil( () => Shown( menu.transform, "Showroom/Results/MissionNext" ), 2f, "mission reward button" );
		int missionReward = Bootstrap.Instance.MissionManager.CompletedMission.RewardAmount;
		results.PressNext();
		RunUntil( () => Shown( menu.transform, "Showroom/Results/Next" ), 10f, "next button" );
		Assert.Equal( coins + missionReward, Bootstrap.Instance.PlayfabManager.GetCurrency( "CN" ) );
		Assert.Equal( "850", TextOf( menu.transform, "Showroom/Results/Main/Points" ) );
		Assert.Equal( "+120", TextOf( menu.transform, "Showroom/Results/Main/Currency/Coins" ) );
		Assert.Equal( "+90", TextOf( menu.transform, "Showroom/Results/Main/Currency/XP" ) );
		Assert.Equal( "You Wrecked Yourself!", TextOf( menu.transform, "Showroom/Results/Main/Wrecked" ) );
		// The second Next pays the match's 120 coins. After it the reward list is empty and the
		// results view is closed.
		results.PressNext();
		RunFor( 1f );
		Assert.Equal( coins + missionReward + 120, Bootstrap.Instance.PlayfabManager.GetCurrency( "CN" ) );
		Assert.Equal( 1, Bootstrap.Instance.PlayfabManager.XPLevel );
		Assert.Empty( Bootstrap.Instance.RewardManager.m_rewardsToGive );
		Assert.False( Shown( menu.transform, "Showroom/Results" ) );
	}

	[Fact]
	public void DebugPanelsRestyleTheCarUploadItAndSendTheSmashableCheckForAdmins()
	{
		JoinMatch( admin: true );
		Transform panel = Load<Transform>( "UI/DebugPersonalize" );
		// Pressing Wheel, Decal and Suspension once each, then Upload, is expected to leave wheels
		// 1, decal 0 and suspension 1. Fields 1 and 3 of the uploaded custom data become "1" and
		// "0".
		foreach ( string button in new[] { "Wheel", "Decal", "Suspension", "Upload" } )
			panel.Find( button ).GetComponent<Button>().Press();
		RunFor( 0.5f );
		CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;
		Assert.Equal( new[] { 1, 0, 1 }, new[] { car.m_wheels, car.m_decal, car.m_suspension } );
		string[] stored = Record.Inventory.Single( i => i.ItemId == "CAR" ).CustomData["Custom"].Split( ',' );
		Assert.Equal( new[] { "1", "0" }, new[] { stored[1], stored[3] } );

		Button smash = Load<Button>( "UI/DebugSmashables" );
		// Four quick presses and then one more after a 0.6 s wait raise nothing. That press and
		// the next four quick ones then raise exactly one code 106 event. Only an admin gets this
		// event, which is why JoinMatch is called with admin set.
		for ( int tap = 0; tap < 4; tap++ ) smash.Press();
		RunFor( 0.6f );
		smash.Press();
		RunFor( 0.1f );
		Assert.Empty( Raised( 106 ) );
		for ( int tap = 0; tap < 4; tap++ ) smash.Press();
		RunFor( 0.1f );
		Assert.Single( Raised( 106 ) );
	}

	[Fact]
	public void TestProbsShowOddsAndPriceForTheChosenLevel()
	{
		UITestProbs probs = Load<UITestProbs>( "UI/DebugTestProbs" );
		Text common = probs.transform.Find( "Bars/Common/Label" ).GetComponent<Text>();
		Text legendary = probs.transform.Find( "Bars/Legendary/Label" ).GetComponent<Text>();
		Text price = probs.transform.Find( "Price" ).GetComponent<Text>();
		// The panel opens at its base level showing 67% Common at a price of 100. Each Increment
		// call moves the level, and the labels and price are rewritten at once, with no frame run
		// between.
		Assert.Equal( "67% Common", common.text );
		Assert.Equal( "100", price.text );

		probs.Increment( 3 );
		Assert.Equal( "28% Common", common.text );
		Assert.Equal( "49% Special", probs.transform.Find( "Bars/Special/Label" ).GetComponent<Text>().text );
		Assert.Equal( "160", price.text );

		// A large step of 20 shifts the odds to 67% Legendary at 650.
		probs.Increment( 20 );
		Assert.Equal( "67% Legendary", legendary.text );
		Assert.Equal( "650", price.text );
	}

	[Fact]
	public void DebugServerSelectPointsTheRoomManagerAtTheCheckedServerAndRoom()
	{
		StartWithCar();
		RunFor( 1f );
		Transform select = Load<UIDebugServerSelect>( "UI/DebugServerSelect" ).transform;
		RunFor( 0.1f );
		// The custom address and the private-room choice must both be set before Apply. The rooms
		// act as a group, so checking Private clears Best's tick.
		select.Find( "Master/Custom/Address" ).GetComponent<InputField>().text = "devhost";
		select.Find( "Master/Custom" ).GetComponent<Button>().Press();
		select.Find( "RoomName" ).GetComponent<InputField>().text = "room-1";
		select.Find( "Rooms/Private" ).GetComponent<Button>().Press();
		Assert.False( select.Find( "Rooms/Best/Checked" ).gameObject.activeSelf );
		select.Find( "Apply" ).GetComponent<Button>().Press();

		PhotonManager photon = Bootstrap.Instance.PhotonManager;
		Assert.Equal( PhotonManager.DebugRoomMode.CreatePrivate, photon.JoinMode );
		Assert.Equal( "room-1", photon.RoomName );
		// After the half-second run, JoinGame uses the applied mode and name and creates the
		// private room on the chosen host. The server address then starts with "devhost:".
		RunFor( 0.5f );
		photon.JoinGame();
		RunUntil( () => PhotonNetwork.inRoom, 2f, "private room" );
		Assert.StartsWith( "devhost:", PhotonNetwork.ServerAddress );
	}
}
