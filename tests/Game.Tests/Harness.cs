using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[CollectionDefinition( "engine", DisableParallelization = true )]
public class EngineCollection { }

/// <summary>Each test starts clean: engine reset, a new data folder (PlayerPrefs and the stand-in
/// server's records), the game's static event bus emptied; the log is kept for assertions.</summary>
[Collection( "engine" )]
public abstract class GameTest : IDisposable
{
	/// <summary>The custom ID the tests' player logs in with.</summary>
	protected const string PlayerId = "test-player";

	protected readonly List<string> Log = new List<string>();
	readonly Action<LogType, string> m_logger;

	protected GameTest()
	{
		EngineLoop.Reset();
		Application.persistentDataPath = Path.Combine( Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString( "N" ) );
		ClearGameStatics();
		m_logger = ( type, text ) => { lock ( Log ) Log.Add( type + ": " + text ); };
		Debug.LogMessageReceived += m_logger;
	}

	public void Dispose()
	{
		Debug.LogMessageReceived -= m_logger;
		EngineLoop.Reset();
	}

	static void ClearGameStatics()
	{
		var events = (System.Collections.IDictionary)typeof( GlobalEvents ).GetField( "m_events", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
		events.Clear();
		// The billing service lives in Purchaser's statics for the whole process.
		foreach ( FieldInfo f in typeof( Purchaser ).GetFields( BindingFlags.NonPublic | BindingFlags.Static ) ) f.SetValue( null, null );
	}

	/// <summary>Runs frames until the condition holds; fails after the given game seconds.</summary>
	protected static void RunUntil( Func<bool> condition, float seconds = 10f, string what = "condition" )
	{
		for ( float t = 0f; t < seconds; t += EngineLoop.FrameTime )
		{
			if ( condition() ) return;
			EngineLoop.Step();
		}
		Assert.True( condition(), what + " not reached in " + seconds + " s" );
	}

	protected static void RunFor( float seconds ) { EngineLoop.Run( seconds ); }

	/// <summary>Opens the first scene as the host does: the loading prefab.</summary>
	protected static GameObject OpenLoadingScene()
	{
		GameObject prefab = Resources.Load<GameObject>( "loading" );
		GameObject scene = UnityEngine.Object.Instantiate( prefab );
		scene.name = prefab.name;
		return scene;
	}

	static void WaitForAccountData()
	{
		RunUntil( () => Bootstrap.Instance != null && Bootstrap.Instance.PlayfabManager != null && Bootstrap.Instance.PlayfabManager.GotUserReadonlyData, 10f, "account data" );
	}

	/// <summary>Starts the game as the tests' player and runs until the account data is in.</summary>
	protected static void StartGame()
	{
		PlayerPrefs.SetString( "ID", PlayerId );
		OpenLoadingScene();
		WaitForAccountData();
	}

	/// <summary>Stops the running game and opens the loading scene again with the same data folder.</summary>
	protected static void Restart()
	{
		EngineLoop.Reset();
		ClearGameStatics();
		OpenLoadingScene();
	}

	/// <summary>Restarts and runs until the account data is in.</summary>
	protected static void RestartGame()
	{
		Restart();
		WaitForAccountData();
	}

	/// <summary>Starts as a player who owns a car of the given model: the main menu's player.</summary>
	protected static void StartWithCar( string model = "Compact1" )
	{
		StartGame();
		StandInServer.GiveCar( PlayerId, model );
		RestartGame();
	}

	protected static PlayerRecord Record { get { return StandInServer.Player( PlayerId ); } }

	protected static string TextOf( Transform root, string path ) { return root.Find( path ).GetComponent<Text>().text; }
	protected static bool Shown( Transform root, string path ) { return root.Find( path ).gameObject.activeInHierarchy; }

	/// <summary>A tap on a menu button: a 3D button gets the pointer down and up, a UI button its click.</summary>
	protected static void Press( Transform root, string path )
	{
		Transform target = root.Find( path );
		Button3D button = target.GetComponent<Button3D>();
		if ( button == null ) { target.GetComponent<Button>().Press(); return; }
		button.OnPointerDown( null );
		button.OnPointerUp( null );
	}
}
