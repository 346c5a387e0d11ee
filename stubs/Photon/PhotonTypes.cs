// Stand-in for the classic Photon Unity Networking types in the global namespace (not the library
// itself): the players (the local one and the others in its room), event and room options,
// authentication values, regions, the peer and the scene helper.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.SceneManagement;

public class PhotonPlayer
{
	/// <summary>The actor number in the current room, -1 outside a room.</summary>
	public int ID { get; internal set; }

	public Hashtable CustomProperties { get; private set; }

	internal PhotonPlayer()
	{
		ID = -1;
		CustomProperties = new Hashtable();
	}

	/// <summary>Merges the given properties; a null value removes its key. They travel with the next join.</summary>
	public void SetCustomProperties( Hashtable propertiesToSet )
	{
		foreach ( KeyValuePair<object, object> pair in propertiesToSet )
		{
			if ( pair.Value == null ) CustomProperties.Remove( pair.Key );
			else CustomProperties[pair.Key] = pair.Value;
		}
	}
}

public class RaiseEventOptions
{
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();

	public byte SequenceChannel;
}

public class RoomOptions
{
	public bool IsVisible = true;
}

public enum CustomAuthenticationType : byte
{
	Custom = 0,
	None = 255,
}

public class AuthenticationValues
{
	public CustomAuthenticationType AuthType = CustomAuthenticationType.None;

	/// <summary>The parameters as a query string, each key and value escaped.</summary>
	public string AuthGetParameters { get; private set; }

	public void AddAuthParameter( string key, string value )
	{
		string pair = Uri.EscapeDataString( key ) + "=" + Uri.EscapeDataString( value ?? string.Empty );
		AuthGetParameters = string.IsNullOrEmpty( AuthGetParameters ) ? pair : AuthGetParameters + "&" + pair;
	}

	internal string GetParameter( string key )
	{
		foreach ( string pair in ( AuthGetParameters ?? string.Empty ).Split( '&' ) )
		{
			int eq = pair.IndexOf( '=' );
			if ( eq > 0 && Uri.UnescapeDataString( pair.Substring( 0, eq ) ) == key )
				return Uri.UnescapeDataString( pair.Substring( eq + 1 ) );
		}
		return null;
	}
}

public enum CloudRegionCode
{
	none,
}

public class NetworkingPeer : LoadBalancingPeer
{
}

public static class SceneManagerHelper
{
	public static string ActiveSceneName { get { return SceneManager.GetActiveScene().name; } }
}
