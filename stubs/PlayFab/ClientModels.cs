// Stand-in for the backend client library's request and result models (not the real ones): only
// the fields the game and the stand-in server read or write.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	/// <summary>
	/// Unlike the PlayFab SDK's result base, this one has no Request field. A result therefore
	/// never carries back the request that produced it, and PlayFabClientAPI.Call attaches only the
	/// caller's CustomData.
	/// </summary>
	public class PlayFabResultCommon
	{
		[Newtonsoft.Json.JsonIgnore]
		public object CustomData;
	}

	// Accounts

	public class LoginWithCustomIDRequest
	{
		public string TitleId;
		public string CustomId;
		public bool? CreateAccount;
	}

	public class LoginWithFacebookRequest
	{
		public string AccessToken;
	}

	public class LoginResult : PlayFabResultCommon
	{
		public string PlayFabId;
		public string SessionTicket;
	}

	public class LinkCustomIDRequest
	{
		public string CustomId;
		public bool? ForceLink;
	}

	public class LinkCustomIDResult : PlayFabResultCommon
	{
	}

	public class LinkFacebookAccountRequest
	{
		public string AccessToken;
		public bool? ForceLink;
	}

	public class LinkFacebookAccountResult : PlayFabResultCommon
	{
	}

	public class GetPlayFabIDsFromFacebookIDsRequest
	{
		public List<string> FacebookIDs;
	}

	public class FacebookPlayFabIdPair
	{
		public string PlayFabId;
	}

	public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon
	{
		public List<FacebookPlayFabIdPair> Data;
	}

	public class GetPhotonAuthenticationTokenRequest
	{
		public string PhotonApplicationId;
	}

	public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon
	{
		public string PhotonCustomAuthenticationToken;
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
	{
		public string DisplayName;
	}

	public class UserTitleInfo
	{
		public string DisplayName;
	}

	public class UserFacebookInfo
	{
	}

	public class UserAccountInfo
	{
		public DateTime Created;
		public UserTitleInfo TitleInfo;
		public UserFacebookInfo FacebookInfo;
	}

	// Player data

	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo;
		public bool GetUserData;
		public bool GetUserReadOnlyData;
		public bool GetUserInventory;
		public bool GetUserVirtualCurrency;
		public bool GetPlayerStatistics;
	}

	public class GetPlayerCombinedInfoRequest
	{
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public Dictionary<string, UserDataRecord> UserData;
		public Dictionary<string, UserDataRecord> UserReadOnlyData;
		public List<ItemInstance> UserInventory;
		public Dictionary<string, int> UserVirtualCurrency;
		public List<StatisticValue> PlayerStatistics;
	}

	public class GetPlayerCombinedInfoResult : PlayFabResultCommon
	{
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class UserDataRecord
	{
		public string Value;
	}

	public class GetUserDataRequest
	{
		public List<string> Keys;
	}

	public class GetUserDataResult : PlayFabResultCommon
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult : PlayFabResultCommon
	{
	}

	public class StatisticValue
	{
		public string StatisticName;
		public int Value;
	}

	// Inventory and catalogue

	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string ItemClass;
		public string CatalogVersion;
		public Dictionary<string, string> CustomData;
		public int? RemainingUses;
	}

	public class GetUserInventoryRequest
	{
	}

	public class GetUserInventoryResult : PlayFabResultCommon
	{
		public List<ItemInstance> Inventory;
	}

	public class CatalogItemBundleInfo
	{
		public List<string> BundledItems;
		public Dictionary<string, uint> BundledVirtualCurrencies;
	}

	public class CatalogItemContainerInfo
	{
		public List<string> ItemContents;
	}

	public class CatalogItemConsumableInfo
	{
		public uint? UsageCount;
	}

	public class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public string CatalogVersion;
		public string DisplayName;
		public string CustomData;
		public Dictionary<string, uint> VirtualCurrencyPrices;
		public CatalogItemBundleInfo Bundle;
		public CatalogItemContainerInfo Container;
		public CatalogItemConsumableInfo Consumable;
	}

	public class GetCatalogItemsRequest
	{
		public string CatalogVersion;
	}

	public class GetCatalogItemsResult : PlayFabResultCommon
	{
		public List<CatalogItem> Catalog;
	}

	public class PurchaseItemRequest
	{
		public string ItemId;
		public string CatalogVersion;
		public int Price;
		public string VirtualCurrency;
	}

	public class PurchaseItemResult : PlayFabResultCommon
	{
		public List<ItemInstance> Items;
	}

	public class ValidateGooglePlayPurchaseRequest
	{
		public string ReceiptJson;
		public string Signature;
		public string CurrencyCode;
		public uint? PurchasePrice;
	}

	public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
	{
	}

	public class ValidateIOSReceiptResult : PlayFabResultCommon
	{
	}

	// Title data and news

	public class GetTitleDataRequest
	{
	}

	public class GetTitleDataResult : PlayFabResultCommon
	{
		public Dictionary<string, string> Data;
	}

	public class GetTitleNewsRequest
	{
		public int? Count;
	}

	public class TitleNewsItem
	{
		public string NewsId;
		public DateTime Timestamp;
		public string Title;
		public string Body;
	}

	public class GetTitleNewsResult : PlayFabResultCommon
	{
		public List<TitleNewsItem> News;
	}

	// Leaderboards

	public class PlayerLeaderboardEntry
	{
		public string PlayFabId;
		public string DisplayName;
		public int Position;
		public int StatValue;
	}

	public class GetLeaderboardRequest
	{
		public string StatisticName;
		public int StartPosition;
		public int? MaxResultsCount;
	}

	public class GetLeaderboardResult : PlayFabResultCommon
	{
		public List<PlayerLeaderboardEntry> Leaderboard;
	}

	public class GetLeaderboardAroundPlayerRequest
	{
		public string StatisticName;
		public int? MaxResultsCount;
	}

	public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
	{
		public List<PlayerLeaderboardEntry> Leaderboard;
	}

	// Cloud script and push

	public class ExecuteCloudScriptRequest
	{
		public string FunctionName;
		public object FunctionParameter;
	}

	public class ScriptExecutionError
	{
		public string Error;
		public string Message;
		public string StackTrace;

		public override string ToString()
		{
			return Error + ": " + Message;
		}
	}

	public class ExecuteCloudScriptResult : PlayFabResultCommon
	{
		public string FunctionName;
		public object FunctionResult;
		public ScriptExecutionError Error;
	}

	public class AndroidDevicePushNotificationRegistrationRequest
	{
		public string DeviceToken;
		public bool? SendPushNotificationConfirmation;
		public string ConfirmationMessage;
	}

	public class AndroidDevicePushNotificationRegistrationResult : PlayFabResultCommon
	{
	}
}
