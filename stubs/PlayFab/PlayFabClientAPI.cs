// Stand-in for the backend's client API (not the real one): each call goes to the in-process
// stand-in game server (PlayFab.Server.StandInServer) and is answered on a later frame, through the
// result or the error callback, with the caller's custom data attached.
using System;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.Server;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		static string s_sessionTicket;

		static PlayFabClientAPI()
		{
			EngineLoop.Resetting += () => s_sessionTicket = null;
		}

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.LoginWithCustomID, resultCallback, errorCallback, customData);
		}

		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.LoginWithFacebook, resultCallback, errorCallback, customData);
		}

		public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.LinkCustomID, resultCallback, errorCallback, customData);
		}

		public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.LinkFacebookAccount, resultCallback, errorCallback, customData);
		}

		public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetPlayFabIDsFromFacebookIDs, resultCallback, errorCallback, customData);
		}

		public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetPhotonAuthenticationToken, resultCallback, errorCallback, customData);
		}

		public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetPlayerCombinedInfo, resultCallback, errorCallback, customData);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetUserInventory, resultCallback, errorCallback, customData);
		}

		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetCatalogItems, resultCallback, errorCallback, customData);
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetTitleData, resultCallback, errorCallback, customData);
		}

		public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetTitleNews, resultCallback, errorCallback, customData);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetUserData, resultCallback, errorCallback, customData);
		}

		public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetUserReadOnlyData, resultCallback, errorCallback, customData);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.UpdateUserData, resultCallback, errorCallback, customData);
		}

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.UpdateUserTitleDisplayName, resultCallback, errorCallback, customData);
		}

		public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.PurchaseItem, resultCallback, errorCallback, customData);
		}

		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.ValidateGooglePlayPurchase, resultCallback, errorCallback, customData);
		}

		public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetLeaderboard, resultCallback, errorCallback, customData);
		}

		public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.GetLeaderboardAroundPlayer, resultCallback, errorCallback, customData);
		}

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.ExecuteCloudScript, resultCallback, errorCallback, customData);
		}

		public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(request, StandInServer.AndroidDevicePushNotificationRegistration, resultCallback, errorCallback, customData);
		}

		/// <summary>
		/// The server answers at the start of the next frame. Results travel as JSON, as over the
		/// wire, so the caller never holds the server's own objects; the cloud-script result is
		/// already parsed from the server's JSON.
		/// </summary>
		static void Call<TRequest, TResult>(TRequest request, Func<string, TRequest, TResult> handler, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData)
			where TResult : PlayFabResultCommon
		{
			EngineLoop.Post(() =>
			{
				TResult result = null;
				PlayFabError error = null;
				try
				{
					if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
					{
						throw new StandInServer.Refusal(PlayFabErrorCode.InvalidTitleId, "No title ID is set in PlayFabSettings.TitleId");
					}

					// Every call reaches the handler, even before any login, with the current
					// ticket (null until a LoginResult arrives). Any refusal comes back through
					// the error callback on the frame it runs. The PlayFab SDK instead throws a
					// PlayFabException at once when a call other than a login is made while not
					// logged in.
					result = handler(s_sessionTicket, request);
					if (!(result is ExecuteCloudScriptResult))
					{
						result = JsonConvert.DeserializeObject<TResult>(JsonConvert.SerializeObject(result));
					}
				}
				catch (StandInServer.Refusal refusal)
				{
					error = new PlayFabError { Error = refusal.Code, ErrorMessage = refusal.Message, CustomData = customData };
				}

				if (error != null)
				{
					errorCallback?.Invoke(error);
					return;
				}

				if (result is LoginResult login)
				{
					s_sessionTicket = login.SessionTicket;
				}

				result.CustomData = customData;
				resultCallback?.Invoke(result);
			});
		}
	}
}
