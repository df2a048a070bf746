/*
 * Part of the stand-in of the game's server: the route table and one handler per route. A handler reads
 * the form fields its caller sends and returns the reply's "data"; throwing ApiError gives status 0.
 *
 * Routes that src/ does not fix, chosen here for the new client classes (fields -> data):
 *   /user/session/create    {device_id|deviceId, username?}                          -> {id, token, deviceId, now, isAnonymous, profile}
 *   /application/get        {app_slug?}                                              -> {application}   (modules_config.chests.nbSlots)
 *   /liveops/get            {key}                                                    -> {key, config}   (/admin/liveops/set {key, config})
 *   /shop/product/add       {category_id, product_id, quantity?}                     -> {product}
 *   /shop/product/activate  {category_id, product_id, activated?}                    -> {product, products}
 *   /shop/product/get/owned {category_id?}                                           -> {products}
 *   /achievements/set       {achievement_id, value}                                  -> {achievement, user_value, action_tokens}
 *   /achievements/claim     {achievement_id, action_token?, claim_from_scratch?}     -> {products, profile, achievement}
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStub
{
	public sealed partial class GameServer
	{
		static readonly HashSet<string> SessionFields = new HashSet<string> { "Fill", "token", "device_id", "deviceId", "session_id", "user_id", "app_slug", "appSlug" };
		Dictionary<string, Func<Req, JsonNode>> routes;

		void BuildRoutes()
		{
			routes = new Dictionary<string, Func<Req, JsonNode>>
			{
				// Account, friends, custom data, money, ranks
				["/user/session/create"] = SessionCreate,
				["/user/get/profile"] = Profile,
				["/friendship/search"] = FriendshipSearch,
				["/friendship/add/facebook"] = FriendshipAdd,
				["/friendship/add/facebook/friends"] = FriendshipAdd,
				["/custom_user_data/send"] = CustomDataSend,
				["/custom_user_data/get"] = CustomDataGet,
				["/money_transaction/earn"] = r => new JsonObject { ["transaction"] = Transact(r.User, Currency(r.Need("currency")), Amount(r), r.I("source")) },
				["/money_transaction/pay"] = r => new JsonObject { ["transaction"] = Transact(r.User, Currency(r.Need("currency")), -Amount(r), r.I("source")) },
				["/ranking/send/score"] = RankingSend,
				["/ranking/get"] = r => Ranking(r, false),
				["/ranking/get/global"] = r => Ranking(r, false),
				["/ranking/get/friends"] = r => Ranking(r, true),
				// Achievements
				["/achievements/get"] = r => new JsonObject { ["achievements"] = AchievementsView(r.User), ["user_values"] = new JsonObject(r.User.AchValues.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value))) },
				["/admin/achievements/get"] = r => new JsonObject { ["achievements"] = AchievementsView(null) },
				["/achievements/set"] = AchievementSet,
				["/achievements/claim"] = AchievementClaim,
				// Shop
				["/shop/product/get/all/ownership"] = r => new JsonObject { ["products"] = CatalogueView(r.User) },
				["/admin/shop/product/get/all"] = r => new JsonObject { ["products"] = CatalogueView(null) },
				["/shop/category/get/all"] = r => new JsonObject { ["categories"] = new JsonArray(catalogue.Select(kv => (JsonNode)CategoryView(kv.Key, r.User)).ToArray()) },
				["/admin/shop/category/get/all"] = r => new JsonObject { ["categories"] = new JsonArray(catalogue.Select(kv => (JsonNode)CategoryView(kv.Key, null)).ToArray()) },
				["/shop/product/get/category"] = r => CategoryView(r.Need("category_id"), r.User),
				["/admin/shop/category/get/one"] = r => new JsonObject { ["category"] = CategoryView(r.Need("category_id"), null) },
				["/shop/product/get/category/level"] = r => CategoryView(r.Need("category_id"), r.User, p => Int(p["level"]) == r.I("level")),
				["/admin/shop/product/get/category/level"] = r => CategoryView(r.Need("category_id"), null, p => Int(p["level"]) == r.I("level")),
				["/shop/product/get/one"] = r => new JsonObject { ["product"] = View(Product(r.Need("category_id"), r.Need("product_id")), r.User) },
				["/admin/shop/product/get/one"] = r => new JsonObject { ["product"] = View(Product(r.Need("category_id"), r.Need("product_id")), null) },
				["/shop/product/get/owned"] = OwnedProducts,
				["/shop/product/add"] = r => new JsonObject { ["product"] = Grant(r.User, r.Need("category_id"), r.Need("product_id"), r.I("quantity", 1)) },
				["/shop/product/activate"] = ShopActivate,
				["/admin/shop/category/create"] = r => SaveCategory(r, true),
				["/admin/shop/category/update"] = r => SaveCategory(r, false),
				["/admin/shop/product/create"] = r => new JsonObject { ["product"] = SaveProduct(r, r.Need("category_id"), true) },
				["/admin/shop/product/update"] = r => new JsonObject { ["product"] = SaveProduct(r, r.Need("category_id"), false) },
				["/admin/shop/product/asset/add"] = SaveAsset,
				["/admin/shop/product/asset/update"] = SaveAsset,
				["/admin/shop/product/asset/remove"] = SaveAsset,
				["/admin/product_packs/create"] = r => new JsonObject { ["product_packs"] = SaveProduct(r, "product_packs", true) },
				["/admin/product_packs/update"] = r => new JsonObject { ["product_packs"] = SaveProduct(r, "product_packs", false) },
				// Daily rewards
				["/daily_reward/checkin"] = DailyCheckin,
				["/daily_reward/get"] = DailyGet,
				["/daily_reward/restore"] = DailyRestore,
				["/daily_reward/reset"] = DailyReset,
				["/daily_reward/claim_all"] = r => new JsonObject { ["products"] = new JsonArray(r.User.DailyTokens.Keys.ToList().Select(t => (JsonNode)DailyClaim(r.User, t)).ToArray()) },
				["/daily_reward/claim"] = r => new JsonObject { ["product"] = DailyClaim(r.User, TokenText(r.Need("action_token"))) },
				["/admin/daily_reward/get"] = r => new JsonObject { ["daily_reward"] = new JsonObject { ["rewards"] = Clone(dailyRewards), ["restore_price"] = Clone(restorePrice) } },
				["/admin/application/module/update"] = ModuleUpdate,
				// Chests
				["/chest/get/mine"] = r => new JsonObject { ["chests"] = MyChests(r.User) },
				["/chest/buy"] = ChestBuy,
				["/chest/activate"] = ChestActivate,
				["/chest/open"] = r => ChestOpen(r, r.S("action_token") != null),
				["/chest/claim"] = r => ChestOpen(r, false),
				["/chest/claim/free"] = ChestClaimFree,
				["/admin/chest/create"] = r => new JsonObject { ["chest"] = SaveProduct(r, "chests", true) },
				["/admin/chest/update"] = r => new JsonObject { ["product"] = SaveProduct(r, "chests", false) },
				["/admin/chest/remove"] = ChestRemove,
				// Hub, names, application, live ops, members
				["/public/cross_promotion/get"] = CrossPromotion,
				["/application/get/hub"] = r => new JsonObject { ["applications"] = new JsonArray(applications.Select(a => Clone(a)).ToArray()) },
				["/application/get"] = r => new JsonObject { ["application"] = Clone(App(r)) },
				["/public/user/get/usernames"] = Usernames,
				["/liveops/get"] = r => new JsonObject { ["key"] = r.S("key"), ["config"] = liveOps.TryGetValue(r.S("key") ?? "", out JsonNode c) ? Clone(c) : null },
				["/admin/liveops/set"] = r => { liveOps[r.Need("key")] = r.J("config"); return new JsonObject { ["key"] = r.S("key"), ["config"] = r.J("config") }; },
				["/admin/member/create"] = MemberCreate,
				["/admin/member/login"] = MemberLogin,
				["/admin/member/get/applications"] = MemberApplications,
				["/admin/organization/create"] = OrganizationCreate,
			};
		}

		/// <summary>The form fields as one JSON object, without the session fields.</summary>
		static JsonObject Body(Req r)
		{
			JsonObject body = new JsonObject();
			foreach (KeyValuePair<string, string> kv in r.Fields)
				if (!SessionFields.Contains(kv.Key)) body[kv.Key] = kv.Key.EndsWith("id") ? JsonValue.Create(kv.Value) : Parse(kv.Value);
			return body;
		}

		#region Account, friends, custom data, money, ranks
		JsonNode SessionCreate(Req r)
		{
			User u = r.User;
			string token = Guid.NewGuid().ToString("N");
			tokens[token] = u;
			if (r.S("username") != null) u.Username = r.S("username");
			return new JsonObject
			{
				["id"] = u.Id, ["token"] = token, ["deviceId"] = u.DeviceId, ["now"] = Date(DateTime.Now),
				["isAnonymous"] = u.FirstName == null, ["profile"] = SelfUser(u)
			};
		}

		JsonNode Profile(Req r)
		{
			string id = r.S("user_id");
			if (id == null || id == r.User.Id) return new JsonObject { ["profile"] = SelfUser(r.User) };
			return new JsonObject { ["profile"] = users.TryGetValue(id, out User u) ? PublicUser(u) : throw new ApiError(302, "User not found: " + id) };
		}

		JsonNode FriendshipSearch(Req r)
		{
			string prefix = r.S("prefix") ?? "";
			if (prefix.Length == 0) throw new ApiError(201, "Prefix too short");
			return new JsonObject
			{
				["users"] = new JsonArray(users.Values.Where(u => u != r.User && u.Username != null && u.Username.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					.Select(u => (JsonNode)PublicUser(u)).ToArray())
			};
		}

		JsonNode FriendshipAdd(Req r)
		{
			JsonNode ids = r.J("facebook_ids");
			List<string> list = ids is JsonArray a ? a.Select(n => Str(n)).ToList() : new List<string> { Str(ids) };
			int added = 0;
			foreach (User friend in users.Values.Where(u => u != r.User && u.FacebookId != null && list.Contains(u.FacebookId)))
			{
				if (r.User.Friends.Add(friend.Id)) added++;
				friend.Friends.Add(r.User.Id);
			}
			return new JsonObject { ["added"] = added };
		}

		JsonNode CustomDataSend(Req r)
		{
			if (!(r.J("custom_user_data") is JsonObject data)) throw new ApiError(408, "custom_user_data must be a JSON object");
			foreach (KeyValuePair<string, JsonNode> kv in data) r.User.Custom[kv.Key] = Clone(kv.Value);
			return new JsonObject { ["status"] = 1, ["custom_user_data"] = Clone(data) };
		}

		JsonNode CustomDataGet(Req r)
		{
			List<string> keys = r.J("containers_id") is JsonArray a ? a.Select(n => Str(n)).ToList() : new List<string>();
			JsonObject result = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kv in r.User.Custom)
				if (keys.Count == 0 || keys.Contains(kv.Key)) result[kv.Key] = Clone(kv.Value);
			return new JsonObject { ["custom_user_data"] = result };
		}

		static int Amount(Req r)
		{
			int amount = r.I("amount", -1);
			return amount >= 0 ? amount : throw new ApiError(408, "amount must be a positive number");
		}

		JsonNode RankingSend(Req r)
		{
			string rankId = r.S("rank_id", "default");
			int score = r.I("score");
			r.User.Scores[rankId] = r.User.Scores.TryGetValue(rankId, out int best) ? Math.Max(best, score) : score;
			return new JsonObject { ["rank_id"] = rankId, ["best_score"] = r.User.Scores[rankId] };
		}

		JsonNode Ranking(Req r, bool friends)
		{
			string rankId = r.S("rank_id", "default");
			List<User> ranked = users.Values.Where(u => u.Scores.ContainsKey(rankId) && (!friends || u == r.User || r.User.Friends.Contains(u.Id)))
				.OrderByDescending(u => u.Scores[rankId]).ToList();
			JsonObject Line(User u)
			{
				JsonObject line = PublicUser(u);
				line["best_score"] = u.Scores.TryGetValue(rankId, out int s) ? s : 0;
				line["rank"] = ranked.IndexOf(u) + 1;
				line["rank_id"] = rankId;
				return line;
			}
			return new JsonObject
			{
				["status"] = 1,
				["ranks"] = new JsonArray(ranked.Skip(Math.Max(0, r.I("startIndex"))).Take(50).Select(u => (JsonNode)Line(u)).ToArray()),
				["my_rank"] = Line(r.User)
			};
		}
		#endregion

		#region Achievements
		JsonObject AchievementDef(string id) => id != null && achievements[id] is JsonObject a ? a : throw new ApiError(300, "Achievement not found: " + id);

		JsonArray Thresholds(string id) => AchievementDef(id)["thresholds"] as JsonArray ?? new JsonArray();

		/// <summary>Every achievement; for a user with its user_value and an actionToken on each reached, unclaimed threshold.</summary>
		JsonObject AchievementsView(User u)
		{
			JsonObject all = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kv in achievements) all[kv.Key] = AchievementView(kv.Key, u);
			return all;
		}

		JsonObject AchievementView(string id, User u)
		{
			JsonObject view = (JsonObject)Clone(AchievementDef(id));
			view["id"] = id;
			if (u == null) return view;
			view["user_value"] = u.AchValues.TryGetValue(id, out int v) ? v : 0;
			JsonArray thresholds = view["thresholds"] as JsonArray ?? new JsonArray();
			for (int i = 0; i < thresholds.Count; i++)
				if (u.AchTokens.TryGetValue(id + "/" + i, out string token))
					thresholds[i]["actionToken"] = new JsonObject { ["action_id"] = "achievement_" + id + "_" + i, ["action_token"] = token };
			return view;
		}

		JsonNode AchievementSet(Req r)
		{
			string id = r.S("achievement_id") ?? r.Need("id");
			JsonArray thresholds = Thresholds(id);
			User u = r.User;
			int value = r.I("value");
			u.AchPrevious[id] = u.AchValues.TryGetValue(id, out int previous) ? previous : 0;
			u.AchValues[id] = value;
			JsonArray tokensOut = new JsonArray();
			for (int i = 0; i < thresholds.Count; i++)
			{
				string key = id + "/" + i;
				if (value < Int(thresholds[i]["value"]) || u.AchClaimed.Contains(key)) continue;
				if (!u.AchTokens.ContainsKey(key)) u.AchTokens[key] = Guid.NewGuid().ToString("N");
				tokensOut.Add(new JsonObject { ["action_id"] = "achievement_" + id + "_" + i, ["action_token"] = u.AchTokens[key], ["threshold_index"] = i });
			}
			return new JsonObject { ["achievement"] = AchievementView(id, u), ["user_value"] = value, ["action_tokens"] = tokensOut };
		}

		/// <summary>Claims one threshold (action_token), the thresholds crossed by the last set (claim_from_scratch false),
		/// or every reached, unclaimed threshold (claim_from_scratch true or absent).</summary>
		JsonNode AchievementClaim(Req r)
		{
			string id = r.S("achievement_id") ?? r.Need("id");
			JsonArray thresholds = Thresholds(id);
			User u = r.User;
			string token = r.S("action_token") == null ? null : TokenText(r.S("action_token"));
			bool onlyNew = !r.B("claim_from_scratch", true);
			JsonArray products = new JsonArray();
			bool matched = false;
			for (int i = 0; i < thresholds.Count; i++)
			{
				string key = id + "/" + i;
				if (!u.AchTokens.TryGetValue(key, out string t) || (token != null && t != token)) continue;
				matched = true;
				if (token == null && onlyNew && Int(thresholds[i]["value"]) <= (u.AchPrevious.TryGetValue(id, out int p) ? p : 0)) continue;
				u.AchTokens.Remove(key);
				u.AchClaimed.Add(key);
				JsonNode prize = thresholds[i]["prize"];
				if (prize != null) products.Add(Grant(u, Str(prize["category_id"]), Str(prize["product_id"]), Int(prize["quantity"])));
			}
			if (token != null && !matched) throw new ApiError(300, "Action token not found");
			return new JsonObject { ["products"] = products, ["profile"] = SelfUser(u), ["achievement"] = AchievementView(id, u) };
		}

		/// <summary>An action token sent as its text or as the JSON of an ActionToken.</summary>
		static string TokenText(string sent) => Parse(sent) is JsonObject o ? Str(o["action_token"]) : sent;
		#endregion

		#region Shop
		JsonObject CatalogueView(User u)
		{
			JsonObject view = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> kv in catalogue)
				view[kv.Key] = kv.Value["products"].AsArray().Count == 0 ? new JsonArray() : CategoryView(kv.Key, u);
			return view;
		}

		JsonNode OwnedProducts(Req r)
		{
			IEnumerable<JsonObject> owned = AllProducts().Where(p => (r.S("category_id") ?? Str(p["category_id"])) == Str(p["category_id"])
				&& Owned(r.User, Str(p["category_id"]), Str(p["product_id"])).Quantity > 0);
			return new JsonObject { ["products"] = new JsonArray(owned.Select(p => (JsonNode)View(p, r.User)).ToArray()) };
		}

		JsonNode ShopActivate(Req r)
		{
			string categoryId = r.Need("category_id"), productId = r.Need("product_id");
			JsonObject product = Product(categoryId, productId);
			JsonObject category = Category(categoryId);
			(int quantity, bool _) = Owned(r.User, categoryId, productId);
			if (quantity == 0 || !Bool(category["activable"])) throw new ApiError(700, productId + " cannot be activated");
			bool activate = r.B("activated", true);
			if (activate && Int(category["multiActivations"]) <= 1)
				foreach (string key in r.User.Owned.Keys.Where(k => k.StartsWith(categoryId + "/")).ToList())
					r.User.Owned[key] = (r.User.Owned[key].Quantity, false);
			r.User.Owned[categoryId + "/" + productId] = (quantity, activate);
			return new JsonObject { ["product"] = View(product, r.User), ["products"] = CategoryView(categoryId, r.User)["products"].DeepClone() };
		}

		JsonNode SaveCategory(Req r, bool create)
		{
			string id = r.Need("category_id");
			if (create == (catalogue[id] != null)) throw new ApiError(create ? 200 : 300, (create ? "Category exists: " : "Category not found: ") + id);
			JsonObject category = create ? Body(r) : (JsonObject)Clone(catalogue[id]);
			if (!create) foreach (KeyValuePair<string, JsonNode> kv in Body(r)) category[kv.Key] = Clone(kv.Value);
			catalogue[id] = NormCategory(id, category);
			return new JsonObject { ["category"] = CategoryView(id, null) };
		}

		JsonObject SaveProduct(Req r, string categoryId, bool create)
		{
			if (catalogue[categoryId] == null) catalogue[categoryId] = NormCategory(categoryId, new JsonObject());
			JsonArray products = Category(categoryId)["products"].AsArray();
			string productId = r.Need("product_id");
			JsonObject old = products.Cast<JsonObject>().FirstOrDefault(p => Str(p["product_id"]) == productId);
			if (create == (old != null)) throw new ApiError(create ? 200 : 300, (create ? "Product exists: " : "Product not found: ") + productId);
			JsonObject product = create ? Body(r) : (JsonObject)Clone(old);
			if (!create) foreach (KeyValuePair<string, JsonNode> kv in Body(r)) product[kv.Key] = Clone(kv.Value);
			if (r.File != null) product["icon_url"] = SaveMedia(r.File);
			product = NormProduct(categoryId, product);
			if (old != null) products[products.IndexOf(old)] = product;
			else products.Add(product);
			return View(product, null);
		}

		JsonNode SaveAsset(Req r)
		{
			JsonObject product = Product(r.Need("category_id"), r.Need("product_id"));
			JsonObject assets = product["assets"].AsObject();
			string assetId = r.Need("asset_id");
			if (r.Route.EndsWith("remove")) assets.Remove(assetId);
			else
			{
				JsonObject asset = assets[assetId] as JsonObject ?? new JsonObject { ["width"] = 0, ["height"] = 0, ["json"] = null, ["image"] = null, ["assetbundle"] = null };
				asset[r.S("source_type", "image")] = r.File == null ? null : SaveMedia(r.File);
				assets[assetId] = asset;
			}
			return new JsonObject { ["product"] = View(product, null) };
		}

		string SaveMedia(Upload file)
		{
			string name = ++nextId + "_" + System.IO.Path.GetFileName(file.Name);
			media[name] = file;
			return Url + "/media/" + name;
		}
		#endregion

		#region Daily rewards
		int DayIndex(User u, DateTime day) => (day.Date - u.StrikeStart.Date).Days;

		JsonObject NewDailyToken(User u, int day)
		{
			JsonObject token = new JsonObject
			{
				["action_token"] = Guid.NewGuid().ToString("N"), ["action_id"] = "daily_reward",
				["data"] = new JsonObject { ["day"] = day }, ["date"] = (int)UnixNow
			};
			u.DailyTokens[Str(token["action_token"])] = token;
			u.MaxStrike = Math.Max(u.MaxStrike, day + 1);
			return token;
		}

		void NewStrike(User u)
		{
			u.StrikeStart = u.LastCheckin = DateTime.Today;
			u.ShouldRestore = false;
			u.DailyTokens.Clear();
			u.DailyClaimed.Clear();
		}

		JsonNode DailyCheckin(Req r)
		{
			User u = r.User;
			DateTime today = DateTime.Today;
			JsonObject reply = new JsonObject();
			if (u.LastCheckin.Date != today)
			{
				if (u.StrikeStart == DateTime.MinValue || (u.LastCheckin.Date == today.AddDays(-1) && DayIndex(u, today) >= dailyRewards.Count))
				{
					NewStrike(u);
					reply["action_token"] = Clone(NewDailyToken(u, 0));
				}
				else if (u.LastCheckin.Date == today.AddDays(-1))
				{
					u.LastCheckin = today;
					reply["action_token"] = Clone(NewDailyToken(u, DayIndex(u, today)));
				}
				else u.ShouldRestore = true;
			}
			reply["should_restore"] = u.ShouldRestore;
			reply["should_claim"] = u.DailyTokens.Count > 0;
			return reply;
		}

		JsonNode DailyGet(Req r)
		{
			User u = r.User;
			int current = u.StrikeStart == DateTime.MinValue ? -1 : DayIndex(u, u.LastCheckin);
			JsonArray list = new JsonArray();
			for (int day = 0; day < dailyRewards.Count; day++)
			{
				JsonObject item = (JsonObject)Clone(dailyRewards[day]);
				JsonObject token = u.DailyTokens.Values.FirstOrDefault(t => Int(t["data"]["day"]) == day);
				if (token != null) item["action_token"] = Clone(token);
				item["state"] = token != null ? "claimable" : u.DailyClaimed.Contains(day) ? "claimed"
					: u.ShouldRestore && day == current + 1 ? "missed" : "unavailable";
				list.Add(item);
			}
			return new JsonObject { ["daily_reward"] = list };
		}

		JsonNode DailyRestore(Req r)
		{
			User u = r.User;
			if (!u.ShouldRestore) throw new ApiError(700, "Nothing to restore");
			string type = Currency(r.Need("restore_type"));
			JsonObject price = restorePrice[type == "IAP" ? "iap" : type] as JsonObject;
			if (price == null || !Bool(price["active"])) throw new ApiError(701, "Restore with " + type + " is not available");
			if (type != "IAP") Transact(u, type, -Int(price["price"]), 0);
			u.StrikeStart = u.StrikeStart.AddDays((DateTime.Today - u.LastCheckin.Date).Days - 1);
			u.LastCheckin = DateTime.Today;
			u.ShouldRestore = false;
			if (DayIndex(u, DateTime.Today) >= dailyRewards.Count) NewStrike(u);
			return new JsonObject { ["action_token"] = Clone(NewDailyToken(u, DayIndex(u, DateTime.Today))) };
		}

		JsonNode DailyReset(Req r)
		{
			NewStrike(r.User);
			JsonArray products = new JsonArray(dailyRewards.Select(d => (JsonNode)View(Product(Str(d["category_id"]), Str(d["product_id"])), r.User)).ToArray());
			return new JsonObject { ["products"] = products, ["action_token"] = Clone(NewDailyToken(r.User, 0)) };
		}

		JsonObject DailyClaim(User u, string token)
		{
			if (token == null || !u.DailyTokens.TryGetValue(token, out JsonObject t)) throw new ApiError(300, "Action token not found");
			int day = Int(t["data"]["day"]);
			u.DailyTokens.Remove(token);
			u.DailyClaimed.Add(day);
			JsonNode reward = dailyRewards[day % dailyRewards.Count];
			return Grant(u, Str(reward["category_id"]), Str(reward["product_id"]), Int(reward["quantity"]));
		}

		JsonNode ModuleUpdate(Req r)
		{
			JsonObject body = Body(r);
			if (body["rewards"] is JsonArray rewards) dailyRewards = (JsonArray)Clone(rewards);
			if (body["restore_price"] is JsonObject prices) restorePrice = (JsonObject)Clone(prices);
			JsonObject app = App(r);
			app["modules_config"] ??= new JsonObject();
			app["modules_config"][r.S("module", "daily_reward")] = body;
			return new JsonObject { ["application"] = Clone(app) };
		}
		#endregion

		#region Chests
		JsonArray MyChests(User u) => new JsonArray(u.Chests.Select(c => (JsonNode)ChestView(u, c)).ToArray());

		JsonObject ChestView(User u, ChestRec c)
		{
			JsonObject view = View(Product("chests", c.ProductId), u);
			view["user_category_product_ownership_id"] = c.Id;
			view["user_category_activated_id"] = c.Activated ? c.Id + "_activated" : null;
			view["activated"] = c.Activated;
			view["activatedAt"] = c.ActivatedAt;
			if (c.Products != null) view["products"] = Clone(c.Products);
			return view;
		}

		ChestRec FindChest(Req r)
		{
			string id = r.S("user_category_product_ownership_id"), productId = r.S("product_id");
			return r.User.Chests.FirstOrDefault(c => c.Id == id && (productId == null || c.ProductId == productId)) ?? throw new ApiError(300, "Chest not found: " + id);
		}

		int Slots(Req r) => Int(App(r)["modules_config"]?["chests"]?["nbSlots"]) is int n && n > 0 ? n : 4;

		JsonNode ChestBuy(Req r)
		{
			// The client pays through /money_transaction/pay once this succeeds, so nothing is taken here.
			int quantity = Math.Max(1, r.I("quantity", 1));
			if (r.User.Chests.Count + quantity > Slots(r)) throw new ApiError(700, "Your slots are full");
			Grant(r.User, "chests", r.Need("product_id"), quantity);
			return new JsonObject { ["chests"] = MyChests(r.User) };
		}

		JsonNode ChestActivate(Req r)
		{
			ChestRec chest = FindChest(r);
			if (!chest.Activated)
			{
				chest.Activated = true;
				chest.ActivatedAt = UnixNow;
			}
			return new JsonObject { ["chests"] = MyChests(r.User) };
		}

		/// <summary>Opens a chest whose activation time has passed (or at once with an action token), gives its draw and removes it.</summary>
		JsonNode ChestOpen(Req r, bool accelerated)
		{
			ChestRec chest = FindChest(r);
			JsonObject product = Product("chests", chest.ProductId);
			bool ready = chest.Activated && UnixNow >= chest.ActivatedAt + Int(product["activationTime"]);
			if (!ready && !accelerated) throw new ApiError(700, "Chest is not ready");
			chest.Products = new JsonArray();
			foreach (JsonNode element in product["probabilities"] as JsonArray ?? new JsonArray())
			{
				JsonNode type = Pick(element["type"] as JsonArray, t => Int(t["probability"]));
				if (type == null) continue;
				JsonArray levels = element["level"] as JsonArray ?? new JsonArray();
				int level = levels.Count == 0 ? -1 : levels.IndexOf(Pick(levels, l => Int(l)));
				List<JsonObject> pool = Category(Str(type["category_id"]))["products"].AsArray().Cast<JsonObject>().Where(p => !Bool(p["notInChest"])).ToList();
				List<JsonObject> atLevel = pool.Where(p => Int(p["level"]) == level).ToList();
				JsonObject won = Pick(new JsonArray((atLevel.Count > 0 ? atLevel : pool).Select(p => Clone(p)).ToArray()), p => 1) as JsonObject;
				if (won == null) continue;
				chest.Products.Add(new JsonObject { ["category_id"] = Str(won["category_id"]), ["product_id"] = Str(won["product_id"]), ["quantity"] = Math.Max(1, Int(type["quantity"])) });
			}
			JsonObject opened = ChestView(r.User, chest);
			r.User.Chests.Remove(chest);
			foreach (JsonNode item in chest.Products) Grant(r.User, Str(item["category_id"]), Str(item["product_id"]), Int(item["quantity"]));
			return new JsonObject { ["chest"] = opened, ["chests"] = MyChests(r.User) };
		}

		JsonNode Pick(JsonArray items, Func<JsonNode, int> weight)
		{
			if (items == null) return null;
			int total = items.Sum(i => Math.Max(0, weight(i)));
			if (total <= 0) return null;
			int roll = random.Next(total);
			foreach (JsonNode item in items)
				if ((roll -= Math.Max(0, weight(item))) < 0) return item;
			return null;
		}

		JsonNode ChestClaimFree(Req r)
		{
			if (DateTime.Now < r.User.FreeChestAt.AddDays(1)) throw new ApiError(702, "The free chest was already claimed");
			if (r.User.Chests.Count >= Slots(r)) throw new ApiError(700, "Your slots are full");
			JsonObject product = Category("chests")["products"].AsArray().Cast<JsonObject>().FirstOrDefault() ?? throw new ApiError(300, "No chest");
			r.User.FreeChestAt = DateTime.Now;
			Grant(r.User, "chests", Str(product["product_id"]), 1);
			return new JsonObject { ["chests"] = ChestView(r.User, r.User.Chests[r.User.Chests.Count - 1]) };
		}

		JsonNode ChestRemove(Req r)
		{
			JsonArray products = Category("chests")["products"].AsArray();
			JsonNode product = Product("chests", r.Need("product_id"));
			products.Remove(product);
			return new JsonObject { ["chests"] = new JsonArray(products.Select(p => (JsonNode)View((JsonObject)p, null)).ToArray()) };
		}
		#endregion

		#region Hub, names, application, members
		JsonObject App(Req r) => applications.FirstOrDefault(a => Str(a["slug"]) == (r.S("app_slug") ?? r.S("appSlug"))) ?? applications[0];

		JsonNode CrossPromotion(Req r)
		{
			string format = r.Need("format"), own = Str(App(r)["slug"]);
			List<JsonObject> candidates = applications.Where(a => Str(a["slug"]) != own && a["cross_promotion"]?["medias"]?[format] != null).ToList();
			if (candidates.Count == 0) throw new ApiError(300, "No application to promote as " + format);
			return new JsonObject { ["application"] = Clone(candidates[random.Next(candidates.Count)]) };
		}

		JsonNode Usernames(Req r)
		{
			List<string> Names(string key) => r.J(key) is JsonArray a ? a.Select(n => Str(n)).ToList() : r.S(key) == null ? new List<string>() : new List<string> { r.S(key) };
			List<string> exclude = Names("exclude"), prefixes = Names("excludePrefix");
			List<string> pool = usernames.Where(n => n != null).Distinct()
				.Where(n => !exclude.Contains(n, StringComparer.OrdinalIgnoreCase) && !prefixes.Any(p => p.Length > 0 && n.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
				.OrderBy(n => random.Next()).Take(Math.Max(0, r.I("limit", 50))).ToList();
			return new JsonObject { ["usernames"] = new JsonArray(pool.Select(n => (JsonNode)JsonValue.Create(n)).ToArray()) };
		}

		static JsonObject MemberSession(Member m, Req r) => new JsonObject { ["id"] = m.Id, ["token"] = m.Token, ["deviceId"] = r.S("device_id") ?? r.S("deviceId") };

		JsonNode MemberCreate(Req r)
		{
			string mail = r.Need("mail");
			if (members.ContainsKey(mail)) throw new ApiError(200, "Mail already used: " + mail);
			Member m = new Member { Id = "member-" + ++nextId, Mail = mail, Password = r.Need("password"), FirstName = r.S("firstname"), LastName = r.S("lastname"), Token = Guid.NewGuid().ToString("N") };
			m.Organizations.Add(Str(organizationSeed["slug"]));
			members[mail] = m;
			return MemberSession(m, r);
		}

		JsonNode MemberLogin(Req r)
		{
			if (!members.TryGetValue(r.Need("mail"), out Member m)) throw new ApiError(301, "Member not found");
			if (m.Password != r.S("password")) throw new ApiError(600, "Wrong password");
			m.Token = Guid.NewGuid().ToString("N");
			return MemberSession(m, r);
		}

		Member CallingMember(Req r) => members.Values.FirstOrDefault(m => m.Token != null && m.Token == r.S("token"));

		JsonNode MemberApplications(Req r)
		{
			Member m = CallingMember(r);
			JsonArray list = new JsonArray();
			foreach (JsonObject org in organizations.Values.Where(o => m == null || m.Organizations.Contains(Str(o["slug"]))))
			{
				JsonObject view = (JsonObject)Clone(org);
				view["applications"] = new JsonArray(org["applications"].AsArray().Select(s => Clone(applications.FirstOrDefault(a => Str(a["slug"]) == Str(s)))).Where(a => a != null).ToArray());
				list.Add(view);
			}
			return new JsonObject { ["memberships"] = list };
		}

		JsonNode OrganizationCreate(Req r)
		{
			string slug = r.Need("slug");
			if (organizations.ContainsKey(slug)) throw new ApiError(200, "Slug already used: " + slug);
			organizations[slug] = new JsonObject { ["name"] = r.S("name", slug), ["slug"] = slug, ["icon_url"] = null, ["applications"] = new JsonArray() };
			CallingMember(r)?.Organizations.Add(slug);
			return new JsonObject { ["organization"] = Clone(organizations[slug]) };
		}
		#endregion
	}
}
