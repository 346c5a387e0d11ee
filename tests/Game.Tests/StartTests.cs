/*
 * Checks how the game starts from its loading scene: a new player's first login, a returning
 * player's account and car, a refused login and a reconnect, a banned account, and title data
 * fetched again on resume. Each test starts through the GameTest helpers, changes StandInServer or
 * local state, and waits with RunUntil for a scene, a flag or a GlobalEvents event.
 */
using System;
using System.Reflection;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start, from the loading scene the host opens.</summary>
public class StartTests : GameTest
{
	static string Scene { get { return SceneManager.GetActiveScene().name; } }

	[Fact]
	public void NewPlayerLogsInGoesToTutorialAndReachesTheLobby()
	{
		StartGame();
		PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;
		// A new player has no car, so the game goes to the tutorial scene while also joining the
		// lobby.
		RunUntil( () => Scene == "tutorial" && PhotonNetwork.insideLobby, 5f, "tutorial and lobby" );

		Assert.NotNull( Record );
		Assert.Equal( Record.PlayFabId, playfab.PlayFabID );
		Assert.False( playfab.DoneTutorial );
		Assert.Equal( 500, playfab.Coins );
		Assert.NotNull( Bootstrap.Instance.PhotonManager );
		Assert.True( playfab.GetPriceForItem( "CHESTCARCompactV3", out string currency, out uint price ) );
	}

	[Fact]
	public void ReturningPlayerWithACarIsTheSamePlayerInTheMainMenu()
	{
		StartGame();
		string first = Bootstrap.Instance.PlayfabManager.PlayFabID;
		// Owning a car marks the tutorial as done, so after the restart the same account goes to
		// the main menu with that car.
		StandInServer.GiveCar( PlayerId, "Sedan1" );
		RestartGame();
		RunUntil( () => Scene == "mainMenu", 5f, "main menu" );

		Assert.Equal( first, Bootstrap.Instance.PlayfabManager.PlayFabID );
		Assert.True( Bootstrap.Instance.PlayfabManager.DoneTutorial );
		Assert.Equal( "Sedan1", Bootstrap.Instance.InventoryManager.CurrentCar.m_carMakeAndModel.name );
	}

	[Fact]
	public void RefusedLoginFiresFailedAndTryReconnectLogsIn()
	{
		bool failed = false;
		GlobalEvents.Subscribe( GlobalEvents.Events.PLAYFAB_FAILED, () => failed = true );
		StandInServer.RefuseLogins = true;
		// Stores the player id locally so the loading scene logs in as an existing player rather
		// than creating one.
		PlayerPrefs.SetString( "ID", PlayerId );
		OpenLoadingScene();
		RunUntil( () => failed, 2f, "PLAYFAB_FAILED" );
		Assert.False( Bootstrap.Instance.PlayfabManager.Connected );

		StandInServer.RefuseLogins = false;
		// Once logins are accepted again, a single TryReconnect is enough to log in and fetch the
		// account data.
		Bootstrap.Instance.TryReconnect();
		RunUntil( () => Bootstrap.Instance.PlayfabManager.GotUserReadonlyData, 2f, "account data" );
	}

	[Fact]
	public void BannedAccountFiresBanned()
	{
		StartGame();
		StandInServer.Ban( PlayerId );
		bool banned = false;
		Restart();
		// Subscribing after Restart still catches the event, because the ban is only reported as
		// the engine runs in RunUntil.
		GlobalEvents.Subscribe( GlobalEvents.Events.PLAYFAB_BANNED, () => banned = true );
		RunUntil( () => banned, 2f, "PLAYFAB_BANNED" );
		Assert.False( Bootstrap.Instance.PlayfabManager.GotUserReadonlyData );
	}

	[Fact]
	public void ResumeAfterTheWaitTimeRefetchesTitleData()
	{
		StartGame();
		PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;
		StandInServer.TitleDataChanges["GameData"] = "{\"MaxDailyGems\":7}";
		// Resuming soon after the last fetch does not refetch, so the cap stays 5.
		EngineLoop.Broadcast( "OnApplicationPause", false );
		RunFor( 0.5f );
		Assert.Equal( 5, playfab.MaxDailyGems );

		// Moves the private fetch time 11 minutes into the past, so the next resume counts as
		// after the wait.
		typeof( PlayfabManager ).GetField( "m_lastReceivedTitleData", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( playfab, DateTime.Now.AddMinutes( -11 ) );
		// Pausing never refetches; only the resume that follows brings in the cap of 7.
		EngineLoop.Broadcast( "OnApplicationPause", true );
		RunFor( 0.5f );
		Assert.Equal( 5, playfab.MaxDailyGems );
		EngineLoop.Broadcast( "OnApplicationPause", false );
		RunFor( 0.5f );
		Assert.Equal( 7, playfab.MaxDailyGems );
		Assert.Equal( new[] { "welcome" }, playfab.m_unreadNews.ConvertAll( n => n.m_id ) );
	}
}
