// Stand-in for the backend's Android push plug-in (not the real one): push is not rebuilt. There is
// no push service on this machine, so the plug-in reports itself not ready and hands out no token.
using System;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabAndroidPlugin
	{
		public static void Init(string senderId)
		{
			EngineLoop.Post(() => PlayFabGoogleCloudMessaging._RegistrationReadyCallback?.Invoke(false));
		}
	}

	public static class PlayFabGoogleCloudMessaging
	{
		public static Action<bool> _RegistrationReadyCallback;
		public static Action<string, string> _RegistrationCallback;

		static PlayFabGoogleCloudMessaging()
		{
			EngineLoop.Resetting += () =>
			{
				_RegistrationReadyCallback = null;
				_RegistrationCallback = null;
			};
		}

		public static void GetToken()
		{
			EngineLoop.Post(() => _RegistrationCallback?.Invoke(null, "No push service"));
		}
	}
}
