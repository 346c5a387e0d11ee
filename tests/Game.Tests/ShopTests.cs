using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
	/// <summary>
	/// Null until OpenShop, and every path helper searches it.
	/// </summary>
	GameObject m_shop;

	/// <summary>
	/// Read through Bootstrap.Instance on each use rather than kept.
	/// </summary>
	static PlayfabManager Playfab { get { return Bootstrap.Instance.PlayfabManager; } }

	/// <summary>Starts as an owner of the given number of cars in the main menu and turns it to the shop.</summary>
	void OpenShop( int cars = 1 )
	{
		StartGame();
		// Each pass grants one Compact1; with 3 the crate test expects the garage to be full.
		for ( int i = 0; i < cars; i++ ) StandInServer.GiveCar( PlayerId, "Compact1" );
		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 10f, "main menu" );
		m_shop = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		// Frames let the menu set itself up, then the shop button turns the wall and 1 s lets that
		// finish.
		RunFor( 0.5f );
		Press( "Wall/Home/Shop" );
		RunFor( 1f );
	}

	GameObject Find( string path ) { return m_shop.transform.Find( path ).gameObject; }
	T Find<T>( string path ) where T : Component { return Find( path ).GetComponent<T>(); }
	string TextOf( string path ) { return TextOf( m_shop.transform, path ); }
	bool Shown( string path ) { return Shown( m_shop.transform, path ); }
	void Press( string path ) { Press( m_shop.transform, path ); }

	/// <summary>Changes the player's server record and has the client read it again, as the menu does.</summary>
	void ChangeOnServer( Action<PlayerRecord> change )
	{
		// The record changes at once on the server, but the client sees it only after
		// RequestUserData answers, hence the half second.
		change( Record );
		Playfab.RequestUserData();
		RunFor( 0.5f );
	}

	void ShowCanvas( string path )
	{
		// Switches the wall to the canvas under the path and allows 1 s for the move.
		WallController.instance.GoToWallByMenu( Find<CanvasController>( path ) );
		RunFor( 1f );
	}

	[Fact]
	public void CarCrateBoughtInTheShopUnlocksTheNextCategory()
	{
		OpenShop();
		Assert.False( Shown( "Wall/Shop/Compact/Lock" ) );
		Assert.True( Shown( "Wall/Shop/Sedan/Lock" ) );
		Assert.True( Find<Button3D>( "Wall/Shop/Sedan" ).isDisabled );
		// With one car owned, Sedan shows "1 to go" and a bar at 0.5; once the crate adds a second
		// car the bar reads 1.
		Assert.Equal( "1 to go", TextOf( "Wall/Shop/Sedan/Locked/ProgressText" ) );
		Assert.Equal( 0.5f, Find<Image>( "Wall/Shop/Sedan/Locked/ProgressBar" ).fillAmount );
		Assert.Equal( 0f, Find<Image>( "Wall/Shop/Utility/Locked/ProgressBar" ).fillAmount );
		Assert.Equal( "Complete 25 missions to unlock", TextOf( "Wall/Shop/Race/Locked/UnlockText" ) );

		UICarSequence crate = Find<UICarSequence>( "Showroom/CarSequence" );
		Find<UIShowroomController>( "Showroom" ).GoToShowroom( crate.gameObject );
		// The crate costs 500, which a fresh player holds in CN, so one buy leaves 0 on server and
		// client, and a second shows a shortfall of 500 (500 − 0).
		crate.SetUpScreen( Resources.Load<CarCategoryProperties>( "Shop/Categories/Compact" ) );
		Assert.Equal( "500", TextOf( "Showroom/CarSequence/Menu/Price" ) );
		Press( "Showroom/CarSequence/Menu/Buy" );
		RunUntil( () => Shown( "Showroom/CarSequence/After" ), 5f, "the car out of the crate" );
		Assert.Equal( 0, Record.Currencies["CN"] );
		Assert.Equal( 0, Playfab.Coins );
		Assert.Equal( 2, Record.Inventory.Count( i => i.ItemId == "CAR" ) );
		// This key is set when the buy earns the Sedan unlock and is gone once Continue has shown
		// the spotlight and broken the padlock.
		Assert.Equal( 1, PlayerPrefs.GetInt( "UnlockCat_CHESTCARSedanV3" ) );

		Press( "Showroom/CarSequence/After/Again" );
		Press( "Showroom/CarSequence/Menu/Buy" );
		Assert.True( Shown( "Messages/NotEnoughCoins" ) );
		Assert.Equal( "500", TextOf( "Messages/NotEnoughCoins/Shortfall" ) );
		Press( "Messages/NotEnoughCoins/Button" );

		Press( "Showroom/CarSequence/After/Continue" );
		RunFor( 1f );
		Assert.True( Shown( "Wall/Shop/Spotlight" ) );
		RunUntil( () => !Shown( "Wall/Shop/Sedan/Lock" ), 10f, "the padlock broken" );
		RunFor( 2f );
		Assert.False( Find<Button3D>( "Wall/Shop/Sedan" ).isDisabled );
		Assert.Equal( 1f, Find<Image>( "Wall/Shop/Sedan/Locked/ProgressBar" ).fillAmount );
		Assert.False( PlayerPrefs.HasKey( "UnlockCat_CHESTCARSedanV3" ) );
		Assert.False( Shown( "Wall/Shop/Spotlight" ) );
	}

	[Fact]
	public void CrateRefusedWithTheGarageFull()
	{
		OpenShop( 3 );
		UICarSequence crate = Find<UICarSequence>( "Showroom/CarSequence" );
		Find<UIShowroomController>( "Showroom" ).GoToShowroom( crate.gameObject );
		crate.SetUpScreen( Resources.Load<CarCategoryProperties>( "Shop/Categories/Compact" ) );
		// With three cars the buy is refused before any charge: half a second later CN is still
		// 500 and the count still 3.
		Press( "Showroom/CarSequence/Menu/Buy" );
		Assert.True( Shown( "Messages/NoSlots" ) );
		RunFor( 0.5f );
		Assert.Equal( 500, Record.Currencies["CN"] );
		Assert.Equal( 3, Record.Inventory.Count( i => i.ItemId == "CAR" ) );
	}

	[Fact]
	public void PurchaseContainerPaysAndGrantsOneContent()
	{
		OpenShop();
		string item = null;
		bool? ok = null;
		// The callback gets the granted item and success; the first call pays 500 and grants one
		// of two Compact cars, and the second, with 0 left, reports failure with an empty item and
		// takes nothing.
		Playfab.PurchaseContainer( "CHESTCARCompactV3", ( i, s ) => { item = i; ok = s; } );
		RunUntil( () => ok != null );
		Assert.True( ok );
		Assert.Contains( item, new[] { "CAR_Compact1", "CAR_Compact2" } );
		Assert.Contains( Record.Inventory, i => i.ItemId == item );
		Assert.Equal( 0, Playfab.Coins );

		ok = null;
		Playfab.PurchaseContainer( "CHESTCARCompactV3", ( i, s ) => { item = i; ok = s; } );
		RunUntil( () => ok != null );
		Assert.False( ok );
		Assert.Equal( string.Empty, item );
		Assert.Equal( 0, Record.Currencies["CN"] );
	}

	[Fact]
	public void CoinPackBoughtWithGemsOrTheShortfallShown()
	{
		OpenShop();
		UICurrencySequence packs = Find<UICurrencySequence>( "Showroom/CurrencySequence" );
		Find<UIShowroomController>( "Showroom" ).GoToShowroom( packs.gameObject );
		// Pack 0 costs 10 GM for 500 CN: GM goes from 20 to 10 and CN from 500 to 1000, with one
		// stamp showing 500.
		packs.SetUpScreen( 0 );
		Assert.Equal( "10", TextOf( "Showroom/CurrencySequence/Menu/Price" ) );
		Press( "Showroom/CurrencySequence/Menu/Buy" );
		RunUntil( () => Record.Currencies["GM"] == 10, 5f, "gems paid" );
		Assert.Equal( 1000, Record.Currencies["CN"] );
		RunUntil( () => m_shop.GetComponentsInChildren<UIRewardStamp>().Length == 1, 5f, "the stamp" );
		Assert.Equal( "500", m_shop.GetComponentInChildren<UIRewardStamp>().GetComponentInChildren<Text>().text );
		Assert.Equal( 1000, Playfab.Coins );
		Assert.Equal( 10, Playfab.Gems );
		RunUntil( () => !Shown( "Showroom/CurrencySequence" ), 5f, "back from the showroom" );

		Find<UIShowroomController>( "Showroom" ).GoToShowroom( packs.gameObject );
		packs.SetUpScreen( 1 );
		Press( "Showroom/CurrencySequence/Menu/Buy" );
		// Pack 1 with 10 GM held shows a shortfall of 40, and after a second the server's GM is
		// unchanged.
		Assert.True( Shown( "Messages/NotEnoughGems" ) );
		Assert.Equal( "40", TextOf( "Messages/NotEnoughGems/Shortfall" ) );
		RunFor( 1f );
		Assert.Equal( 10, Record.Currencies["GM"] );
	}

	[Fact]
	public void RealMoneyPurchaseIsUnpaidAndGrantsNothing()
	{
		OpenShop();
		Assert.Equal( "$0.99", TextOf( "Wall/Shop/GemsSmall/Price" ) );
		// In the test environment a real-money buy shows the swirl, then "Purchase Failed"; the
		// starter pack also grants nothing, leaving 20 GM and one car.
		Press( "Wall/Shop/GemsSmall" );
		Assert.True( Shown( "Messages/LoadingSwirl" ) );
		RunFor( 0.5f );
		Assert.False( Shown( "Messages/LoadingSwirl" ) );
		Assert.Equal( "Purchase Failed", TextOf( "Messages/Generic/Body" ) );
		Press( "Messages/Generic/Button" );

		ShowCanvas( "Wall/StarterPack" );
		Press( "Wall/StarterPack/Buy" );
		RunFor( 0.5f );
		Assert.True( Shown( "Messages/Generic" ) );
		Assert.Equal( 20, Record.Currencies["GM"] );
		Assert.Equal( 20, Playfab.Gems );
		Assert.Equal( 1, Record.Inventory.Count( i => i.ItemId == "CAR" ) );

		Assert.False( Playfab.IsVip );
		// A VipExpiry 30 days ahead in read-only data makes the client VIP once it rereads, and
		// the Compact crate's shown price drops from 500 to 200 with the tag shown.
		ChangeOnServer( r => r.ReadOnlyData["VipExpiry"] = DateTime.UtcNow.AddDays( 30 ).ToString( "yyyy-MM-ddTHH:mm:ss" ) );
		Assert.True( Playfab.IsVip );
		ShowCanvas( "Wall/Shop" );
		Assert.True( Shown( "Wall/Shop/VipTag/Tag" ) );
		Assert.Equal( "200", TextOf( "Wall/Shop/Compact/Price" ) );
	}

	[Fact]
	public void HeadStartsTakeCoinsAndWaitForTheNextMatch()
	{
		OpenShop();
		ShowCanvas( "Wall/HeadStart" );
		Assert.Equal( "150", TextOf( "Wall/HeadStart/Weapon/PriceTag/Price" ) );
		Assert.StartsWith( "Start with ", TextOf( "Wall/HeadStart/Weapon/Heading" ) );
		// The three head starts cost 450 together, weapon 150 of it, so 500 − 450 leaves 50 coins.
		Press( "Wall/HeadStart/Tokens" );
		Press( "Wall/HeadStart/Weapon" );
		Press( "Wall/HeadStart/Shield" );
		Assert.Equal( 50, Playfab.Coins );
		Assert.True( Shown( "Wall/HeadStart/Shield/Tick" ) );
		Assert.Equal( "Head starts: 3", TextOf( "Wall/HeadStart/Total" ) );
		string[] sent = Playfab.GetHeadStartString();
		// Index 3 is only checked against four accepted values, the rest exactly.
		Assert.Equal( new[] { "Tokens", "0", "Weapon", "Shield", "0" }, sent.Where( ( x, i ) => i != 3 ) );
		Assert.Contains( sent[3], new[] { "675734480", "1953399378", "1653779300", "2770249735" } );
		Assert.True( Playfab.HeadStartHaveShield );

		// Leaving and returning keeps the bought state: Tokens is disabled and unticked while
		// Shield stays ticked.
		ShowCanvas( "Wall/Shop" );
		ShowCanvas( "Wall/HeadStart" );
		Assert.True( Find<Button3D>( "Wall/HeadStart/Tokens" ).isDisabled );
		Assert.False( Shown( "Wall/HeadStart/Tokens/Tick" ) );
		Assert.True( Shown( "Wall/HeadStart/Shield/Tick" ) );
	}

	[Fact]
	public void SharingTheCarPaysCoinsOnceADay()
	{
		OpenShop();
		UIShowroomController showroom = Find<UIShowroomController>( "Showroom" );
		showroom.GoToShowroom( Find( "Showroom/ShareCar" ) );
		RunFor( 0.1f );
		Assert.NotNull( Find( "Showroom/ShareCar/CarHolder" ).GetComponentInChildren<Car>() );
		Assert.Equal( "Common", TextOf( "Showroom/ShareCar/Card/Rarity" ) );
		Assert.True( Shown( "Showroom/ShareCar/Buttons/Share/Reward" ) );
		// The first share pays 150, taking CN from 500 to 650; the buttons hide while sharing and
		// come back within half a second.
		Assert.Equal( "+150", TextOf( "Showroom/ShareCar/Buttons/Share/Reward/Amount" ) );
		Press( "Showroom/ShareCar/Buttons/Share" );
		Assert.False( Shown( "Showroom/ShareCar/Buttons" ) );
		RunFor( 0.5f );
		Assert.True( Shown( "Showroom/ShareCar/Buttons" ) );
		Assert.Equal( "Check out my car!", EasyMobile.MobileNativeShare.LastShareMessage );
		Assert.Equal( 650, Record.Currencies["CN"] );
		Assert.Equal( 650, Playfab.Coins );
		Assert.False( Playfab.WillGetCoinsForSharing );

		// A second share the same day pays nothing, matching WillGetCoinsForSharing being false.
		Press( "Showroom/ShareCar/Buttons/Share" );
		RunFor( 0.5f );
		Assert.Equal( 650, Record.Currencies["CN"] );
		Assert.Equal( 650, Playfab.Coins );

		showroom.GoToShowroom( Find( "Showroom/ShareGarage" ) );
		// The garage share shows the logo only while sharing and pays no coins.
		Assert.False( Shown( "Showroom/ShareGarage/Logo" ) );
		Press( "Showroom/ShareGarage/Buttons/Share" );
		Assert.True( Shown( "Showroom/ShareGarage/Logo" ) );
		RunFor( 0.5f );
		Assert.False( Shown( "Showroom/ShareGarage/Logo" ) );
		Assert.Equal( "Check out my garage!", EasyMobile.MobileNativeShare.LastShareMessage );
		Assert.Equal( 650, Record.Currencies["CN"] );
	}

	[Fact]
	public void LevelRewardUnlocksOnceThenStarterPackOrLevelUp()
	{
		OpenShop();
		ShowCanvas( "Wall/HeadStart" );
		Assert.True( Shown( "Wall/HeadStart/LevelLock/Locked" ) );
		Assert.False( Shown( "Wall/HeadStart/LevelLock/Unlocked" ) );
		Assert.Equal( "3", TextOf( "Wall/HeadStart/LevelLock/Level" ) );

		// Reaching the level 3 lock's level on the server and checking again moves the wall to the
		// starter pack, stores StarterPackSeen 3 and an availability time later than now.
		ChangeOnServer( r => r.Statistics["XPLevel"] = 3 );
		UICheckForLevel levelLock = Find<UICheckForLevel>( "Wall/HeadStart/LevelLock" );
		levelLock.CheckAgain();
		RunFor( 1f );
		Assert.Same( Find<CanvasController>( "Wall/StarterPack" ), WallController.instance.m_currentCanvas );
		Assert.True( Shown( "Wall/StarterPack" ) );
		Assert.Equal( 3, PlayerPrefs.GetInt( "StarterPackSeen" ) );
		Assert.True( DateTime.Parse( PlayerPrefs.GetString( "StarterPackAvailable" ) ) > DateTime.UtcNow );

		ShowCanvas( "Wall/HeadStart" );
		// On return, a blocker covers the still locked state for about 3.5 s until Unlocked shows
		// and "HeadStartsseq" is "Seen"; later visits show Unlocked at once.
		Assert.True( Shown( "Wall/HeadStart/LevelLock/Locked" ) );
		Assert.True( Shown( "Wall/HeadStart/LevelLock/Blocker" ) );
		RunFor( 3.5f );
		Assert.True( Shown( "Wall/HeadStart/LevelLock/Unlocked" ) );
		Assert.False( Shown( "Wall/HeadStart/LevelLock/Blocker" ) );
		Assert.Equal( "Seen", PlayerPrefs.GetString( "HeadStartsseq" ) );
		ShowCanvas( "Wall/Shop" );
		ShowCanvas( "Wall/HeadStart" );
		Assert.False( Shown( "Wall/HeadStart/LevelLock/Blocker" ) );
		Assert.True( Shown( "Wall/HeadStart/LevelLock/Unlocked" ) );

		Press( "Messages/News/Button" );
		// From level 3, 600 XP gives level 4, and checking again shows the level-up message over
		// the blank showroom.
		Playfab.AddXP( 600 );
		Assert.Equal( 4, Playfab.XPLevel );
		levelLock.CheckAgain();
		Assert.True( Shown( "Messages/LevelUp" ) );
		Assert.True( Shown( "Showroom/Blank" ) );
	}

	[Fact]
	public void EachLevelGainedShowsOneLevelUpThenTheStarterPack()
	{
		OpenShop();
		// From level 1, 600 XP gains levels; after leaving the showroom, the test expects exactly
		// two level-up messages, each dismissed with a second run, then the starter pack with
		// StarterPackSeen 3.
		ChangeOnServer( r => r.Statistics["XPLevel"] = 1 );
		Press( "Messages/News/Button" );
		Playfab.AddXP( 600 );
		m_shop.GetComponent<MenuController>().ExitShowroom();
		for ( int shown = 0; shown < 2; shown++ )
		{
			Assert.True( Shown( "Messages/LevelUp" ) );
			Press( "Messages/LevelUp/Button" );
			RunFor( 1f );
		}
		Assert.False( Shown( "Messages/LevelUp" ) );
		Assert.Same( Find<CanvasController>( "Wall/StarterPack" ), WallController.instance.m_currentCanvas );
		Assert.Equal( 3, PlayerPrefs.GetInt( "StarterPackSeen" ) );
	}
}
