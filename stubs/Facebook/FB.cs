// Stand-in for the Facebook sign-in SDK Facebook.Unity (not the real one): sign-in is not
// rebuilt; no one is ever logged in and a login attempt answers, on a later frame, as cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		static FB()
		{
			EngineLoop.Resetting += () => IsInitialized = false;
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init( Action onInitComplete, Action<bool> onHideUnity )
		{
			EngineLoop.Post( () =>
			{
				IsInitialized = true;
				if ( onInitComplete != null ) onInitComplete();
			} );
		}

		public static void LogInWithReadPermissions( IEnumerable<string> permissions, Action<IResult> callback )
		{
			EngineLoop.Post( () =>
			{
				if ( callback != null ) callback( new Result() );
			} );
		}

		class Result : IResult
		{
			public string Error { get { return null; } }
			public bool Cancelled { get { return true; } }
		}
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	/// <summary>The signed-in player's token: there is none, as no one signs in.</summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get { return null; } }

		public string UserId { get; private set; }
		public string TokenString { get; private set; }
	}
}
