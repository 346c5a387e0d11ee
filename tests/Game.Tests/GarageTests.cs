/*
 * End-to-end tests of the garage, the perks screen, slot buying, scrapping and the profile. Each
 * test sets up the player's record, restarts into the main menu, drives buttons or manager calls,
 * then checks that the record, Bootstrap's InventoryManager and the local car agree. OpenGarage
 * makes the record changes before RestartGame, so the next load picks them up. Call turns a
 * callback method into a waited bool? result. Many tests restart again at the end to prove the
 * change was stored and not only shown.
 */
using System;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GarageTests : GameTest
{
	/// <summary>A named player who owns the cars (with the record set up further), in the main
	/// menu turned to the garage.</summary>
	static GameObject OpenGarage( Action<PlayerRecord> setUp, params string[] models )
	{
		StartGame();
		Record.DisplayName = "Tester";
		PlayerPrefs.SetInt( "News_welcome", 1 );
		// Cars are given before setUp runs, so a setUp that calls RecordCar finds the car. The
		// record is saved before the restart so that the new session loads it.
		foreach ( string model in models ) StandInServer.GiveCar( PlayerId, model );
		setUp?.Invoke( Record );
		StandInServer.Save();
		RestartGame();
		RunUntil( () => SceneManager.GetActiveScene().name == "mainMenu", 5f, "main menu" );
		GameObject garage = UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/MainMenu" ) );
		RunFor( 0.5f );
		Press( garage.transform, "Wall/Home/Garage" );
		RunFor( 0.5f );
		return garage;
	}


	/// <summary>
	/// Single throws unless exactly one CAR item's Body starts with the model, so
	/// "Compact1,0,0,S,G" matches "Compact1". Owning two of the same model would break these
	/// lookups.
	/// </summary>
	static ItemInstance RecordCar( string model ) { return Record.Inventory.Single( i => i.ItemId == "CAR" && i.CustomData["Body"].StartsWith( model ) ); }

	static InventoryManager Inventory { get { return Bootstrap.Instance.InventoryManager; } }

	/// <summary>
	/// result stays null until the callback fires. Frames keep running until then, for up to 5
	/// seconds, so the caller gets the callback's true or false.
	/// </summary>
	static bool? Call( Action<Action<bool>> call )
	{
		bool? result = null;
		call( ok => result = ok );
		RunUntil( () => result != null, 5f, "server answer" );
		return result;
	}

	[Fact]
	public void SwitchCarSelectsItOnTheServer()
	{
		GameObject garage = OpenGarage( null, "Compact1", "Sedan1" );
		CarInstanceDefinition sedan = Inventory.CarList.Single( c => c.m_carMakeAndModel.name == "Sedan1" );

		garage.GetComponentInChildren<UISwitchCars>().SwitchCar( sedan );
		RunFor( 0.1f );
		// The same car is switched to a second time, and the end state must be unchanged by the
		// repeat.
		garage.GetComponentInChildren<UISwitchCars>().SwitchCar( sedan );
		RunFor( 1f );

		Assert.Same( sedan, Inventory.CurrentCar );
		Assert.Same( sedan, Car.LocalPlayerCar.m_carDefinition );
		Assert.Equal( sedan.m_playfabID, Record.ReadOnlyData["SelectedCar"] );
		RestartGame();
		// IDs are compared rather than references, because the restarted session loads its car
		// list again.
		Assert.Equal( sedan.m_playfabID, Inventory.CurrentCar.m_playfabID );
	}

	[Fact]
	public void EquippedPartsAreStoredWithTheCar()
	{
		// Each item's instance ID is set equal to its item ID.
		GameObject garage = OpenGarage( r => r.Inventory.AddRange( new[] { "Wheel 2", "Aerial 1", "Decal1", "Horn1" }.Select( id => new ItemInstance { ItemId = id, ItemInstanceId = id } ) ), "Compact1" );

		foreach ( string item in new[] { "Wheel 2", "Aerial 1", "Decal1", "Horn1" } )
			garage.transform.Find( "Wall/Garage/" + item ).GetComponent<Button>().Press();
		RunFor( 0.5f );
		// Custom is a comma list, and fields 1, 2, 3 and 8 are kept in order. With
		// "0,1,1,1,0,0,0,0,1" this gives four "1"s. The test expects all four fields set by the
		// presses.
		Assert.Equal( new[] { "1", "1", "1", "1" }, RecordCar( "Compact1" ).CustomData["Custom"].Split( ',' ).Where( ( v, i ) => i == 1 || i == 2 || i == 3 || i == 8 ) );

		garage.transform.Find( "Wall/Garage/No Aerial" ).GetComponent<Button>().Press();
		RunFor( 0.5f );
		// Field 2 goes to -1 when no aerial is chosen, and after the restart this shows up as
		// m_aerial.
		Assert.Equal( "-1", RecordCar( "Compact1" ).CustomData["Custom"].Split( ',' )[2] );
		RestartGame();
		Assert.Equal( 1, Inventory.CurrentCar.m_wheels );
		Assert.Equal( -1, Inventory.CurrentCar.m_aerial );
	}

	[Fact]
	public void TuneUpRaisesRarityAndAddsAPerkUntilCoinsRunOut()
	{
		GameObject garage = OpenGarage( null, "Compact1" );
		UIShowroomController showrooms = garage.GetComponentInChildren<UIShowroomController>();
		GameObject showroom = garage.transform.Find( "Showroom/TuneUp" ).gameObject;
		showrooms.GoToShowroom( showroom );
		RunFor( 0.5f );

		showroom.GetComponent<UITuneUpShowroom>().TuneUp();
		// The showroom deactivating marks the end of the tune-up sequence, which may take up to 15
		// seconds.
		RunUntil( () => !showroom.activeSelf, 15f, "tune-up sequence" );

		ItemInstance car = RecordCar( "Compact1" );
		Assert.Equal( "S", car.CustomData["Rarity"] );
		Assert.Equal( new[] { car.CustomData["Perks"] }, Inventory.CurrentCar.m_perks );
		Assert.Equal( "S", Inventory.CurrentCar.m_rarity );
		// The single tune-up is expected to spend every coin, so the record and the client both
		// show 0.
		Assert.Equal( 0, Record.Currencies["CN"] );
		Assert.Equal( 0, Bootstrap.Instance.PlayfabManager.Coins );

		showrooms.GoToShowroom( showroom );
		RunFor( 0.5f );
		showroom.GetComponent<UITuneUpShowroom>().TuneUp();
		// This is checked before any frame runs, so the refusal must be raised inside TuneUp
		// without waiting for the server.
		Assert.Equal( "NotEnoughCoins", garage.GetComponentInChildren<UIBlockingMessageManager>().CurrMsgStyle );
		RunFor( 1f );
		Assert.Equal( "S", RecordCar( "Compact1" ).CustomData["Rarity"] );
		// No logged line may start with "Exception" during either attempt.
		Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) );
	}

	[Fact]
	public void TuneUpRefusedByTheServerShowsTheErrorAndBringsTheMenuBack()
	{
		GameObject garage = OpenGarage( null, "Compact1" );
		GameObject showroom = garage.transform.Find( "Showroom/TuneUp" ).gameObject;
		garage.GetComponentInChildren<UIShowroomController>().GoToShowroom( showroom );
		RunFor( 0.5f );
		// Only the record's coins are zeroed after the showroom opened, so the client still tries.
		// The refusal then has to come back from the server, and the test expects the "Error"
		// style rather than "NotEnoughCoins".
		Record.Currencies["CN"] = 0;

		showroom.GetComponent<UITuneUpShowroom>().TuneUp();
		RunUntil( () => garage.GetComponentInChildren<UIBlockingMessageManager>().CurrMsgStyle == "Error", 10f, "error" );
		// After the error the menu is expected back at its home position, and the rarity must stay
		// at its starting "C".
		Assert.Equal( Vector3.zero, showroom.transform.Find( "Menu" ).localPosition );
		Assert.Equal( "C", RecordCar( "Compact1" ).CustomData["Rarity"] );
	}

	/// <summary>The apply screen of the armour perk, for a car with one free general slot.</summary>
	static GameObject OpenArmourPerk()
	{
		// Body is rewritten so that the fourth field is "S" and the fifth is "G". After the
		// restart, m_perkSlots is expected to read "G".
		GameObject garage = OpenGarage( r => RecordCar( "Compact1" ).CustomData["Body"] = "Compact1,0,0,S,G", "Compact1" );
		Press( garage.transform, "Wall/Garage/PerksButton" );
		RunFor( 0.5f );
		Press( garage.transform, "Wall/Perks/PerkArmour" );
		RunFor( 0.5f );
		return garage;
	}

	[Fact]
	public void PerkGoesIntoAFreeSlotOnce()
	{
		GameObject garage = OpenArmourPerk();
		Assert.Equal( "Apply Perk", TextOf( garage.transform, "Wall/ApplyPerk/Status/Text" ) );

		Press( garage.transform, "Wall/ApplyPerk/ApplyButton" );
		RunUntil( () => WallController.instance.m_currentCanvas.name == "Perks", 10f, "back to the perks" );
		Assert.Equal( new[] { "PerkArmour" }, Inventory.CurrentCar.m_perks );
		// The perk must also reach the local car's first slot, and not only the inventory and the
		// record.
		Assert.Equal( "PerkArmour", Car.LocalPlayerCar.PerkSlots[0].m_perk.name );
		Assert.Equal( "PerkArmour", RecordCar( "Compact1" ).CustomData["Perks"] );

		Press( garage.transform, "Wall/Perks/PerkArmour" );
		RunFor( 0.5f );
		// A second try at the same perk is expected to show the refusal text instead of the apply
		// prompt.
		Assert.Equal( "This car already has this perk", TextOf( garage.transform, "Wall/ApplyPerk/Status/Text" ) );
		Assert.DoesNotContain( Log, l => l.StartsWith( "Exception" ) );
		RestartGame();
		Assert.Equal( new[] { "PerkArmour" }, Inventory.CurrentCar.m_perks );
		Assert.Equal( "G", Inventory.CurrentCar.m_perkSlots );
	}

	[Fact]
	public void PerkRefusedByTheServerShowsTheErrorAndStaysOff()
	{
		GameObject garage = OpenArmourPerk();
		// The car is taken out of the record while the client still holds it, so the server is
		// expected to refuse the apply. The perk must then stay off both the definition and the
		// car.
		Record.Inventory.Remove( RecordCar( "Compact1" ) );
		Press( garage.transform, "Wall/ApplyPerk/ApplyButton" );
		RunUntil( () => WallController.instance.m_currentCanvas.name == "Perks", 10f, "back to the perks" );
		Assert.Equal( "Error", garage.GetComponentInChildren<UIBlockingMessageManager>().CurrMsgStyle );
		Assert.Empty( Inventory.CurrentCar.m_perks );
		Assert.Empty( Car.LocalPlayerCar.Perks );
	}

	[Fact]
	public void BuyingASlotSpendsGemsUntilTheyRunOut()
	{
		StartWithCar();
		Assert.Equal( 2, Inventory.FreeSlots );
		Assert.Equal( 20, Inventory.NextSlotPrice );

		// The first purchase at 20 leaves 0 gems and raises the next price to 30. The second
		// purchase is then expected to fail and keep 3 slots, and this must still hold after a
		// restart.
		Assert.True( Call( Bootstrap.Instance.PlayfabManager.BuySlot ) );
		Assert.Equal( 3, Inventory.FreeSlots );
		Assert.Equal( 30, Inventory.NextSlotPrice );
		Assert.Equal( 0, Record.Currencies["GM"] );
		Assert.Equal( 0, Bootstrap.Instance.PlayfabManager.Gems );

		Assert.False( Call( Bootstrap.Instance.PlayfabManager.BuySlot ) );
		Assert.Equal( 3, Inventory.FreeSlots );
		RestartGame();
		Assert.Equal( 3, Inventory.FreeSlots );
	}

	[Fact]
	public void ScrapRemovesTheCarAndBrokenCarsAreScrapped()
	{
		StartWithCar();
		string id = Inventory.CurrentCar.m_playfabID;
		Assert.True( Call( done => Bootstrap.Instance.PlayfabManager.RemoveInventoryItem( id, done ) ) );
		Assert.DoesNotContain( Record.Inventory, i => i.ItemInstanceId == id );
		// Removing the same instance again is expected to fail, because it is no longer in the
		// record.
		Assert.False( Call( done => Bootstrap.Instance.PlayfabManager.RemoveInventoryItem( id, done ) ) );

		// A car whose Body is "Compact1,0,0,C" is added behind the client's back. The next
		// user-data request is expected to remove it from the record, and Inventory.Find must then
		// return null.
		Record.Inventory.Add( new ItemInstance { ItemId = "CAR", ItemInstanceId = "BROKEN", CustomData = new System.Collections.Generic.Dictionary<string, string> { { "Body", "Compact1,0,0,C" } } } );
		Bootstrap.Instance.PlayfabManager.RequestUserData();
		RunUntil( () => !Record.Inventory.Any( i => i.ItemInstanceId == "BROKEN" ), 5f, "broken car scrapped" );
		Assert.Null( Inventory.Find( "BROKEN" ) );
	}

	[Fact]
	public void ProfileShowsStatsAndCompletion()
	{
		GameObject garage = OpenGarage( r => { r.UserData["Stats"] = "{\"SCR\":{\"m\":1500,\"t\":4000},\"DST\":{\"m\":1000,\"t\":3000}}"; r.UserData["Perks"] = "[\"PerkArmour\"]"; }, "Compact1" );
		Press( garage.transform, "Wall/Garage/ProfileButton" );
		RunFor( 0.5f );
		// HighScore and TotalScore show SCR's m and t, 1500 and 4000, with thousands separators.
		Assert.Equal( "1,500", TextOf( garage.transform, "Wall/Profile/Stats/HighScore" ) );
		Assert.Equal( "4,000", TextOf( garage.transform, "Wall/Profile/Stats/TotalScore" ) );
		Assert.Equal( "5.00 mi.", TextOf( garage.transform, "Wall/Profile/Stats/MaxDistance" ) );
		Assert.Equal( "Cars Unlocked: 1/7", TextOf( garage.transform, "Wall/Profile/Cars/Heading" ) );
		Assert.Equal( "Perks Unlocked: 1/5", TextOf( garage.transform, "Wall/Profile/Perks/Heading" ) );
		Assert.Equal( "19.7%", TextOf( garage.transform, "Wall/Profile/Overall" ) );

		Record.Inventory.Add( new ItemInstance { ItemId = "Wheel 2", ItemInstanceId = "W2" } );
		// Owning one more item, "Wheel 2", is expected to raise the overall figure from 19.7% to
		// 24.7%. The profile is left and reopened so that it is built again.
		Bootstrap.Instance.PlayfabManager.RequestUserData();
		Press( garage.transform, "Wall/Profile/Back" );
		RunFor( 0.5f );
		Press( garage.transform, "Wall/Garage/ProfileButton" );
		RunFor( 0.5f );
		Assert.Equal( "24.7%", TextOf( garage.transform, "Wall/Profile/Overall" ) );
	}

	[Fact]
	public void TheBackKeyPressesTheBackButtonOnceAndAButtonOutOfRangeComesBack()
	{
		GameObject garage = OpenGarage( null, "Compact1" );
		Press( garage.transform, "Wall/Garage/ProfileButton" );
		RunFor( 0.5f );
		// In the Input stub, GetKeyDown is true only when the key was absent the frame before.
		// Fifteen back-to-back Escape frames therefore make a single press, and that press should
		// step back once, to Garage.
		for ( int i = 0; i < 15; i++ ) Input.QueueKeys( KeyCode.Escape );
		RunFor( 0.5f );
		Assert.Equal( "Garage", WallController.instance.m_currentCanvas.name );
		Assert.DoesNotContain( Log, l => l.Contains( "Could not rotate menu" ) );

		Button3D profile = garage.transform.Find( "Wall/Garage/ProfileButton" ).GetComponent<Button3D>();
		Vector3 home = profile.transform.position;
		// The button is moved past the far clip plane, straight ahead of the camera. Within 1.5
		// seconds its Image is expected to turn off, and it should come back within 0.1 seconds of
		// being returned home.
		profile.transform.position = Camera.main.transform.position + Vector3.forward * ( Camera.main.farClipPlane + 10f );
		RunFor( 1.5f );
		Assert.False( profile.GetComponent<Image>().enabled );
		profile.transform.position = home;
		RunFor( 0.1f );
		Assert.True( profile.enabled && profile.GetComponent<Image>().enabled );
	}
}
