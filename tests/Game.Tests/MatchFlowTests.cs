using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchFlowTests : GameTest
{
	static T Load<T>( string path ) where T : Component
	{
		return Object.Instantiate( Resources.Load<GameObject>( path ) ).GetComponent<T>();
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
