using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MatchFlowTests : GameTest
{
	static T Load<T>( string path ) where T : Component
	{
		return Object.Instantiate( Resources.Load<GameObject>( path ) ).GetComponent<T>();
	}

	/// <summary>A new player's start, then the tutorial scene's objects built from their prefab.</summary>
	static GameObject StartTutorial()
	{
		StartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "tutorial", 5f, "tutorial scene" );
		GameObject tutorial = Object.Instantiate( Resources.Load<GameObject>( "Game/Tutorial" ) );
		RunFor( 0.2f );
		return tutorial;
	}

	static bool Active( GameObject root, string path ) { return root.transform.Find( path ).gameObject.activeInHierarchy; }

	/// <summary>Picks a club in the tutorial's pop-up: the club button's call, then the join button.</summary>
	static void JoinClub( GameObject tutorial, int club )
	{
		tutorial.GetComponentInChildren<UISelectClubBonus>().SelectClub( club );
		tutorial.transform.Find( "Popups/ClubSelect/Window/Join/Button" ).GetComponent<Button3D>().FireEvents();
	}

	[Fact]
	public void TutorialRunsItsMessagesToTheEndAndLeavesForTheMenu()
	{
		GameObject tutorial = StartTutorial();
		UITutorialMessagesManager messages = Game.Instance.m_tutorialMessagesManager;
		JoinClub( tutorial, 1 );
		RunUntil( () => Active( tutorial, "TutorialMessages/Welcome" ), 2f, "welcome" );
		RunUntil( () => Active( tutorial, "TutorialMessages/Boost" ), 6f, "boost message" );
		tutorial.transform.Find( "HUD/Boost/Holder/Button" ).GetComponent<Button3D>().FireEvents();
		RunUntil( () => Active( tutorial, "TutorialMessages/Smash" ), 3f, "smash message" );
		Car.LocalPlayerCar.AddScore( 20, Car.ScoreSource.Smashable );
		RunFor( 1f );
		Assert.True( Active( tutorial, "TutorialMessages/Smash" ) );
		Car.LocalPlayerCar.AddScore( 20, Car.ScoreSource.Smashable );
		RunUntil( () => Car.LocalPlayerCar.NextTokenReady, 9f, "tutorial token" );
		messages.RespondToToken();
		RunUntil( () => Active( tutorial, "TutorialMessages/Shop" ), 5f, "shop message" );
		messages.RespondToShopEnter();
		RunFor( 1f );
		messages.RespondToShopExit();
		RunUntil( () => Active( tutorial, "TutorialMessages/Shoot" ), 5f, "shoot message" );
		for ( int shot = 0; shot < 3; shot++ ) messages.RespondToShoot();
		Car.LocalPlayerCar.AddScore( 100, Car.ScoreSource.Smashable );
		RunUntil( () => Active( tutorial, "Popups/TrainingComplete" ), 8f, "training complete" );
		Assert.False( Car.LocalPlayerCar.InputEnabled );

		tutorial.transform.Find( "Popups/TrainingComplete/AllDone/Next" ).GetComponent<Button>().Press();
		tutorial.transform.Find( "Popups/TrainingComplete/NameEntry/Field" ).GetComponent<InputField>().text = "Rookie";
		tutorial.transform.Find( "Popups/TrainingComplete/NameEntry/Submit" ).GetComponent<Button>().Press();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu" );
		Assert.Equal( "Rookie", Record.DisplayName );

		GameObject menu = Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		RunFor( 0.1f );
		Assert.True( Active( menu, "Showroom/EndOfTutorial" ) );
		menu.GetComponentInChildren<UISelectACar>().SelectCar( 1 );
		RunUntil( () => Bootstrap.Instance.PlayfabManager.DoneTutorial, 3f, "tutorial finished" );
		Assert.Equal( "Compact2", Bootstrap.Instance.InventoryManager.CurrentCar.m_carMakeAndModel.name );
		Assert.Equal( Record.ReadOnlyData["SelectedCar"], Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID );
		RunFor( 0.5f );
		Assert.False( Active( menu, "Showroom/EndOfTutorial" ) );
		Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) );
	}

	[Fact]
	public void TutorialAIRankWithThePlayerOnTheLeaderboard()
	{
		GameObject tutorial = StartTutorial();
		JoinClub( tutorial, 2 );
		RunFor( 0.1f );
		Assert.Equal( 2, Car.LocalPlayerCar.m_carDefinition.m_team );
		Car[] ai = Car.m_allCarsList.Where( c => c.IsAI ).OrderBy( c => c.NetworkViewID ).ToArray();
		Assert.Equal( new[] { "Driver 1", "Driver 2" }, ai.Select( c => c.Nickname ) );
		RunFor( 1.6f );
		Assert.Equal( new[] { 1, 2 }, ai.Select( c => c.LeaderboardPosition ) );
		Assert.Equal( 3, Car.LocalPlayerCar.LeaderboardPosition );

		Car.LocalPlayerCar.AddScore( 45, Car.ScoreSource.Smashable );
		RunFor( 1.6f );
		Assert.Equal( 2, Car.LocalPlayerCar.LeaderboardPosition );
		Assert.Equal( "2", tutorial.transform.Find( "HUD/Leaderboard/Position" ).GetComponent<Text>().text );
		Assert.Equal( "Driver 1", tutorial.transform.Find( "HUD/Leaderboard/Row1/Name" ).GetComponent<Text>().text );
	}

	[Fact]
	public void TestProbsShowOddsAndPriceForTheChosenLevel()
	{
		UITestProbs probs = Load<UITestProbs>( "UI/DebugTestProbs" );
		Text common = probs.transform.Find( "Bars/Common/Label" ).GetComponent<Text>();
		Text legendary = probs.transform.Find( "Bars/Legendary/Label" ).GetComponent<Text>();
		Text price = probs.transform.Find( "Price" ).GetComponent<Text>();
		Assert.Equal( "67% Common", common.text );
		Assert.Equal( "100", price.text );

		probs.Increment( 3 );
		Assert.Equal( "28% Common", common.text );
		Assert.Equal( "49% Special", probs.transform.Find( "Bars/Special/Label" ).GetComponent<Text>().text );
		Assert.Equal( "160", price.text );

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
		select.Find( "Master/Custom/Address" ).GetComponent<InputField>().text = "devhost";
		select.Find( "Master/Custom" ).GetComponent<Button>().Press();
		select.Find( "RoomName" ).GetComponent<InputField>().text = "room-1";
		select.Find( "Rooms/Private" ).GetComponent<Button>().Press();
		Assert.False( select.Find( "Rooms/Best/Checked" ).gameObject.activeSelf );
		select.Find( "Apply" ).GetComponent<Button>().Press();

		PhotonManager photon = Bootstrap.Instance.PhotonManager;
		Assert.Equal( PhotonManager.DebugRoomMode.CreatePrivate, photon.JoinMode );
		Assert.Equal( "room-1", photon.RoomName );
		RunFor( 0.5f );
		photon.JoinGame();
		RunUntil( () => PhotonNetwork.inRoom, 2f, "private room" );
		Assert.StartsWith( "devhost:", PhotonNetwork.ServerAddress );
	}
}
