using DarkTonic.MasterAudio;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Nickname, account linking, menu messages, settings and rate-me.</summary>
public class AccountTests : GameTest
{
	/// <summary>
	/// The menu or training-complete instance every path helper searches; it stays null until
	/// OpenMenu or the test itself assigns it.
	/// </summary>
	GameObject m_menu;

	/// <summary>
	/// Read through the instance on each use; tests compare CurrMsgStyle with strings such as
	/// "Name", "Loading" or "Version" to tell which message is up, and "" means none is.
	/// </summary>
	UIBlockingMessageManager Messages { get { return m_menu.GetComponent<MenuController>().m_messageManager; } }

	/// <summary>Starts as a player who owns a car (with a display name if given) and runs until
	/// the main-menu scene is in.</summary>
	static void StartInMenuScene( string nickname = null )
	{
		StartGame();
		// The name is written to the server record after the first start, so only the restarted
		// client reads it; tests that pass none expect the name entry to be shown.
		Record.DisplayName = nickname;
		// Without a car the first start leads to the tutorial scene (see the training test), so
		// the car is granted and the game restarted to reach the main menu.
		StandInServer.GiveCar( PlayerId, "Compact1" );
		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu scene" );
	}

	/// <summary>Builds the main menu from its prefab, as the scene would hold it.</summary>
	MenuController OpenMenu()
	{
		m_menu = Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		// One frame is run so the new menu can set itself up before the test reads it.
		EngineLoop.Step();
		return m_menu.GetComponent<MenuController>();
	}

	GameObject Find( string path ) { return m_menu.transform.Find( path ).gameObject; }
	string TextOf( string path ) { return Find( path ).GetComponent<Text>().text; }
	void Press( string path ) { Find( path ).GetComponent<Button>().Press(); }

	/// <summary>
	/// Harness log lines read "type: text", so this rejects any entry whose log type is Exception.
	/// </summary>
	void NoExceptions() { Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) ); }

	[Fact]
	public void NicknameOfThreeToThirteenCharactersIsStored()
	{
		StartInMenuScene();
		OpenMenu();
		Assert.True( Find( "Showroom/SetUsername" ).activeSelf );
		Assert.False( Find( "Showroom/SetUsername/Back" ).activeSelf );
		InputField entry = Find( "Showroom/SetUsername/NameEntry" ).GetComponent<InputField>();

		// "ab" has 2 characters and "FourteenLetter" has 14, both outside three to thirteen, yet
		// both get the same "Too Short" body; pressing the generic button dismisses it before the
		// next try.
		foreach ( string refused in new[] { "ab", "FourteenLetter" } )
		{
			entry.text = refused;
			Press( "Showroom/SetUsername/Submit" );
			Assert.Equal( "Name", Messages.CurrMsgStyle );
			Assert.Equal( "Too Short", TextOf( "Messages/Generic/Body" ) );
			Press( "Messages/Generic/Button" );
		}

		entry.text = "Driver";
		Press( "Showroom/SetUsername/Submit" );
		// Loading is up right after the press, before any frame runs; the test then waits up to 3
		// s for the entry to close and checks the name on both server and client.
		Assert.Equal( "Loading", Messages.CurrMsgStyle );
		RunUntil( () => !Find( "Showroom/SetUsername" ).activeSelf, 3f, "name entry closed" );
		Assert.Equal( "Driver", Record.DisplayName );
		Assert.Equal( "Driver", Bootstrap.Instance.PlayfabManager.Nickname );
		Assert.NotEqual( "Loading", Messages.CurrMsgStyle );
		NoExceptions();
	}

	[Fact]
	public void TrainingCompleteRefusesAShortNameWithoutAsking()
	{
		StartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "tutorial", 5f, "tutorial scene" );
		// Instantiated straight into m_menu in the tutorial scene, with no frame run before its
		// fields are used.
		m_menu = Object.Instantiate( Resources.Load<GameObject>( "UI/TrainingComplete" ) );
		Find( "NameEntry/Input" ).GetComponent<InputField>().text = "ab";
		Press( "NameEntry/Submit" );
		// After half a second the refusal is shown with no server change: submit is still visible,
		// the swirl is hidden and the record has no name.
		RunFor( 0.5f );
		Assert.True( Find( "NameEntry/Info/Text" ).activeSelf );
		Assert.Equal( "Invalid Name", TextOf( "NameEntry/Info/Text" ) );
		Assert.True( Find( "NameEntry/Submit" ).activeSelf );
		Assert.False( Find( "NameEntry/LoadingSwirl" ).activeSelf );
		Assert.Null( Record.DisplayName );
		NoExceptions();
	}

	[Fact]
	public void FacebookLinkEndsInTheErrorMessage()
	{
		StartInMenuScene();
		MenuController menu = OpenMenu();
		// Here the link attempt shows Loading at once and any other style within 2 s, with the
		// error panel up and the swirl down.
		menu.ConnectToFacebook();
		Assert.Equal( "Loading", Messages.CurrMsgStyle );
		RunUntil( () => Messages.CurrMsgStyle != "Loading", 2f, "sign-in answer" );
		Assert.True( Find( "Messages/Error" ).activeSelf );
		Assert.False( Find( "Messages/LoadingSwirl" ).activeSelf );
		NoExceptions();
	}

	[Fact]
	public void VersionAndMaintenanceMessagesFollowTitleData()
	{
		StartInMenuScene();
		OpenMenu();
		PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;

		// Values in TitleDataChanges are served on the next RequestTitleData; the test expects
		// "99" to require an update and "0" to clear that demand.
		StandInServer.TitleDataChanges["MinimumVersion"] = "99";
		playfab.RequestTitleData();
		RunUntil( () => Messages.CurrMsgStyle == "Version", 2f, "update-required message" );

		StandInServer.TitleDataChanges["MinimumVersion"] = "0";
		StandInServer.TitleDataChanges["Maintenance"] = "true";
		playfab.RequestTitleData();
		RunUntil( () => Messages.CurrMsgStyle == "Maintenance", 2f, "maintenance message" );
		// The maintenance message hides its dismiss button; clearing the flag then takes all
		// messages down.
		Assert.False( Find( "Messages/Generic/Button" ).activeSelf );

		StandInServer.TitleDataChanges["Maintenance"] = "false";
		playfab.RequestTitleData();
		RunUntil( () => Messages.CurrMsgStyle == "", 2f, "messages cleared" );
		NoExceptions();
	}

	[Fact]
	public void DisconnectShowsTheErrorThenTheCompensation()
	{
		StartInMenuScene();
		// The DC record is JSON with XP 20 and S 50; the menu removes it from the server, and
		// after the connection error the reward shows S as +50 on Button and XP as +20 on Button2.
		Record.UserData["DC"] = "{\"XP\":20,\"S\":50}";
		// Set before the menu is built, as the test expects the Connection message right after
		// OpenMenu.
		Bootstrap.Instance.m_showDisconnectError = true;
		OpenMenu();
		Assert.Equal( "Connection", Messages.CurrMsgStyle );
		RunUntil( () => !Record.UserData.ContainsKey( "DC" ), 2f, "DC record removed" );
		Press( "Messages/Generic/Button" );
		Assert.True( Find( "Messages/FoundReward" ).activeSelf );
		Assert.Equal( "+50", TextOf( "Messages/FoundReward/Button/Text" ) );
		Assert.Equal( "+20", TextOf( "Messages/FoundReward/Button2/Text" ) );
		NoExceptions();
	}

	[Fact]
	public void NewsIsShownOnceAndMarkedRead()
	{
		// A named player skips the name entry, so the news message is what comes up.
		StartInMenuScene( "Driver" );
		OpenMenu();
		RunUntil( () => Messages.CurrMsgStyle == "News", 2f, "news message" );
		Assert.Equal( "Welcome", TextOf( "Messages/News/Title" ) );
		Press( "Messages/News/Button" );
		// The read mark lives in PlayerPrefs, which RestartGame keeps, so after the restart the
		// unread list is still empty.
		Assert.Equal( 1, PlayerPrefs.GetInt( "News_welcome" ) );
		Assert.Empty( Bootstrap.Instance.PlayfabManager.m_unreadNews );
		Assert.Equal( "", Messages.CurrMsgStyle );
		NoExceptions();

		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu scene" );
		Assert.Empty( Bootstrap.Instance.PlayfabManager.m_unreadNews );
	}

	[Fact]
	public void SettingsSwitchesAreKeptAndApplied()
	{
		StartInMenuScene( "Driver" );
		OpenMenu();
		Button3D settings = Find( "Wall/Home/Settings" ).GetComponent<Button3D>();
		// A 3D button needs the pointer down then up, as the harness's Press does; the event data
		// is null.
		settings.OnPointerDown( null );
		settings.OnPointerUp( null );
		Assert.True( Find( "Wall/Settings" ).activeInHierarchy );

		// Each press turns one setting from on to off; Sound is reflected in MixerMuted and Music
		// swaps the icon sprite.
		Press( "Wall/Settings/Music" );
		Press( "Wall/Settings/Sound" );
		Assert.True( PersistentAudioSettings.MusicMuted );
		Assert.True( PersistentAudioSettings.MixerMuted );
		Assert.Equal( "MusicOff", Find( "Wall/Settings/Music/Icon" ).GetComponent<Image>().sprite.name );

		NotificationManager notifications = Bootstrap.Instance.NotificationManager;
		// The first press gives AskedDoesntWant and the second AskedWant; the restart shows the
		// state and the music mute were stored.
		Press( "Wall/Settings/Notifications" );
		Assert.Equal( NotificationManager.NotificationAskedState.AskedDoesntWant, notifications.AskedState );
		Press( "Wall/Settings/Notifications" );
		Assert.Equal( NotificationManager.NotificationAskedState.AskedWant, notifications.AskedState );

		RestartGame();
		Assert.Equal( NotificationManager.NotificationAskedState.AskedWant, Bootstrap.Instance.NotificationManager.AskedState );
		Assert.True( PersistentAudioSettings.MusicMuted );
		NoExceptions();
	}

	[Fact]
	public void RateMeAsksOnceAndLeadsToStoreOrMail()
	{
		StartInMenuScene( "Driver" );
		MenuController menu = OpenMenu();
		RunUntil( () => Messages.CurrMsgStyle == "News", 2f, "news message" );
		// The news message shown to a named player is dismissed before rate-me starts.
		Messages.DismissMessage( true );

		// Check, then Button2 gives Fail, Back returns to Check, Button gives Success, and Button
		// again opens the last URL and closes the message.
		menu.KickOffRateMe();
		Assert.Equal( "Rate Us Check", TextOf( "Messages/RateMe/Body" ) );
		Press( "Messages/RateMe/Button2" );
		Assert.Equal( "Rate Us Fail", TextOf( "Messages/RateMe/Body" ) );
		Press( "Messages/RateMe/Back" );
		Press( "Messages/RateMe/Button" );
		Assert.Equal( "Rate Us Success", TextOf( "Messages/RateMe/Body" ) );
		Press( "Messages/RateMe/Button" );
		Assert.StartsWith( "market:", Application.OpenedURLs[Application.OpenedURLs.Count - 1] );
		Assert.False( Find( "Messages/RateMe" ).activeSelf );
		// Asked once: a second start shows nothing until the test sets Rated back to 0, so that
		// key holds the once-only state.
		menu.KickOffRateMe();
		Assert.False( Find( "Messages/RateMe" ).activeSelf );

		PlayerPrefs.SetInt( "Rated", 0 );
		menu.KickOffRateMe();
		Press( "Messages/RateMe/Button2" );
		Press( "Messages/RateMe/Button" );
		// The mail subject carries the player's name "Driver".
		Assert.StartsWith( "mailto:support@feedback.example?subject=Driver:%20Feedback", Application.OpenedURLs[Application.OpenedURLs.Count - 1] );
		NoExceptions();
	}
}
