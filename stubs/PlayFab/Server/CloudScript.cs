// Stand-in for the game server's cloud-script functions (not the real ones, and no balancing rules):
// each does the plain bookkeeping its name says on the calling player's record and answers in the
// shape the client reads. "success": false is the answer when the player cannot do it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Server
{
	public static partial class StandInServer
	{
		static readonly Dictionary<string, Func<PlayerRecord, JObject, JObject>> s_functions = new Dictionary<string, Func<PlayerRecord, JObject, JObject>>
		{
			{ "selectCar", SelectCar },
			{ "updateCar", UpdateCar },
			{ "scrapCar", ScrapCar },
			{ "purchaseContainer", PurchaseContainer },
			{ "rollNewCar", RollNewCar },
			{ "uploadCarWithPerks", UploadCarWithPerks },
			{ "unpackCarPack", UnpackCarPack },
			{ "buySlot", BuySlot },
			{ "upgradeCar", UpgradeCar },
			{ "finishTutorial", FinishTutorial },
			{ "finishTutorialNew", FinishTutorialNew },
			{ "claimDailyReward", ClaimDailyReward },
			{ "sellDailyReward", SellDailyReward },
			{ "collectReward", CollectReward },
			{ "GiveCoinForShare", GiveCoinForShare },
			{ "watchAd", WatchAd },
			{ "watchDoublerAd", WatchDoublerAd },
			{ "swapMission", SwapMission },
			{ "missionAdRenew", MissionAdRenew },
			{ "missionDebugSet", MissionDebugSet },
			{ "comboUpdate", ComboUpdate },
			{ "vipUpdate", VipUpdate },
			{ "checkFlairs", CheckFlairs },
			{ "getLevelForPlayer", GetLevelForPlayer }
		};

		/// <summary>The function's answer comes back parsed from its JSON; a fault becomes the result's Error.</summary>
		internal static ExecuteCloudScriptResult ExecuteCloudScript(string ticket, ExecuteCloudScriptRequest request)
		{
			PlayerRecord player = Session(ticket);
			// This stub sets only FunctionName, FunctionResult and Error on the result, while
			// PlayFab's own ExecuteCloudScript also reports the function's logs and timing
			// figures.
			ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName };
			Func<PlayerRecord, JObject, JObject> function;
			if (request.FunctionName == null || !s_functions.TryGetValue(request.FunctionName, out function))
			{
				result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function " + request.FunctionName };
				return result;
			}

			try
			{
				JObject args = request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter);
				JObject answer = function(player, args);
				Save();
				object parsed;
				PlayFabSimpleJson.TryDeserializeObject(answer.ToString(Formatting.None), out parsed);
				result.FunctionResult = parsed;
			}
			catch (Exception e)
			{
				// The message and stack trace are those of the .NET exception thrown by the C#
				// function here, whereas PlayFab's CloudScript reports a JavascriptException
				// carrying the stack of the JavaScript that threw.
				result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace };
			}
			return result;
		}

		// Helpers

		static JObject Ok()
		{
			return new JObject { ["success"] = true };
		}

		static JObject Fail()
		{
			return new JObject { ["success"] = false };
		}

		static string Today
		{
			get { return DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }
		}

		static string ReadOnly(PlayerRecord player, string key)
		{
			string value;
			return player.ReadOnlyData.TryGetValue(key, out value) ? value : null;
		}

		static int ReadOnlyInt(PlayerRecord player, string key)
		{
			int value;
			return int.TryParse(ReadOnly(player, key), out value) ? value : 0;
		}

		static bool IsAdmin(PlayerRecord player)
		{
			bool admin;
			return bool.TryParse(ReadOnly(player, "Admin"), out admin) && admin;
		}

		static bool IsVip(PlayerRecord player)
		{
			string expiry = ReadOnly(player, "VipExpiry");
			return expiry != null && ParseUtc(expiry) >= DateTime.UtcNow;
		}

		/// <summary>Count in a "yyyyMMdd,count" value; a count from another day is 0.</summary>
		static int CountToday(PlayerRecord player, string key)
		{
			string[] value = (ReadOnly(player, key) ?? string.Empty).Split(',');
			return value[0] == Today && value.Length > 1 ? int.Parse(value[1]) : 0;
		}

		static string Pick(IList<string> list)
		{
			return list[s_random.Next(list.Count)];
		}

		/// <summary>
		/// Charges the item's first price (car chests cost 40 % for VIP players, as the client shows
		/// them) and answers with the new balance, or null when the player cannot pay.
		/// </summary>
		static JObject Pay(PlayerRecord player, CatalogItem item)
		{
			KeyValuePair<string, uint> price = item.VirtualCurrencyPrices.First();
			int amount = (int)price.Value;
			if (item.ItemId.StartsWith("CHESTCAR") && IsVip(player))
			{
				amount = (int)(amount * 0.4);
			}
			if (Currency(player, price.Key) < amount)
			{
				return null;
			}

			AddCurrency(player, price.Key, -amount);
			JObject answer = Ok();
			answer["currencyKey"] = price.Key;
			answer["currencyAmount"] = Currency(player, price.Key);
			return answer;
		}

		// Cars: inventory items "CAR" whose custom data holds Body, Custom, Facade, Components,
		// Rarity and Perks in the comma-separated forms InventoryManager.AddInventoryCar reads.

		static List<ItemInstance> Cars(PlayerRecord player)
		{
			return player.Inventory.FindAll(i => i.ItemId == "CAR");
		}

		static ItemInstance Car(PlayerRecord player, string instanceId)
		{
			return player.Inventory.Find(i => i.ItemId == "CAR" && i.ItemInstanceId == instanceId);
		}

		static int ExtraSlots(PlayerRecord player)
		{
			return player.Inventory.Where(i => i.ItemId == "SLOT").Sum(i => i.RemainingUses ?? 0);
		}

		static int FreeSlots(PlayerRecord player)
		{
			return int.Parse(Title("StartingSlots")) + ExtraSlots(player) - Cars(player).Count;
		}

		/// <summary>Adds the car and counts its model in the "Cars" history ({"C":[{model: count}]}).</summary>
		static ItemInstance AddCar(PlayerRecord player, string body, string custom, string facade, string components, string rarity, string perks)
		{
			ItemInstance car = new ItemInstance
			{
				ItemId = "CAR",
				ItemInstanceId = NewId(),
				ItemClass = rarity,
				CustomData = new Dictionary<string, string>
				{
					{ "Body", body }, { "Custom", custom }, { "Facade", facade }, { "Components", components }, { "Rarity", rarity }, { "Perks", perks }
				}
			};
			player.Inventory.Add(car);

			string model = body.Split(',')[0];
			string stored;
			JObject history = player.UserData.TryGetValue("Cars", out stored) ? JObject.Parse(stored) : new JObject { ["C"] = new JArray(new JObject()) };
			JObject counts = (JObject)history["C"][0];
			counts[model] = ((int?)counts[model] ?? 0) + 1;
			player.UserData["Cars"] = history.ToString(Formatting.None);
			return car;
		}

		/// <summary>A fresh car of a catalogue model ("CAR_" + model name): common, no perks, first parts.</summary>
		static ItemInstance NewCar(PlayerRecord player, string carItemId)
		{
			CatalogItem item = CatalogItem(carItemId);
			JObject model = JObject.Parse(item.CustomData);
			int slots = model["Components"] is JArray list ? list.Count : 0;
			int color = (int?)model["ForceColor"] ?? s_random.Next(0, 15);
			return AddCar(player,
				carItemId.Substring("CAR_".Length) + ",0,0,C",
				color + ",0,-1,-1," + Cars(player).Count,
				"0,0,0," + s_random.Next(0, 64) + "," + s_random.Next(0, 64),
				string.Join(",", Enumerable.Repeat("0", slots)),
				"C",
				string.Empty);
		}

		/// <summary>A car from the JSON that CarInstanceDefinition.Serialize writes.</summary>
		static ItemInstance CarFromDefinition(PlayerRecord player, string definition)
		{
			Dictionary<string, string> data = DataFromDefinition(JObject.Parse(definition), Cars(player).Count + ",-1,-1");
			return AddCar(player, data["Body"], data["Custom"], data["Facade"], data["Components"], data["Rarity"], data["Perks"]);
		}

		/// <summary>A car's custom data from that JSON; place is Custom's fields 4 to 6 (the garage index, -1, -1).</summary>
		static Dictionary<string, string> DataFromDefinition(JObject d, string place)
		{
			return new Dictionary<string, string>
			{
				{ "Body", d["MakeModel"] + "," + d["Body"] + "," + d["Suspension"] + "," + d["Rarity"] + "," + d["PerkSlots"] },
				{ "Custom", d["Color"] + "," + d["Wheels"] + "," + d["Aerial"] + "," + d["Decal"] + "," + place + "," + d["Team"] + "," + d["Horn"] },
				{ "Facade", d["Windshield"] + ",0," + d["Owners"] + "," + d["Name1"] + "," + d["Name2"] },
				{ "Components", string.Join(",", d["Components"] ?? new JArray()) },
				{ "Rarity", (string)d["Rarity"] },
				{ "Perks", (string)d["Perks"] ?? string.Empty }
			};
		}

		static List<string> CarsOfCategory(string category)
		{
			return Catalog().Where(i => i.ItemId.StartsWith("CAR_") && (string)JObject.Parse(i.CustomData)["ShopCategory"] == category)
				.Select(i => i.ItemId).ToList();
		}

		/// <summary>The car in the client's JSONCarResult shape.</summary>
		static JObject FlatCar(ItemInstance car)
		{
			string stats;
			car.CustomData.TryGetValue("Stats", out stats);
			return new JObject
			{
				["item"] = car.ItemInstanceId,
				["body"] = car.CustomData["Body"],
				["components"] = car.CustomData["Components"],
				["custom"] = car.CustomData["Custom"],
				["facade"] = car.CustomData["Facade"],
				["perks"] = car.CustomData["Perks"],
				["statistics"] = stats,
				["rarity"] = car.CustomData["Rarity"]
			};
		}

		/// <summary>The car as {"ID": instance ID, "carData": custom data}.</summary>
		static JObject CarData(ItemInstance car)
		{
			return new JObject { ["ID"] = car.ItemInstanceId, ["carData"] = JObject.FromObject(car.CustomData) };
		}

		// Garage

		static JObject SelectCar(PlayerRecord player, JObject args)
		{
			string id = (string)args["id"];
			if (Car(player, id) == null)
			{
				return Fail();
			}
			player.ReadOnlyData["SelectedCar"] = id;
			return Ok();
		}

		static JObject UpdateCar(PlayerRecord player, JObject args)
		{
			ItemInstance car = Car(player, (string)args["playFabID"]);
			if (car == null)
			{
				return Fail();
			}
			car.CustomData["Custom"] = (string)args["playFabCustomData"];
			return Ok();
		}

		static JObject ScrapCar(PlayerRecord player, JObject args)
		{
			string id = (string)args["ID"];
			ItemInstance car = Car(player, id);
			if (car == null)
			{
				return Fail();
			}
			player.Inventory.Remove(car);
			if (ReadOnly(player, "SelectedCar") == id)
			{
				player.ReadOnlyData.Remove("SelectedCar");
			}
			return Ok();
		}

		static JObject BuySlot(PlayerRecord player, JObject args)
		{
			int extra = ExtraSlots(player);
			int price = int.Parse(Title("SlotBuyPriceAdd")) + extra * int.Parse(Title("SlotBuyPriceMultiplier"));
			if (int.Parse(Title("StartingSlots")) + extra >= int.Parse(Title("MaxSlots")) || Currency(player, "GM") < price)
			{
				return Fail();
			}

			AddCurrency(player, "GM", -price);
			ItemInstance slot = player.Inventory.Find(i => i.ItemId == "SLOT");
			if (slot == null)
			{
				Grant(player, "SLOT");
			}
			else
			{
				slot.RemainingUses = (slot.RemainingUses ?? 0) + 1;
			}

			JObject answer = Ok();
			answer["currencyKey"] = "GM";
			answer["currencyAmount"] = Currency(player, "GM");
			return answer;
		}

		/// <summary>
		/// One rarity up (C, S, R, L) with one more perk, drawn from the internal "UpgradePerks"
		/// list, in a slot of the perk's category; the price is the catalogue's UPGRADECAR_ item for
		/// the car's rarity.
		/// </summary>
		static JObject UpgradeCar(PlayerRecord player, JObject args)
		{
			ItemInstance car = Car(player, (string)args["ID"]);
			if (car == null)
			{
				return Fail();
			}

			List<string> perks = car.CustomData["Perks"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			List<JToken> choices = Internal("UpgradePerks").Where(p => !perks.Contains((string)p["Name"])).ToList();
			if (perks.Count >= 3 || choices.Count == 0)
			{
				return Fail();
			}

			JObject answer = Pay(player, CatalogItem("UPGRADECAR_" + "CSR"[perks.Count]));
			if (answer == null)
			{
				return Fail();
			}

			JToken perk = choices[s_random.Next(choices.Count)];
			string rarity = "SRL"[perks.Count].ToString();
			perks.Add((string)perk["Name"]);
			List<string> body = car.CustomData["Body"].Split(',').ToList();
			while (body.Count < 5)
			{
				body.Add(string.Empty);
			}
			body[3] = rarity;
			body[4] += (string)perk["Slot"];
			car.CustomData["Body"] = string.Join(",", body);
			car.CustomData["Rarity"] = rarity;
			car.CustomData["Perks"] = string.Join(",", perks);
			car.ItemClass = rarity;

			string stored;
			JArray found = player.UserData.TryGetValue("Perks", out stored) ? JArray.Parse(stored) : new JArray();
			if (!found.Any(p => (string)p == (string)perk["Name"]))
			{
				found.Add(perk["Name"]);
			}
			player.UserData["Perks"] = found.ToString(Formatting.None);

			answer["itemID"] = car.ItemInstanceId;
			answer["rarity"] = rarity;
			answer["perk"] = perk["Name"];
			answer["perkSlot"] = perk["Slot"];
			return answer;
		}

		/// <summary>
		/// The upload is stored on the player's current car (the selected one, else the first) when
		/// it is of the same model; otherwise only an admin's upload is added as a new car.
		/// </summary>
		static JObject UploadCarWithPerks(PlayerRecord player, JObject args)
		{
			JObject d = JObject.Parse((string)args["definition"]);
			ItemInstance car = Car(player, ReadOnly(player, "SelectedCar")) ?? Cars(player).FirstOrDefault();
			if (car != null && car.CustomData["Body"].Split(',')[0] == (string)d["MakeModel"])
			{
				foreach (KeyValuePair<string, string> field in DataFromDefinition(d, car.CustomData["Custom"].Split(',')[4] + ",-1,-1"))
				{
					car.CustomData[field.Key] = field.Value;
				}
				car.ItemClass = car.CustomData["Rarity"];
			}
			else if (IsAdmin(player))
			{
				car = CarFromDefinition(player, (string)args["definition"]);
			}
			else
			{
				return Fail();
			}
			JObject answer = CarData(car);
			answer["success"] = true;
			return answer;
		}

		// Shop

		static JObject PurchaseContainer(PlayerRecord player, JObject args)
		{
			CatalogItem item = CatalogItem((string)args["ID"]);
			if (item == null || item.Container == null || item.VirtualCurrencyPrices == null)
			{
				return Fail();
			}

			JObject answer = Pay(player, item);
			if (answer == null)
			{
				return Fail();
			}

			string content = Pick(item.Container.ItemContents);
			Grant(player, content);
			answer["item"] = content;
			return answer;
		}

		static JObject RollNewCar(PlayerRecord player, JObject args)
		{
			CatalogItem item = CatalogItem((string)args["ID"]);
			if (item == null || item.Container == null || item.VirtualCurrencyPrices == null || FreeSlots(player) <= 0)
			{
				return Fail();
			}

			JObject answer = Pay(player, item);
			if (answer == null)
			{
				return Fail();
			}

			answer.Merge(FlatCar(NewCar(player, Pick(item.Container.ItemContents))));
			return answer;
		}

		/// <summary>Opens one CARPACK item from the inventory: its catalogue contents become cars.</summary>
		static JObject UnpackCarPack(PlayerRecord player, JObject args)
		{
			ItemInstance pack = player.Inventory.Find(i => i.ItemId == "CARPACK");
			if (pack == null)
			{
				return Fail();
			}

			player.Inventory.Remove(pack);
			JObject answer = Ok();
			answer["cars"] = new JArray(CatalogItem("CARPACK").Container.ItemContents.Select(id => CarData(NewCar(player, id))));
			return answer;
		}

		// Tutorial: the internal "TutorialCars" list holds the catalogue models offered.

		static JObject FinishTutorial(PlayerRecord player, JObject args)
		{
			if (Cars(player).Count > 0)
			{
				return Fail();
			}

			int team = (int?)args["tutorialJoinTeam"] ?? -1;
			player.ReadOnlyData["Team"] = (team >= 0 ? team : s_random.Next(0, 3)).ToString();
			ItemInstance car = NewCar(player, (string)Internal("TutorialCars")[0]);
			player.ReadOnlyData["SelectedCar"] = car.ItemInstanceId;
			JObject answer = FlatCar(car);
			answer["success"] = true;
			return answer;
		}

		static JObject FinishTutorialNew(PlayerRecord player, JObject args)
		{
			if (Cars(player).Count > 0)
			{
				return Fail();
			}

			JArray cars = (JArray)Internal("TutorialCars");
			int index = Math.Max(0, Math.Min((int?)args["fakeIndex"] ?? 0, cars.Count - 1));
			ItemInstance car = NewCar(player, (string)cars[index]);
			player.ReadOnlyData["SelectedCar"] = car.ItemInstanceId;
			JObject answer = Ok();
			answer["car"] = CarData(car);
			return answer;
		}

		// Daily gift: "DailyRewardNext" holds the six offered rewards ("Type:value:desirability"),
		// "DailyRewardNextDate" when the next may be taken, "DailyRewardCount" how many were taken.

		static bool DailyRewardReady(PlayerRecord player)
		{
			string next = ReadOnly(player, "DailyRewardNextDate");
			return next == null || ParseUtc(next) <= DateTime.UtcNow;
		}

		static string DailyRewardName(JToken reward)
		{
			return (string)reward["Name"] + ":" + (int)reward["Desirability"];
		}

		/// <summary>
		/// Draws the next six rewards by "Chance" and sets the next date from "DailyRewardTiming"
		/// ("h:m:s", or "m:s" read as minutes, as the client reads them): the client times the first
		/// gift with the first entry, so the gift after the n-th waits for entry n (the last repeats).
		/// </summary>
		static void AdvanceDailyReward(PlayerRecord player, JObject answer)
		{
			JArray rewards = JArray.Parse(Title("DailyRewards"));
			int total = rewards.Sum(r => (int?)r["Chance"] ?? 0);
			JArray next = new JArray();
			while (next.Count < 6)
			{
				int roll = s_random.Next(total);
				next.Add(DailyRewardName(rewards.First(r => (roll -= (int?)r["Chance"] ?? 0) < 0)));
			}

			JArray timing = JArray.Parse(Title("DailyRewardTiming"));
			int count = ReadOnlyInt(player, "DailyRewardCount");
			string[] wait = ((string)timing[Math.Min(count + 1, timing.Count - 1)]).Split(':');
			int minutes = wait.Length == 3 ? int.Parse(wait[0]) * 60 + int.Parse(wait[1]) : wait.Length == 2 ? int.Parse(wait[0]) : 0;
			string date = DateTime.UtcNow.AddMinutes(minutes).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

			player.ReadOnlyData["DailyRewardNext"] = next.ToString(Formatting.None);
			player.ReadOnlyData["DailyRewardNextDate"] = date;
			player.ReadOnlyData["DailyRewardCount"] = (count + 1).ToString();
			answer["NextList"] = next;
			answer["NextDate"] = date;
		}

		static JObject ClaimDailyReward(PlayerRecord player, JObject args)
		{
			if (!DailyRewardReady(player))
			{
				return Fail();
			}

			string stored = ReadOnly(player, "DailyRewardNext");
			List<string> offered = stored != null
				? JArray.Parse(stored).Select(r => (string)r).ToList()
				: JArray.Parse(Title("DailyRewards")).SelectMany(r => Enumerable.Repeat(DailyRewardName(r), (int?)r["First"] ?? 0)).ToList();
			int index = s_random.Next(offered.Count);
			string[] reward = offered[index].Split(':');

			JObject answer = Ok();
			answer["Reward"] = offered[index];
			answer["Index"] = index;
			answer["Car"] = new JObject();
			switch (reward[0])
			{
				case "Coins":
					AddCurrency(player, "CN", int.Parse(reward[1]));
					break;
				case "Gems":
					AddCurrency(player, "GM", int.Parse(reward[1]));
					break;
				case "Car":
					answer["Car"] = FlatCar(NewCar(player, Pick(CarsOfCategory(reward[1]))));
					break;
			}

			AdvanceDailyReward(player, answer);
			return answer;
		}

		static JObject SellDailyReward(PlayerRecord player, JObject args)
		{
			if (!DailyRewardReady(player))
			{
				return Fail();
			}

			int gems = int.Parse(Title("DailyRewardSellGems"));
			AddCurrency(player, "GM", gems);
			JObject answer = Ok();
			answer["Gems"] = gems;
			AdvanceDailyReward(player, answer);
			return answer;
		}

		/// <summary>
		/// The prize of a finished tournament in title data "TimedEvents" (by its tournamentStatLB)
		/// for the player's rank on that statistic, once; the read-only key of that name marks it paid.
		/// </summary>
		static JObject CollectReward(PlayerRecord player, JObject args)
		{
			string id = (string)args["tournamentId"];
			JToken tournament = JArray.Parse(Title("TimedEvents")).FirstOrDefault(e => (string)e["tournamentStatLB"] == id);
			if (id == null || tournament == null || ParseUtc((string)tournament["endDate"]) > DateTime.UtcNow
				|| player.ReadOnlyData.ContainsKey(id) || !player.Statistics.ContainsKey(id))
			{
				return Fail();
			}

			int rank = Leaderboard(id).FindIndex(e => e.PlayFabId == player.PlayFabId) + 1;
			JToken prize = tournament["tournamentRewards"].FirstOrDefault(r => (int)r["topPlaces"] >= rank) ?? new JObject();
			int coins = (int?)prize["coins"] ?? 0;
			int gems = (int?)prize["gems"] ?? 0;
			string item = (string)prize["item"] ?? string.Empty;
			AddCurrency(player, "CN", coins);
			AddCurrency(player, "GM", gems);
			player.ReadOnlyData[id] = "Rewarded";

			JObject answer = Ok();
			answer["coins"] = coins;
			answer["gems"] = gems;
			answer["item"] = item;
			if (item != string.Empty)
			{
				player.Inventory.Add(new ItemInstance { ItemId = item, ItemInstanceId = NewId() });
			}
			if (prize["car"] != null)
			{
				answer["car"] = CarData(CarFromDefinition(player, ((string)prize["car"]).Replace("\\\"", "\"")));
			}
			return answer;
		}

		// Daily coins: sharing once a day, shop ads up to "ShopAdMaxWatchPerDay", doubler ads as
		// many as the first list of "DoublerAdConfig" holds (its AdditionReward coins).

		static JObject GiveCoinForShare(PlayerRecord player, JObject args)
		{
			JObject answer = ReadOnly(player, "DailyShareCoin") == Today ? Fail() : Ok();
			if ((bool)answer["success"])
			{
				AddCurrency(player, "CN", int.Parse(Title("CoinsForShare")));
				player.ReadOnlyData["DailyShareCoin"] = Today;
			}
			answer["currentDate"] = Today;
			return answer;
		}

		static JObject WatchAd(PlayerRecord player, JObject args)
		{
			int watched = CountToday(player, "ShopAdsWatched") + 1;
			if (watched > int.Parse(Title("ShopAdMaxWatchPerDay")))
			{
				return Fail();
			}

			AddCurrency(player, "CN", int.Parse(Title("ShopAdCoins")));
			player.ReadOnlyData["ShopAdsWatched"] = Today + "," + watched;
			JObject answer = Ok();
			answer["watched"] = watched;
			answer["currentDate"] = Today;
			return answer;
		}

		static JObject WatchDoublerAd(PlayerRecord player, JObject args)
		{
			int watched = CountToday(player, "DoublerAdsWatched");
			JToken rewards = JArray.Parse(Title("DoublerAdConfig")).First()["Rewards"];
			if (watched >= rewards.Count())
			{
				return Fail();
			}

			int coins = (int?)rewards[watched]["AdditionReward"] ?? 0;
			AddCurrency(player, "CN", coins);
			player.ReadOnlyData["DoublerAdsWatched"] = Today + "," + (watched + 1);
			JObject answer = Ok();
			answer["coins"] = coins;
			return answer;
		}

		// Missions: "Mission" is the index into title data "Missions", "MissionProgress" its
		// progress, "MissionCap" the missions played in the current period.

		static JObject SwapMission(PlayerRecord player, JObject args)
		{
			int count = JArray.Parse(Title("Missions")).Count;
			int next = count > 1 ? (ReadOnlyInt(player, "Mission") + 1 + s_random.Next(count - 1)) % count : 0;
			player.ReadOnlyData["Mission"] = next.ToString();
			player.ReadOnlyData["MissionProgress"] = "0";
			JObject answer = Ok();
			answer["newMissionIndex"] = next;
			return answer;
		}

		static JObject MissionAdRenew(PlayerRecord player, JObject args)
		{
			if (ReadOnly(player, "MissionCap") != null)
			{
				player.ReadOnlyData["MissionCap"] = Math.Max(0, ReadOnlyInt(player, "MissionCap") - 1).ToString();
			}
			return Ok();
		}

		static JObject MissionDebugSet(PlayerRecord player, JObject args)
		{
			if (!IsAdmin(player))
			{
				return Fail();
			}
			player.ReadOnlyData["Mission"] = ((int)args["index"]).ToString();
			player.ReadOnlyData["MissionProgress"] = "0";
			return Ok();
		}

		// Player state

		static JObject ComboUpdate(PlayerRecord player, JObject args)
		{
			player.UserData["Combo"] = (string)args["combo"];
			return Ok();
		}

		static JObject VipUpdate(PlayerRecord player, JObject args)
		{
			player.ReadOnlyData["VipExpiry"] = (string)args["date"];
			return Ok();
		}

		/// <summary>Bit 0 of "Flair" is VIP.</summary>
		static JObject CheckFlairs(PlayerRecord player, JObject args)
		{
			int flair = ReadOnlyInt(player, "Flair");
			player.ReadOnlyData["Flair"] = (IsVip(player) ? flair | 1 : flair & ~1).ToString();
			return Ok();
		}

		static JObject GetLevelForPlayer(PlayerRecord player, JObject args)
		{
			PlayerRecord other = Players.Find(p => p.PlayFabId == (string)args["id"]);
			if (other == null)
			{
				return Fail();
			}

			int level;
			float points;
			other.Statistics.TryGetValue("XPLevel", out level);
			float.TryParse(ReadOnly(other, "XPCurrent"), NumberStyles.Float, CultureInfo.InvariantCulture, out points);
			JObject answer = Ok();
			answer["XPLevel"] = level;
			answer["XPCurrent"] = (int)points;
			return answer;
		}
	}
}
