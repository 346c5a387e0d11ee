// Stand-in for the game's backend server (not the real one, and not a rebuild of it): accounts by
// custom ID, player data, currencies, inventory, statistics and leaderboards, title data, catalogue
// and news from the JSON files beside this one. Records are kept in memory and saved to a JSON file
// in Application.persistentDataPath; EngineLoop.Reset() clears the memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.Server
{
	/// <summary>One player's record on the stand-in server. Tests may read and change it.</summary>
	public class PlayerRecord
	{
		public string PlayFabId;
		public string CustomId;
		public string DisplayName;
		public DateTime Created;
		public bool Banned;
		public string PushToken;
		public Dictionary<string, string> UserData = new Dictionary<string, string>();
		public Dictionary<string, string> ReadOnlyData = new Dictionary<string, string>();
		public Dictionary<string, int> Currencies = new Dictionary<string, int>();
		public List<ItemInstance> Inventory = new List<ItemInstance>();
		public Dictionary<string, int> Statistics = new Dictionary<string, int>();
	}

	public static partial class StandInServer
	{
		const string RecordFile = "standin-server.json";

		static List<PlayerRecord> s_players;
		static string s_file;
		/// <summary>
		/// Session tickets live only in this map and are never written to the record file, so
		/// EngineLoop.Reset invalidates every ticket and later calls get NotAuthenticated, while
		/// PlayFab keeps a ticket valid until it expires.
		/// </summary>
		static readonly Dictionary<string, string> s_sessions = new Dictionary<string, string>();
		static readonly System.Random s_random = new System.Random();

		/// <summary>While set, every login is refused (the client gets ServiceUnavailable).</summary>
		public static bool RefuseLogins;

		/// <summary>Title data values that replace the file's (a test's own call).</summary>
		public static readonly Dictionary<string, string> TitleDataChanges = new Dictionary<string, string>();

		static StandInServer()
		{
			EngineLoop.Resetting += () =>
			{
				s_players = null;
				s_file = null;
				s_sessions.Clear();
				RefuseLogins = false;
				TitleDataChanges.Clear();
			};
		}

		/// <summary>The record of the player with this custom ID, or null.</summary>
		public static PlayerRecord Player(string customId)
		{
			return Players.Find(p => p.CustomId == customId);
		}

		/// <summary>Bans the account: its next login is refused with AccountBanned.</summary>
		public static void Ban(string customId)
		{
			Player(customId).Banned = true;
			Save();
		}

		/// <summary>Gives the player a fresh car of a catalogue model, e.g. "Compact1" (a test's own call).</summary>
		public static void GiveCar(string customId, string model)
		{
			NewCar(Player(customId), "CAR_" + model);
			Save();
		}

		internal class Refusal : Exception
		{
			public readonly PlayFabErrorCode Code;

			public Refusal(PlayFabErrorCode code, string message) : base(message)
			{
				Code = code;
			}
		}

		static List<PlayerRecord> Players
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, RecordFile);
				if (s_players == null || s_file != file)
				{
					s_file = file;
					s_players = File.Exists(file)
						? JsonConvert.DeserializeObject<List<PlayerRecord>>(File.ReadAllText(file))
						: new List<PlayerRecord>();
				}
				return s_players;
			}
		}

		/// <summary>Writes the records to the data folder (also after a test's own change to a record).</summary>
		public static void Save()
		{
			string text = JsonConvert.SerializeObject(Players, Formatting.Indented);
			File.WriteAllText(s_file, text);
		}

		static PlayerRecord Session(string ticket)
		{
			string id;
			if (ticket == null || !s_sessions.TryGetValue(ticket, out id))
			{
				throw new Refusal(PlayFabErrorCode.NotAuthenticated, "Not logged in");
			}
			return Players.Find(p => p.PlayFabId == id);
		}

		static DateTime ParseUtc(string date)
		{
			return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		static string NewId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
		}

		// Data files

		static JToken DataFile(string name)
		{
			var assembly = typeof(StandInServer).Assembly;
			string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith("PlayFab.Server." + name));
			using (var reader = new JsonTextReader(new StreamReader(assembly.GetManifestResourceStream(resource))))
			{
				reader.DateParseHandling = DateParseHandling.None;
				return JToken.ReadFrom(reader);
			}
		}

		/// <summary>Title data values are strings; a value written as JSON in the file is sent as its text.</summary>
		static string AsText(JToken token)
		{
			return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
		}

		static Dictionary<string, string> TitleData()
		{
			Dictionary<string, string> data = ((JObject)DataFile("TitleData.json")).Properties().ToDictionary(p => p.Name, p => AsText(p.Value));
			foreach (var kv in TitleDataChanges)
			{
				data[kv.Key] = kv.Value;
			}
			return data;
		}

		static string Title(string key)
		{
			string changed;
			return TitleDataChanges.TryGetValue(key, out changed) ? changed : AsText(DataFile("TitleData.json")[key]);
		}

		/// <summary>Title data that only the server reads.</summary>
		static JToken Internal(string key)
		{
			return DataFile("TitleInternalData.json")[key];
		}

		/// <summary>An item's custom data written as JSON in the file is sent as its text.</summary>
		static List<CatalogItem> Catalog()
		{
			JToken catalog = DataFile("Catalog.json");
			foreach (JToken item in catalog)
			{
				if (item["CustomData"] != null)
				{
					item["CustomData"] = AsText(item["CustomData"]);
				}
			}
			return catalog.ToObject<List<CatalogItem>>();
		}

		static CatalogItem CatalogItem(string itemId)
		{
			return Catalog().Find(i => i.ItemId == itemId);
		}

		// Accounts

		internal static LoginResult LoginWithCustomID(string ticket, LoginWithCustomIDRequest request)
		{
			if ((request.TitleId ?? PlayFabSettings.TitleId) != PlayFabSettings.TitleId)
			{
				throw new Refusal(PlayFabErrorCode.InvalidTitleId, "Unknown title " + request.TitleId);
			}
			if (RefuseLogins)
			{
				throw new Refusal(PlayFabErrorCode.ServiceUnavailable, "The server refuses logins");
			}
			if (string.IsNullOrEmpty(request.CustomId))
			{
				throw new Refusal(PlayFabErrorCode.InvalidParams, "No custom ID");
			}

			PlayerRecord player = Player(request.CustomId);
			bool created = player == null;
			if (created)
			{
				if (request.CreateAccount != true)
				{
					throw new Refusal(PlayFabErrorCode.AccountNotFound, "No account for this custom ID");
				}

				player = new PlayerRecord { PlayFabId = NewId(), CustomId = request.CustomId, Created = DateTime.UtcNow };
				player.Currencies = Internal("StartingCurrencies").ToObject<Dictionary<string, int>>();
				Players.Add(player);
			}

			if (player.Banned)
			{
				throw new Refusal(PlayFabErrorCode.AccountBanned, "The account is banned");
			}

			string newTicket = Guid.NewGuid().ToString("N");
			s_sessions[newTicket] = player.PlayFabId;
			Save();
			return new LoginResult { PlayFabId = player.PlayFabId, SessionTicket = newTicket };
		}

		/// <summary>
		/// Always refused with InvalidFacebookToken, whatever the request holds, unlike PlayFab,
		/// which signs in a player whose Facebook access token it can verify.
		/// </summary>
		internal static LoginResult LoginWithFacebook(string ticket, LoginWithFacebookRequest request)
		{
			throw new Refusal(PlayFabErrorCode.InvalidFacebookToken, "Facebook sign-in is not available");
		}

		/// <summary>
		/// Always refused as well, unlike PlayFab, which links the Facebook account to the
		/// signed-in player when the token is valid.
		/// </summary>
		internal static LinkFacebookAccountResult LinkFacebookAccount(string ticket, LinkFacebookAccountRequest request)
		{
			throw new Refusal(PlayFabErrorCode.InvalidFacebookToken, "Facebook sign-in is not available");
		}

		internal static GetPlayFabIDsFromFacebookIDsResult GetPlayFabIDsFromFacebookIDs(string ticket, GetPlayFabIDsFromFacebookIDsRequest request)
		{
			Session(ticket);
			// Answers with an empty list for any Facebook IDs, where PlayFab returns a pair for
			// each ID linked to one of its accounts.
			return new GetPlayFabIDsFromFacebookIDsResult { Data = new List<FacebookPlayFabIdPair>() };
		}

		internal static LinkCustomIDResult LinkCustomID(string ticket, LinkCustomIDRequest request)
		{
			PlayerRecord player = Session(ticket);
			PlayerRecord other = Player(request.CustomId);
			if (other != null && other != player)
			{
				if (request.ForceLink != true)
				{
					throw new Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "The custom ID belongs to another account");
				}
				other.CustomId = null;
			}

			player.CustomId = request.CustomId;
			Save();
			return new LinkCustomIDResult();
		}

		internal static GetPhotonAuthenticationTokenResult GetPhotonAuthenticationToken(string ticket, GetPhotonAuthenticationTokenRequest request)
		{
			PlayerRecord player = Session(ticket);
			if (string.IsNullOrEmpty(request.PhotonApplicationId))
			{
				throw new Refusal(PlayFabErrorCode.InvalidParams, "No Photon application ID");
			}
			// The token here is just the application ID and the PlayFab ID joined by a colon,
			// built from the request rather than issued by PlayFab.
			return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = request.PhotonApplicationId + ":" + player.PlayFabId };
		}

		internal static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(string ticket, UpdateUserTitleDisplayNameRequest request)
		{
			PlayerRecord player = Session(ticket);
			if (request.DisplayName == null || request.DisplayName.Length < 3 || request.DisplayName.Length > 25)
			{
				throw new Refusal(PlayFabErrorCode.InvalidParams, "The display name must be 3 to 25 characters");
			}

			player.DisplayName = request.DisplayName;
			Save();
			return new UpdateUserTitleDisplayNameResult { DisplayName = player.DisplayName };
		}

		// Player data

		static Dictionary<string, UserDataRecord> Records(Dictionary<string, string> data, List<string> keys)
		{
			return data.Where(kv => keys == null || keys.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value });
		}

		static List<StatisticValue> StatisticValues(PlayerRecord player)
		{
			return player.Statistics.Select(kv => new StatisticValue { StatisticName = kv.Key, Value = kv.Value }).ToList();
		}

		internal static GetPlayerCombinedInfoResult GetPlayerCombinedInfo(string ticket, GetPlayerCombinedInfoRequest request)
		{
			PlayerRecord player = Session(ticket);
			GetPlayerCombinedInfoRequestParams ask = request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams();
			GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
			if (ask.GetUserAccountInfo)
			{
				payload.AccountInfo = new UserAccountInfo
				{
					Created = player.Created,
					TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName }
				};
			}
			if (ask.GetUserData)
			{
				payload.UserData = Records(player.UserData, null);
			}
			if (ask.GetUserReadOnlyData)
			{
				payload.UserReadOnlyData = Records(player.ReadOnlyData, null);
			}
			if (ask.GetUserInventory)
			{
				payload.UserInventory = player.Inventory;
			}
			if (ask.GetUserVirtualCurrency)
			{
				payload.UserVirtualCurrency = player.Currencies;
			}
			if (ask.GetPlayerStatistics)
			{
				payload.PlayerStatistics = StatisticValues(player);
			}
			return new GetPlayerCombinedInfoResult { InfoResultPayload = payload };
		}

		internal static GetUserInventoryResult GetUserInventory(string ticket, GetUserInventoryRequest request)
		{
			PlayerRecord player = Session(ticket);
			return new GetUserInventoryResult { Inventory = player.Inventory };
		}

		internal static GetUserDataResult GetUserData(string ticket, GetUserDataRequest request)
		{
			return new GetUserDataResult { Data = Records(Session(ticket).UserData, request.Keys) };
		}

		internal static GetUserDataResult GetUserReadOnlyData(string ticket, GetUserDataRequest request)
		{
			return new GetUserDataResult { Data = Records(Session(ticket).ReadOnlyData, request.Keys) };
		}

		internal static UpdateUserDataResult UpdateUserData(string ticket, UpdateUserDataRequest request)
		{
			PlayerRecord player = Session(ticket);
			if (request.Data != null)
			{
				foreach (var kv in request.Data)
				{
					player.UserData[kv.Key] = kv.Value;
				}
			}
			if (request.KeysToRemove != null)
			{
				foreach (string key in request.KeysToRemove)
				{
					player.UserData.Remove(key);
				}
			}
			Save();
			return new UpdateUserDataResult();
		}

		internal static AndroidDevicePushNotificationRegistrationResult AndroidDevicePushNotificationRegistration(string ticket, AndroidDevicePushNotificationRegistrationRequest request)
		{
			Session(ticket).PushToken = request.DeviceToken;
			Save();
			return new AndroidDevicePushNotificationRegistrationResult();
		}

		// Title

		internal static GetTitleDataResult GetTitleData(string ticket, GetTitleDataRequest request)
		{
			Session(ticket);
			return new GetTitleDataResult { Data = TitleData() };
		}

		internal static GetTitleNewsResult GetTitleNews(string ticket, GetTitleNewsRequest request)
		{
			Session(ticket);
			List<TitleNewsItem> news = DataFile("News.json").Select(n => new TitleNewsItem
			{
				NewsId = (string)n["NewsId"],
				Timestamp = ParseUtc((string)n["Timestamp"]),
				Title = (string)n["Title"],
				Body = AsText(n["Body"])
			}).OrderByDescending(n => n.Timestamp).Take(request.Count ?? 10).ToList();
			return new GetTitleNewsResult { News = news };
		}

		internal static GetCatalogItemsResult GetCatalogItems(string ticket, GetCatalogItemsRequest request)
		{
			Session(ticket);
			return new GetCatalogItemsResult { Catalog = Catalog() };
		}

		// Economy

		/// <summary>
		/// Adds a catalogue item to the inventory; a bundle adds its currencies and items instead of
		/// itself. Returns the instances added.
		/// </summary>
		static List<ItemInstance> Grant(PlayerRecord player, string itemId)
		{
			CatalogItem item = CatalogItem(itemId);
			if (item == null)
			{
				throw new Refusal(PlayFabErrorCode.ItemNotFound, "No catalogue item " + itemId);
			}

			List<ItemInstance> added = new List<ItemInstance>();
			if (item.Bundle != null)
			{
				foreach (var kv in item.Bundle.BundledVirtualCurrencies ?? new Dictionary<string, uint>())
				{
					AddCurrency(player, kv.Key, (int)kv.Value);
				}
				foreach (string bundled in item.Bundle.BundledItems ?? new List<string>())
				{
					added.AddRange(Grant(player, bundled));
				}
				return added;
			}

			ItemInstance instance = new ItemInstance
			{
				ItemId = item.ItemId,
				ItemInstanceId = NewId(),
				ItemClass = item.ItemClass,
				CatalogVersion = item.CatalogVersion,
				RemainingUses = item.Consumable != null ? (int?)item.Consumable.UsageCount : null
			};
			player.Inventory.Add(instance);
			added.Add(instance);
			return added;
		}

		static int Currency(PlayerRecord player, string key)
		{
			int amount;
			return player.Currencies.TryGetValue(key, out amount) ? amount : 0;
		}

		static void AddCurrency(PlayerRecord player, string key, int amount)
		{
			player.Currencies[key] = Currency(player, key) + amount;
		}

		internal static PurchaseItemResult PurchaseItem(string ticket, PurchaseItemRequest request)
		{
			PlayerRecord player = Session(ticket);
			CatalogItem item = CatalogItem(request.ItemId);
			uint price;
			if (item == null)
			{
				throw new Refusal(PlayFabErrorCode.ItemNotFound, "No catalogue item " + request.ItemId);
			}
			if (item.VirtualCurrencyPrices == null || request.VirtualCurrency == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price))
			{
				throw new Refusal(PlayFabErrorCode.WrongVirtualCurrency, "The item is not sold for " + request.VirtualCurrency);
			}
			if (price != request.Price)
			{
				throw new Refusal(PlayFabErrorCode.WrongPrice, "The price is " + price);
			}
			if (Currency(player, request.VirtualCurrency) < price)
			{
				throw new Refusal(PlayFabErrorCode.InsufficientFunds, "Not enough " + request.VirtualCurrency);
			}

			AddCurrency(player, request.VirtualCurrency, -(int)price);
			List<ItemInstance> items = Grant(player, item.ItemId);
			Save();
			return new PurchaseItemResult { Items = items };
		}

		internal static ValidateGooglePlayPurchaseResult ValidateGooglePlayPurchase(string ticket, ValidateGooglePlayPurchaseRequest request)
		{
			Session(ticket);
			// After the session check every receipt is refused with InvalidReceipt, unlike
			// PlayFab, which validates a Google Play receipt and grants the matching catalogue
			// item.
			throw new Refusal(PlayFabErrorCode.InvalidReceipt, "Receipt validation is not available");
		}

		// Leaderboards

		/// <summary>Players holding the statistic, highest value first; positions are 0-based.</summary>
		static List<PlayerLeaderboardEntry> Leaderboard(string statistic)
		{
			return Players.Where(p => p.Statistics.ContainsKey(statistic))
				.OrderByDescending(p => p.Statistics[statistic])
				.Select((p, i) => new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, Position = i, StatValue = p.Statistics[statistic] })
				.ToList();
		}

		internal static GetLeaderboardResult GetLeaderboard(string ticket, GetLeaderboardRequest request)
		{
			Session(ticket);
			List<PlayerLeaderboardEntry> board = Leaderboard(request.StatisticName);
			return new GetLeaderboardResult { Leaderboard = board.Skip(Math.Max(0, request.StartPosition)).Take(request.MaxResultsCount ?? 10).ToList() };
		}

		/// <summary>A player without the statistic is placed last with a value of 0.</summary>
		internal static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(string ticket, GetLeaderboardAroundPlayerRequest request)
		{
			PlayerRecord player = Session(ticket);
			List<PlayerLeaderboardEntry> board = Leaderboard(request.StatisticName);
			int index = board.FindIndex(e => e.PlayFabId == player.PlayFabId);
			if (index < 0)
			{
				index = board.Count;
				board.Add(new PlayerLeaderboardEntry { PlayFabId = player.PlayFabId, DisplayName = player.DisplayName, Position = index });
			}

			int count = request.MaxResultsCount ?? 10;
			int start = Math.Max(0, Math.Min(index - count / 2, board.Count - count));
			return new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(count).ToList() };
		}
	}
}
