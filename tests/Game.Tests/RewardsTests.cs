/*
 * Runs the game through its reward features and checks both the screens and the player record:
 * daily gifts, missions, tournament prizes, timed events, combos, ads and notifications. Each test
 * first shapes the record through StartWithCar or StartWithGiftReady, which restart the game so
 * the edited data is what gets loaded. The helpers then open a UI prefab, drive its buttons, and
 * advance the engine with RunFor or RunUntil before asserting. Many assertions compare the
 * client's own values with the server-side Record, so a reward must land in both places.
 */
using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RewardsTests : GameTest
{
	/// <summary>
	/// Six identical coin entries, so whichever slot the spinner lands on pays the same 100 coins.
	/// </summary>
	const string SixCoinGifts = "[\"Coins:100:1\",\"Coins:100:1\",\"Coins:100:1\",\"Coins:100:1\",\"Coins:100:1\",\"Coins:100:1\"]";
	/// <summary>
	/// Used as a statistic name; its range lies wholly in the past, so the tournament counts as
	/// ended.
	/// </summary>
	const string FinishedTournament = "SCR 2020-01-01 to 2020-01-08";
	/// <summary>
	/// Same form as FinishedTournament, but its range ends far in the future, so the tournament
	/// stays running.
	/// </summary>
	const string RunningTournament = "SCR 2020-01-01 to 2100-01-01";

	/// <summary>Starts as a player who owns a car, with the record set up first.</summary>
	protected static void StartWithCar( Action<PlayerRecord> setUp )
	{
		StartGame();
		setUp( Record );
		StandInServer.GiveCar( PlayerId, "Compact1" );
		RestartGame();
	}

	/// <summary>A player whose next daily gift, six coin gifts, is due.</summary>
	protected static void StartWithGiftReady( int xpLevel = 0 )
	{
		StartWithCar( r =>
		{
			// Stored as a JSON array of gift entries; the daily gift spins over these.
			r.ReadOnlyData["DailyRewardNext"] = SixCoinGifts;
			// A past due date, so the gift is ready as soon as the game loads.
			r.ReadOnlyData["DailyRewardNextDate"] = "2020-01-01T00:00:00";
			r.Statistics["XPLevel"] = xpLevel;
		} );
	}

	/// <summary>
	/// Loads a prefab from Resources under "UI/" and lets the engine run briefly, so the new screen
	/// has set itself up before the caller reads it.
	/// </summary>
	protected static Transform Screen( string prefab )
	{
		GameObject screen = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/" + prefab ) );
		RunFor( 0.1f );
		return screen.transform;
	}

	/// <summary>The main menu with its daily gift showroom brought up.</summary>
	protected static Transform GiftScreen()
	{
		Transform menu = Screen( "MainMenu" );
		Transform gift = menu.Find( "Showroom/DailyGift" );
		// Moves the menu's showroom onto the daily gift, as a player would reach it.
		menu.GetComponent<MenuController>().m_showroomController.GoToShowroom( gift.gameObject );
		RunFor( 0.1f );
		return gift;
	}

	/// <summary>Opens the daily gift and runs until the spinner has landed on the claimed gift.</summary>
	protected static Transform OpenGift()
	{
		Transform gift = GiftScreen();
		Press( gift, "PrePurchase/OpenButton" );
		// The gift counts as opened only once PostPurchase is shown and the canvas takes input
		// again; the 15 second limit allows for the spin.
		RunUntil( () => Shown( gift, "PostPurchase" ) && gift.GetComponent<CanvasGroup>().blocksRaycasts, 15f, "gift opened" );
		return gift;
	}

	[Fact]
	public void DailyGiftIsSpunClaimedAndCollected()
	{
		StartWithGiftReady();
		DailyRewardManager gifts = Bootstrap.Instance.DailyRewardManager;
		// The past due date from StartWithGiftReady makes the gift ready at once.
		Assert.True( gifts.NextRewardReadyNow );

		Transform gift = OpenGift();
		// The sell offer is 2 gems for this gift.
		Assert.Equal( "Sell for 2 gems", TextOf( gift, "PrePurchase/SellButton/Text" ) );
		// The server already holds 500 + 100 = 600 coins once the gift is claimed, while the
		// client still shows 500 until Collect is pressed.
		Assert.Equal( 600, Record.Currencies["CN"] );
		// The claim count rises to one.
		Assert.Equal( "1", Record.ReadOnlyData["DailyRewardCount"] );
		Assert.False( gifts.NextRewardReadyNow );
		// The next gift falls due about four hours after the claim.
		Assert.InRange( gifts.TimeTillNextReward.TotalMinutes, 235, 240 );
		// The heading's number follows the third field of the gift entry, 1 here; the car gift,
		// whose third field is 5, shows "Gift Desire 5".
		Assert.Equal( "Gift Desire 1", TextOf( gift, "PostPurchase/Heading" ) );
		Assert.Equal( 500, Bootstrap.Instance.PlayfabManager.Coins );

		Press( gift, "PostPurchase/CollectButton" );
		RunFor( 1f );
		Assert.Equal( 600, Bootstrap.Instance.PlayfabManager.Coins );
	}

	[Fact]
	public void DailyGiftIsSoldForGems()
	{
		StartWithGiftReady();
		Transform gift = GiftScreen();
		Press( gift, "PrePurchase/SellButton" );
		// Selling skips the spinner, so the test waits for PostSell rather than PostPurchase.
		RunUntil( () => Shown( gift, "PostSell" ), 10f, "gift sold" );
		// The gems rise by the 2 offered, coins stay at 500, and the gift is used up just as if it
		// had been opened.
		Assert.Equal( 22, Record.Currencies["GM"] );
		Assert.Equal( 500, Record.Currencies["CN"] );
		Assert.False( Shown( gift, "SpinnerParent" ) );
		Assert.Equal( "2", TextOf( gift, "Stamp(Clone)/Amount" ) );
		Assert.False( Bootstrap.Instance.DailyRewardManager.NextRewardReadyNow );
	}

	[Fact]
	public void DailyGiftRefusedByTheServerShowsAnErrorAndLeaves()
	{
		StartWithGiftReady();
		// Puts the due date an hour ahead on the server only. The client, loaded with the past
		// date, still offers the gift, so the claim is refused.
		Record.ReadOnlyData["DailyRewardNextDate"] = DateTime.UtcNow.AddHours( 1 ).ToString( "yyyy-MM-ddTHH:mm:ss" );
		Transform gift = GiftScreen();
		Press( gift, "PrePurchase/OpenButton" );
		RunFor( 3f );
		// A refused claim shows the generic error, leaves the showroom and pays nothing.
		Assert.True( Shown( gift.root, "Messages/GenericError" ) );
		Assert.False( Shown( gift, "PostPurchase" ) );
		Assert.Equal( 500, Record.Currencies["CN"] );
		Assert.Contains( Log, l => l.Contains( "Could not find a reward" ) );
		Assert.Contains( Log, l => l.Contains( "exit showroom" ) );
	}

	[Fact]
	public void CarGiftAddsTheServersCarToTheGarage()
	{
		StartWithCar( r =>
		{
			// Every slot becomes a car entry, so the spin must land on a car.
			r.ReadOnlyData["DailyRewardNext"] = SixCoinGifts.Replace( "Coins:100:1", "Car:Compact:5" );
			r.ReadOnlyData["DailyRewardNextDate"] = "2020-01-01T00:00:00";
		} );
		// Read before opening, so the test can check that the won car takes exactly one garage
		// slot.
		int freeSlots = Bootstrap.Instance.InventoryManager.FreeSlots;
		Transform gift = OpenGift();
		Assert.Equal( "Gift Desire 5", TextOf( gift, "PostPurchase/Heading" ) );
		// The car given by StartWithCar plus the one just won.
		Assert.Equal( 2, Record.Inventory.Count( i => i.ItemId == "CAR" ) );
		Assert.Equal( freeSlots - 1, Bootstrap.Instance.InventoryManager.FreeSlots );
		Assert.Equal( "Contains a Compact car", TextOf( gift, "SpinnerParent/Spinner/Wheel/Prize(Clone)/Text" ) );

		// The won car is the only CAR item that is not the current car.
		string won = Record.Inventory.Single( i => i.ItemId == "CAR" && i.ItemInstanceId != Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID ).ItemInstanceId;
		Transform menu = gift.root;
		Press( gift, "PostPurchase/CollectButton" );
		// Collecting a car gift leaves the gift showroom for the crate sequence; the car shown
		// there must be the instance the server created.
		RunUntil( () => Shown( menu, "Showroom/CarSequence/After" ), 5f, "the car out of the crate" );
		Assert.False( Shown( menu, "Showroom/DailyGift" ) );
		Assert.Equal( won, menu.Find( "Showroom/CarSequence/CarHolder" ).GetComponentInChildren<Car>().m_carDefinition.m_playfabID );

		Button3D drive = menu.Find( "Showroom/CarSequence/After/Drive" ).GetComponent<Button3D>();
		// Button3D reacts to a down followed by an up, so both calls are needed to press Drive.
		drive.OnPointerDown( null );
		drive.OnPointerUp( null );
		RunFor( 1f );
		// Driving selects the won car on the client, on the server (SelectedCar) and for the local
		// player's car.
		Assert.Equal( won, Bootstrap.Instance.InventoryManager.CurrentCar.m_playfabID );
		Assert.Equal( won, Record.ReadOnlyData["SelectedCar"] );
		Assert.Equal( won, Car.LocalPlayerCar.m_carDefinition.m_playfabID );
		Assert.False( Shown( menu, "Showroom/CarSequence" ) );
		Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) );
	}

	[Fact]
	public void FirstGiftIsDueFiveMinutesAfterLeavingTheShowroomAndKeepsItsTime()
	{
		// No gift data is set up, so this player has not yet had a gift scheduled.
		StartWithCar();
		DailyRewardManager gifts = Bootstrap.Instance.DailyRewardManager;
		Assert.False( gifts.NextRewardReadyNow );
		// Leaving the showroom the first time schedules the first gift five minutes ahead, hence
		// the 290 to 300 second range.
		Screen( "MainMenu" ).GetComponent<MenuController>().ExitShowroom();
		DateTime due = gifts.NextRewardTime;
		Assert.InRange( gifts.TimeTillNextReward.TotalSeconds, 290, 300 );

		RestartGame();
		// After a restart the same due time is loaded, not a new five minute wait.
		Assert.Equal( due.ToString(), Bootstrap.Instance.DailyRewardManager.NextRewardTime.ToString() );
		Assert.False( Bootstrap.Instance.DailyRewardManager.NextRewardReadyNow );
	}

	[Fact]
	public void MissionComesFromReadOnlyDataCountsSmashesAndSwaps()
	{
		StartWithCar( r =>
		{
			// Mission index 0 is the smashing mission, already 5 things into its count.
			r.ReadOnlyData["Mission"] = "0";
			r.ReadOnlyData["MissionProgress"] = "5";
			r.Statistics["XPLevel"] = 1;
		} );
		MissionManager missions = Bootstrap.Instance.MissionManager;
		Assert.Equal( "Smash", missions.CurrentMission.Key );
		missions.Smash( "Barrel" );
		missions.Smash( "Cone" );
		// Each smash adds one: 5 + 2 = 7. The target is 20, so the text reads 13 to go.
		Assert.Equal( 7f, missions.Progress );
		Assert.Equal( "Smash 20 things: 13 to go", missions.CurrentMission.Localisation );

		bool? swapped = null;
		// Swapping through MissionManager answers false and leaves the stored mission at 0.
		missions.SwapMission( ok => swapped = ok );
		RunUntil( () => swapped != null, 2f, "swap answered" );
		Assert.False( swapped );
		Assert.Equal( "0", Record.ReadOnlyData["Mission"] );

		swapped = null;
		// Asking PlayfabManager directly makes the server pick a new mission. Progress restarts at
		// 0, and a barrel smash no longer counts toward it.
		Bootstrap.Instance.PlayfabManager.SwapMission( ok => swapped = ok );
		RunUntil( () => swapped != null, 2f, "server swap answered" );
		Assert.True( swapped );
		Assert.NotEqual( 0, missions.CurrentMissionIndex );
		Assert.Equal( Record.ReadOnlyData["Mission"], missions.CurrentMissionIndex.ToString() );
		Assert.Equal( 0f, missions.Progress );
		missions.Smash( "Barrel" );
		Assert.Equal( 0f, missions.Progress );
	}

	[Fact]
	public void CappedMissionsWaitForAnAdOrTheServer()
	{
		StartWithCar( r =>
		{
			// A cap of 5 with the mission time set to now puts the player under the cap for about
			// the next day.
			r.ReadOnlyData["MissionCap"] = "5";
			r.ReadOnlyData["MissionTime"] = DateTime.UtcNow.ToString( "yyyy-MM-ddTHH:mm:ss" );
			r.Statistics["XPLevel"] = 1;
		} );
		MissionManager missions = Bootstrap.Instance.MissionManager;
		Assert.True( missions.IsCapped );
		Assert.Null( missions.CurrentMission );
		// The cap lifts about 24 hours after MissionTime.
		Assert.InRange( missions.TimeTillUncap.TotalHours, 23.9, 24 );

		bool? renewed = null;
		// Through MissionManager the renewal answers false and the cap stays.
		missions.NextMissionCapped( ok => renewed = ok );
		RunUntil( () => renewed != null, 2f, "ad answered" );
		Assert.False( renewed );
		Assert.True( missions.IsCapped );

		renewed = null;
		// Asking the server directly lifts the cap and lowers MissionCap from 5 to 4.
		Bootstrap.Instance.PlayfabManager.NextMissionCapped( ok => renewed = ok );
		RunUntil( () => renewed != null, 2f, "server answered" );
		Assert.True( renewed );
		Assert.False( missions.IsCapped );
		Assert.Equal( "4", Record.ReadOnlyData["MissionCap"] );
	}

	[Fact]
	public void FinishedTournamentPrizeIsCollectedOnce()
	{
		StartWithCar( r =>
		{
			// A score of 700 in the finished tournament leaves a prize waiting to be collected.
			r.Statistics[FinishedTournament] = 700;
			r.Statistics["XPLevel"] = 3;
		} );
		TimedEventsManager events = Bootstrap.Instance.TimedEventsManager;
		// The pending prize is found by a check that needs a few frames after load.
		RunUntil( () => events.PendingReward != null, 2f, "prize check" );
		Assert.Equal( "Ended", events.PendingReward.TimeString() );

		Transform screen = Screen( "MainMenu" );
		RunFor( 0.1f );
		Assert.True( Shown( screen, "Messages/RewardPopup" ) );
		Assert.Equal( "#1", TextOf( screen, "Messages/RewardPopup/Rank" ) );
		Assert.Equal( "700", TextOf( screen, "Messages/RewardPopup/Score" ) );
		// Rank 1 earns 1,000 coins, shown with a thousands separator.
		Assert.Equal( "1,000", TextOf( screen, "Messages/RewardPopup/Prize/Card/Coins/Amount" ) );

		Button3D collect = screen.Find( "Messages/RewardPopup/CollectButton" ).GetComponent<Button3D>();
		collect.OnPointerDown( null );
		collect.OnPointerUp( null );
		RunFor( 1f );
		// Collecting adds the 1,000 to the 500 start: 1,500 on the server and on the client. The
		// popup then makes way for the event popup.
		Assert.Equal( 1500, Record.Currencies["CN"] );
		Assert.Equal( 70, Record.Currencies["GM"] );
		Assert.Equal( 1500, Bootstrap.Instance.PlayfabManager.Coins );
		Assert.Null( events.PendingReward );
		Assert.False( Shown( screen, "Messages/RewardPopup" ) );
		Assert.True( Shown( screen, "Messages/EventPopup" ) );

		// After a restart no prize is pending, so it cannot be collected twice.
		RestartGame();
		RunFor( 1f );
		Assert.Null( Bootstrap.Instance.TimedEventsManager.PendingReward );
	}

	[Fact]
	public void RefusedPrizeShowsAnErrorAndStaysPending()
	{
		StartWithCar( r => r.Statistics[FinishedTournament] = 700 );
		TimedEventsManager events = Bootstrap.Instance.TimedEventsManager;
		RunUntil( () => events.PendingReward != null, 2f, "prize check" );
		// Marks the prize as already rewarded on the server after the client found it, so the
		// collect call is refused.
		Record.ReadOnlyData[FinishedTournament] = "Rewarded";

		Transform screen = Screen( "MainMenu" );
		screen.Find( "Messages/RewardPopup" ).GetComponent<UICollectEventPrize>().CollectReward();
		RunFor( 1f );
		Assert.True( Shown( screen, "Messages/GenericError" ) );
		// After a refusal the Collect button is usable again, no coins are paid and the prize
		// stays pending.
		Assert.False( screen.Find( "Messages/RewardPopup/CollectButton" ).GetComponent<Button3D>().isDisabled );
		Assert.Equal( 500, Record.Currencies["CN"] );
		Assert.NotNull( events.PendingReward );
	}

	[Fact]
	public void RunningTournamentShowsLeaderboardTimeAndPrizes()
	{
		StartWithCar( r => r.Statistics[RunningTournament] = 300 );
		Transform screen = Screen( "MainMenu" );
		// The leaderboard loads when its panel is made active.
		screen.Find( "Wall/Leaderboard" ).gameObject.SetActive( true );
		RunFor( 0.5f );
		TimedEventsManager.EventFromServer current = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
		Assert.True( current.IsLeaderboardLoaded );
		Assert.Equal( 1, current.MyLeaderboardPosition );
		Assert.Equal( "#1", TextOf( screen, "Wall/Leaderboard/MyRank" ) );
		Assert.Equal( "300", TextOf( screen, "Wall/Leaderboard/MyScore" ) );
		Assert.Equal( "Score Tournament", TextOf( screen, "Wall/Leaderboard/Title" ) );
		Assert.StartsWith( "Ends in ", TextOf( screen, "Wall/Leaderboard/Time" ) );
		Assert.Matches( @"^Ends in \d+d \d+h \d\dm \d\ds$", current.TimeString() );
		Assert.Equal( 1000, current.RewardIfEndedNow.m_coinReward );
		Transform rows = screen.Find( "Wall/Leaderboard/Board/Top" );
		// Row 0 of Top is skipped; row 1 holds the first entry, this player's 300.
		Assert.Equal( "300", rows.GetChild( 1 ).Find( "Score" ).GetComponent<Text>().text );
	}

	/// <summary>
	/// Builds TimedEvents title data holding one "Gem Rush" event that runs from startDays to
	/// endDays from now and sets DailyGems to 8 while running.
	/// </summary>
	static string GemRush( double startDays, double endDays )
	{
		Func<double, string> date = days => DateTime.UtcNow.AddDays( days ).ToString( "yyyy-MM-ddTHH:mm:ss" );
		return "[{\"startDate\":\"" + date( startDays ) + "\",\"endDate\":\"" + date( endDays ) + "\",\"title\":{\"English\":\"Gem Rush\"},"
			+ "\"desc\":{\"English\":\"More gems\"},\"image\":\"\",\"color\":\"00FF88\",\"gameChanges\":{\"DailyGems\":8}}]";
	}

	[Fact]
	public void GemRushRaisesTheDailyGemCapOnlyWhileRunning()
	{
		// Starts 1.5 days ahead, which is 36 hours, so after a few seconds the countdown reads 1
		// day 11h 59m.
		StandInServer.TitleDataChanges["TimedEvents"] = GemRush( 1.5, 3 );
		StartGame();
		PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;
		TimedEventsManager events = Bootstrap.Instance.TimedEventsManager;
		Assert.False( events.CurrentEvent.IsActive );
		Assert.Matches( @"^Starts in 1 day 11h 59m \d\ds$", events.CurrentEvent.TimeString() );
		// While the event has not started, the usual cap of 5 daily gems holds.
		Assert.Equal( 5, playfab.MaxDailyGems );

		StandInServer.TitleDataChanges["TimedEvents"] = GemRush( -1, 0.5 );
		// The new title data only takes effect once it is fetched again.
		playfab.RequestTitleData();
		RunUntil( () => events.CurrentEvent.IsActive, 2f, "running gem rush" );
		Assert.Equal( 8, playfab.MaxDailyGems );
		// Ends half a day from now, so just under 12 hours remain. Under a day, the time shows as
		// hh:mm:ss.
		Assert.Matches( @"^Ends in 11:59:\d\d$", events.CurrentEvent.TimeString() );
		Assert.False( events.CurrentEvent.IsTournament );
	}

	[Fact]
	public void ComboStreakIsSavedAndSent()
	{
		StartWithCar();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu scene" );
		Bootstrap.Instance.PhotonManager.JoinGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "game", 5f, "game scene" );
		UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "Game/Game" ) );
		RunUntil( () => Game.Instance != null, 5f, "game" );

		ComboManager combos = Bootstrap.Instance.ComboManager;
		// Smashes of ids 1 to 4 and a repeat of 4 do not complete a combo, so nothing is saved.
		for ( int id = 1; id <= 4; id++ )
		{
			combos.AddCombo( "smashable", id );
		}
		combos.AddCombo( "smashable", 4 );
		RunFor( 0.1f );
		Assert.Equal( "", PlayerPrefs.GetString( ComboManager.COMBO_SAVE_KEY ) );
		// The fifth distinct id completes the S5 combo. It is written to PlayerPrefs at once and
		// reaches the server's Combo user data a moment later.
		combos.AddCombo( "smashable", 5 );
		Assert.Equal( "S5", PlayerPrefs.GetString( ComboManager.COMBO_SAVE_KEY ) );
		RunFor( 0.1f );
		Assert.Equal( "S5", Record.UserData["Combo"] );
	}

	[Fact]
	public void SmashEventsListTheCombosFoundBefore()
	{
		// Two combos found out of the five smash events, so the ratio is 2 / 5 = 0.4.
		StartWithCar( r => r.UserData["Combo"] = "S5,P100" );
		RestartGame();
		Transform screen = Screen( "SmashEvents" );
		Assert.Equal( "Smash Events: 2/5", TextOf( screen, "Heading" ) );
		Assert.Equal( 0.4f, screen.GetComponent<UIProgressSmashEvents>().m_completionRatio );
	}

	[Fact]
	public void InterstitialsWaitForLevelAndGamesAndRewardedVideoHasNoAd()
	{
		StartWithCar( r => r.Statistics["XPLevel"] = 2 );
		AdManager ads = Bootstrap.Instance.AdManager;
		// At level 2, three played games must pass before an interstitial is wanted, and it is
		// wanted only when true is passed.
		for ( int game = 0; game < 3; game++ )
		{
			Assert.False( ads.WantInterstitial( true ) );
			ads.PlayGameForInterstitial();
		}
		Assert.True( ads.WantInterstitial( true ) );
		Assert.False( ads.WantInterstitial( false ) );

		// No ad is loaded here, so neither the interstitial nor the rewarded video is available,
		// and the video answers false.
		ads.LoadIntersitial();
		RunFor( 0.1f );
		Assert.False( ads.InterstitialReady );
		Assert.False( ads.IsRewardedAdAvailable( "Shop" ) );
		bool? watched = null;
		ads.ShowRewardedVideoAd( "Shop", ok => watched = ok );
		RunUntil( () => watched != null, 1f, "ad answered" );
		Assert.False( watched );
	}

	[Fact]
	public void NotificationsAreAskedScheduledAndTurnedOff()
	{
		// Level 5, so the notification question appears once the gift is collected and the event
		// popup closed.
		StartWithGiftReady( 5 );
		NotificationManager notifications = Bootstrap.Instance.NotificationManager;
		Transform gift = OpenGift();
		Press( gift, "PostPurchase/CollectButton" );
		Press( gift.root, "Messages/EventPopup/Close" );
		Assert.True( Shown( gift.root, "Messages/NotificationAsk" ) );
		Press( gift.root, "Messages/NotificationAsk/Button" );
		Assert.Equal( NotificationManager.NotificationAskedState.AskedWant, notifications.AskedState );
		Assert.False( Shown( gift.root, "Messages/NotificationAsk" ) );

		Press( gift, "PostPurchase/NotifyButton" );
		// Notification id 1 is the daily gift one, due when the next gift is, about four hours
		// ahead.
		var giftNote = AndroidLocalNotification.Sent.Single( n => n.id == 1 );
		Assert.Equal( "Your daily gift is ready!", giftNote.message );
		Assert.InRange( giftNote.delaySeconds, 235 * 60, 240 * 60 );

		Transform events = gift.root;
		events.Find( "Wall/Leaderboard" ).gameObject.SetActive( true );
		// Leaving the leaderboard schedules notification id 3 for the end of the tournament.
		Press( events, "Wall/Leaderboard/BackButton" );
		Assert.Contains( AndroidLocalNotification.Sent, n => n.id == 3 && n.message == "The tournament is over. Come and see how you did!" );

		AndroidLocalNotification.Sent.Clear();
		// Declining clears the stored push token and schedules no more notifications.
		events.Find( "Messages/NotificationAsk" ).GetComponent<UIEventNotification>().AskDontWant();
		RunFor( 0.1f );
		Assert.Equal( NotificationManager.NotificationAskedState.AskedDoesntWant, notifications.AskedState );
		Assert.Equal( "0000000000000", Record.PushToken );
		Assert.Empty( AndroidLocalNotification.Sent );
	}
}
