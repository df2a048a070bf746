/*
 * Part of the stand-in of the game's server: what it keeps in memory (users with wallets, ownership,
 * scores, chests, achievements and daily-reward state; members and organisations) and the seed it starts
 * from: the data files of a seed folder (the catalogue, achievements, daily rewards and bot names) and the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	/// <summary>One player as the server keeps it.</summary>
	sealed class User
	{
		public string Id, DeviceId, Username, FirstName, LastName, FacebookId, Language = "en";
		public readonly Dictionary<string, int> Wallet = new Dictionary<string, int> { ["coins"] = 0, ["premium_currency"] = 0, ["soft_currency"] = 0 };
		public readonly List<JsonObject> Transactions = new List<JsonObject>();
		public readonly JsonObject Custom = new JsonObject();
		public readonly Dictionary<string, int> Scores = new Dictionary<string, int>();
		public readonly HashSet<string> Friends = new HashSet<string>();
		/// <summary>Keyed "category/product".</summary>
		public readonly Dictionary<string, (int Quantity, bool Activated)> Owned = new Dictionary<string, (int, bool)>();
		public readonly List<ChestRec> Chests = new List<ChestRec>();
		public DateTime FreeChestAt = DateTime.MinValue;
		public readonly Dictionary<string, int> AchValues = new Dictionary<string, int>(), AchPrevious = new Dictionary<string, int>();
		/// <summary>Keyed "achievement/threshold index".</summary>
		public readonly HashSet<string> AchClaimed = new HashSet<string>();
		public readonly Dictionary<string, string> AchTokens = new Dictionary<string, string>();
		public DateTime StrikeStart = DateTime.MinValue, LastCheckin = DateTime.MinValue;
		public int MaxStrike;
		public bool ShouldRestore;
		/// <summary>Daily reward action tokens by token text; data.day is the day index.</summary>
		public readonly Dictionary<string, JsonObject> DailyTokens = new Dictionary<string, JsonObject>();
		public readonly HashSet<int> DailyClaimed = new HashSet<int>();
	}

	/// <summary>One chest a user owns.</summary>
	sealed class ChestRec
	{
		public string Id, ProductId;
		public bool Activated;
		public double ActivatedAt;
		public JsonArray Products;
	}

	/// <summary>A back-office member.</summary>
	sealed class Member
	{
		public string Id, Mail, Password, FirstName, LastName, Token;
		public readonly List<string> Organizations = new List<string>();
	}

	public sealed partial class GameServer
	{
		const string SEED = @"{
 ""restore_price"": {
  ""coins"": { ""active"": true, ""price"": 100 }, ""premium_currency"": { ""active"": true, ""price"": 5 },
  ""soft_currency"": { ""active"": false, ""price"": 0 }, ""iap"": { ""active"": true, ""price"": 0.99, ""currency"": ""USD"", ""sku"": ""daily_reward_restore"" } },
 ""organization"": { ""name"": ""Studio"", ""slug"": ""studio"", ""icon_url"": ""{media}/studio.png"" },
 ""applications"": [ [""game"", ""Game"", ""com.example.game""], [""puzzle-pop"", ""Puzzle Pop"", ""com.example.puzzlepop""], [""tiny-racer"", ""Tiny Racer"", ""com.example.tinyracer""] ],
 ""users"": [ [""Alice"", ""Martin"", ""fb_alice""], [""Albert"", ""Stone"", ""fb_albert""], [""Bob"", ""Lee"", ""fb_bob""], [""Carla"", ""Diaz"", ""fb_carla""] ]
}";
		static readonly string[] CategoryFlags = { "hasAssets", "buyable", "consommable", "activable", "multiOwnership", "stacked", "isCustomizable", "inChest" };
		const string DefaultUserId = "user-1";

		JsonObject catalogue, achievements, restorePrice, organizationSeed;
		JsonArray dailyRewards;
		List<JsonObject> applications;
		List<string> usernames;
		readonly Dictionary<string, User> users = new Dictionary<string, User>(), tokens = new Dictionary<string, User>(), devices = new Dictionary<string, User>();
		readonly Dictionary<string, Member> members = new Dictionary<string, Member>();
		readonly Dictionary<string, JsonObject> organizations = new Dictionary<string, JsonObject>();
		readonly Dictionary<string, JsonNode> liveOps = new Dictionary<string, JsonNode>();
		readonly Dictionary<string, Upload> media = new Dictionary<string, Upload>();
		readonly Random random = new Random(1);
		int nextId;

		#region Seed
		/// <summary>Builds the seed from shop_catalogue.json, achievements.json, daily_reward.json and bot_names.json in seedDir (by default the repository's src/StreamingAssets).</summary>
		void Seed(string seedDir)
		{
			JsonObject seed = JsonNode.Parse(SEED.Replace("{media}", Url + "/media")).AsObject();
			JsonNode FromFile(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(seedDir ?? Path.Combine(AppContext.BaseDirectory, "../../../../../src/StreamingAssets"), name)));

			JsonNode shop = FromFile("shop_catalogue.json");
			if (shop is JsonArray wrapped) shop = wrapped[0];
			catalogue = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kv in shop.AsObject()) catalogue[kv.Key] = NormCategory(kv.Key, kv.Value);
			achievements = (JsonObject)FromFile("achievements.json");
			dailyRewards = (JsonArray)FromFile("daily_reward.json");
			usernames = FromFile("bot_names.json").AsArray().Select(n => Str(n)).ToList();
			restorePrice = (JsonObject)Clone(seed["restore_price"]);
			organizationSeed = (JsonObject)Clone(seed["organization"]);

			applications = new List<JsonObject>();
			foreach (JsonNode a in seed["applications"].AsArray())
			{
				string slug = Str(a[0]), id = Str(a[2]);
				JsonObject medias = new JsonObject();
				foreach ((string format, int w, int h) in new[] { ("popup", 600, 900), ("hub_feature", 1024, 500), ("video_404_434", 404, 434) })
					medias[format] = new JsonObject { ["url"] = Url + "/media/" + slug + "_" + format + ".png", ["width"] = w, ["height"] = h };
				applications.Add(new JsonObject
				{
					["name"] = Str(a[1]), ["slug"] = slug, ["androidAppId"] = id, ["iosAppId"] = "id" + (1000 + applications.Count),
					["icon_url"] = Url + "/media/" + slug + ".png",
					["organization"] = new JsonObject { ["name"] = Str(organizationSeed["name"]), ["slug"] = Str(organizationSeed["slug"]) },
					["cross_promotion"] = new JsonObject
					{
						["medias"] = medias,
						["links"] = new JsonObject { ["android"] = "market://details?id=" + id, ["ios"] = "itms-apps://apps.apple.com/app/id" + (1000 + applications.Count) },
						["impression_tracking_links"] = new JsonObject { ["android"] = Url + "/impression/" + slug, ["ios"] = Url + "/impression/" + slug }
					},
					["modules_config"] = new JsonObject { ["chests"] = new JsonObject { ["nbSlots"] = 4 } }
				});
			}
			JsonObject org = (JsonObject)Clone(organizationSeed);
			org["applications"] = new JsonArray(applications.Select(a => (JsonNode)JsonValue.Create(Str(a["slug"]))).ToArray());
			organizations[Str(org["slug"])] = org;

			NewUser(DefaultUserId);
			foreach (JsonNode u in seed["users"].AsArray())
			{
				User user = NewUser(null);
				user.Username = Str(u[0]);
				user.FirstName = Str(u[0]);
				user.LastName = Str(u[1]);
				user.FacebookId = Str(u[2]);
			}
		}

		JsonObject NormCategory(string id, JsonNode node)
		{
			JsonObject category;
			JsonArray products;
			if (node is JsonArray array)
			{
				category = array.Count > 0 && array[0]["category"] is JsonObject head ? (JsonObject)Clone(head) : new JsonObject();
				products = array;
			}
			else
			{
				category = (JsonObject)Clone(node);
				products = category["products"] as JsonArray;
			}
			category["category_id"] = id;
			category["name"] ??= id;
			category["name_locale"] ??= id.ToUpperInvariant();
			category["icon_url"] ??= Url + "/media/" + id + ".png";
			foreach (string flag in CategoryFlags) category[flag] ??= false;
			category["multiActivations"] ??= 0;
			category["fields"] ??= new JsonArray();
			JsonArray list = new JsonArray();
			foreach (JsonNode p in products ?? new JsonArray())
				if (p is JsonObject) list.Add(NormProduct(id, (JsonObject)Clone(p)));
			category["products"] = list;
			return category;
		}

		JsonObject NormProduct(string categoryId, JsonObject p)
		{
			string id = Str(p["product_id"]);
			p["category_id"] = categoryId;
			p["product_id"] = id;
			p["level"] ??= 0;
			p["promotion"] ??= 0;
			p["name"] ??= id;
			p["name_locale"] ??= (categoryId + "_" + id).ToUpperInvariant();
			p["icon_url"] ??= Url + "/media/" + categoryId + "_" + id + ".png";
			p["assets"] ??= new JsonObject();
			p["prices"] ??= new JsonObject();
			p["notBuyable"] ??= false;
			p["notInChest"] ??= false;
			p["released"] ??= true;
			p["order"] ??= 0;
			p["custom"] ??= new JsonObject();
			p["tags"] ??= new JsonArray();
			p["achievement_ids"] ??= new JsonArray();
			p.Remove("quantity");
			p.Remove("activated");
			p.Remove("category");
			return p;
		}
		#endregion

		#region Users
		/// <summary>For tests: moves every player's daily-reward dates the given number of days back, as if they had not played since.</summary>
		public void PassDays(int days)
		{
			foreach (User u in users.Values.Where(u => u.StrikeStart != DateTime.MinValue))
			{
				u.StrikeStart = u.StrikeStart.AddDays(-days);
				u.LastCheckin = u.LastCheckin.AddDays(-days);
			}
		}

		User NewUser(string id)
		{
			nextId++;
			User user = new User { Id = id ?? "user-" + nextId, Username = "Player" + nextId };
			while (users.ContainsKey(user.Id)) user.Id = "user-" + ++nextId;
			users[user.Id] = user;
			foreach (JsonObject p in AllProducts().Where(p => p["tags"].AsArray().Any(t => Str(t) == "default")))
				user.Owned[Str(p["category_id"]) + "/" + Str(p["product_id"])] = (1, true);
			return user;
		}

		/// <summary>The caller: by "token", then "device_id"/"deviceId", then "session_id"/"user_id"; an unknown one becomes a
		/// new user bound to what it sent; a request with none of them is the default user.</summary>
		User ResolveUser(Req req)
		{
			string token = req.S("token"), device = req.S("device_id") ?? req.S("deviceId"), id = req.S("session_id") ?? req.S("user_id");
			User user = null;
			if (token != null) tokens.TryGetValue(token, out user);
			if (user == null && device != null) devices.TryGetValue(device, out user);
			if (user == null && id != null) users.TryGetValue(id, out user);
			if (user == null) user = token == null && device == null && id == null ? users[DefaultUserId] : NewUser(id);
			if (token != null && !tokens.ContainsKey(token)) tokens[token] = user;
			if (device != null && !devices.ContainsKey(device)) devices[device] = user;
			user.DeviceId ??= device;
			return user;
		}

		JsonObject PublicUser(User u) => new JsonObject
		{
			["id"] = u.Id, ["username"] = u.Username, ["slug"] = u.Username?.ToLowerInvariant(), ["firstname"] = u.FirstName,
			["lastname"] = u.LastName, ["gender"] = 0, ["birthdate"] = null, ["facebook_id"] = u.FacebookId,
			["picture"] = Url + "/media/user_" + u.Id + ".png"
		};

		JsonObject SelfUser(User u)
		{
			JsonObject json = PublicUser(u);
			json["friendship_friends"] = u.Friends.Count;
			json["isAnonymous"] = u.FirstName == null;
			json["language"] = u.Language;
			json["hard_language"] = false;
			json["not_seen"] = 0;
			foreach (KeyValuePair<string, int> w in u.Wallet) json[w.Key] = w.Value;
			json["daily_reward_strike_start"] = Date(u.StrikeStart);
			json["last_checkin"] = Date(u.LastCheckin);
			json["max_strike"] = u.MaxStrike;
			return json;
		}

		static string Date(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

		static double UnixNow => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		#endregion

		#region Catalogue, ownership, money
		IEnumerable<JsonObject> AllProducts() => catalogue.Select(kv => kv.Value["products"].AsArray()).SelectMany(a => a.Cast<JsonObject>());

		JsonObject Category(string id) => id != null && catalogue[id] is JsonObject c ? c : throw new ApiError(300, "Category not found: " + id);

		JsonObject Product(string categoryId, string productId) =>
			Category(categoryId)["products"].AsArray().Cast<JsonObject>().FirstOrDefault(p => Str(p["product_id"]) == productId)
			?? throw new ApiError(300, "Product not found: " + categoryId + "/" + productId);

		JsonObject CategoryHead(string id)
		{
			JsonObject head = (JsonObject)Clone(Category(id));
			head.Remove("products");
			head.Remove("is_complete");
			return head;
		}

		(int Quantity, bool Activated) Owned(User u, string categoryId, string productId)
		{
			if (categoryId == "chests") return (u.Chests.Count(c => c.ProductId == productId), false);
			return u.Owned.TryGetValue(categoryId + "/" + productId, out var o) ? o : (0, false);
		}

		/// <summary>A product as the client reads it, with the user's quantity and activation (none for admin reads).</summary>
		JsonObject View(JsonObject product, User u)
		{
			JsonObject view = (JsonObject)Clone(product);
			string categoryId = Str(product["category_id"]);
			(int quantity, bool activated) = u == null ? (0, false) : Owned(u, categoryId, Str(product["product_id"]));
			view["quantity"] = quantity;
			view["activated"] = activated;
			view["category"] = CategoryHead(categoryId);
			return view;
		}

		JsonObject CategoryView(string id, User u, Func<JsonObject, bool> filter = null)
		{
			JsonObject view = CategoryHead(id);
			view["is_complete"] = filter == null;
			view["products"] = new JsonArray(Category(id)["products"].AsArray().Cast<JsonObject>().Where(filter ?? (p => true)).Select(p => (JsonNode)View(p, u)).ToArray());
			return view;
		}

		/// <summary>Gives a product to a user (chests become owned chests, packs give their content) and returns its view.</summary>
		JsonObject Grant(User u, string categoryId, string productId, int quantity)
		{
			JsonObject product = Product(categoryId, productId);
			quantity = Math.Max(1, quantity);
			if (categoryId == "chests")
			{
				for (int i = 0; i < quantity; i++) u.Chests.Add(new ChestRec { Id = "chest-" + ++nextId, ProductId = productId });
			}
			else
			{
				(int owned, bool activated) = Owned(u, categoryId, productId);
				u.Owned[categoryId + "/" + productId] = (Bool(Category(categoryId)["multiOwnership"]) ? owned + quantity : 1, activated);
			}
			if (product["content"] is JsonArray content)
				foreach (JsonNode item in content) Grant(u, Str(item["category_id"]), Str(item["product_id"]), Int(item["quantity"]));
			return View(product, u);
		}

		/// <summary>"coins", "premium_currency", "soft_currency" or "IAP", from either those names or CURRENCY names.</summary>
		static string Currency(string name)
		{
			switch ((name ?? "").ToLowerInvariant())
			{
				case "coins": return "coins";
				case "premium": case "premium_currency": return "premium_currency";
				case "soft": case "soft_currency": return "soft_currency";
				case "iap": return "IAP";
				default: throw new ApiError(408, "Unknown currency: " + name);
			}
		}

		/// <summary>Adds (or with a negative amount takes) money and keeps the transaction; refuses to go below zero.</summary>
		JsonObject Transact(User u, string currency, int amount, int source)
		{
			if (currency != "IAP")
			{
				if (u.Wallet[currency] + amount < 0)
					throw new ApiError(currency == "coins" ? 703 : 711, "Not enough " + currency + ": " + u.Wallet[currency] + " < " + -amount);
				u.Wallet[currency] += amount;
			}
			JsonObject transaction = new JsonObject { ["amount"] = amount, ["source"] = source, ["date"] = (int)UnixNow, ["currency"] = currency };
			u.Transactions.Add(transaction);
			return new JsonObject { [currency] = currency == "IAP" ? 0 : u.Wallet[currency], ["coins_transaction"] = Clone(transaction) };
		}
		#endregion
	}
}
