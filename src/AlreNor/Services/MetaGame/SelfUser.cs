/*
 * Holds the signed-in player's profile on top of User: friend count, language, unseen
 * notifications, daily reward streak data and three currency wallets. Init reads these from JSON,
 * and ToJSON writes the private fields back only when this user is the one in the open Session.
 * Update merges a fresher copy. Update and the wallet methods end in Save, which caches the object
 * under a per-user key. Callers read balances through WalletView objects from GetWallet and
 * GetWallets rather than through the wallets themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.MetaGame
{
  public class SelfUser : User
  {
    public SelfUser() : base()
    {
      // All three currencies start at zero so Init, Update and the wallet methods can index
      // Wallets without a missing-key check.
      Wallets = new Dictionary<CURRENCY, Wallet>()
      {
        { CURRENCY.COINS, new Wallet(CURRENCY.COINS, 0) },
        { CURRENCY.PREMIUM, new Wallet(CURRENCY.PREMIUM, 0) },
        { CURRENCY.SOFT, new Wallet(CURRENCY.SOFT, 0) }
      };
    }

    public SelfUser(JSONObject json) : this()
    {
      Init(json);
    }
    
    public int NbFriends { get; private set; }

    public bool IsAnonymous { get; private set; }

    public Dictionary<CURRENCY, Wallet> Wallets { get; set; }

    public string Language { get; private set; }

    public bool HardLanguage { get; private set; }

    public int NotificationUnseen { get; private set; }

    public DateTime DailyRewardStrikeStart { get; private set; }

    public DateTime LastCheckin { get; private set; }

    public int MaxStrike { get; private set; }

    public override void Init(JSONObject json)
    {
      base.Init(json);

      NbFriends = json["friendship_friends"];
      IsAnonymous = json["isAnonymous"];
      // Without an Id only the public fields are read; language, wallets and streak data keep
      // their defaults.
      if (Id == null) { return; }

      Language = json["language"];
      HardLanguage = json["hard_language"];
      NotificationUnseen = json["not_seen"];

      // A balance is set only when its key tests true; otherwise the wallet keeps its current
      // amount.
      if (json["coins"])
      {
        Wallets[CURRENCY.COINS].SetBalance(json["coins"]);
      }
      if (json["premium_currency"])
      {
        Wallets[CURRENCY.PREMIUM].SetBalance(json["premium_currency"]);
      }
      if (json["soft_currency"])
      {
        Wallets[CURRENCY.SOFT].SetBalance(json["soft_currency"]);
      }

      // DateTime.Parse throws when a value is not a parsable date under the current culture, which
      // is also the culture ToJSON formats these dates with.
      DailyRewardStrikeStart = DateTime.Parse(json["daily_reward_strike_start"]);
      LastCheckin = DateTime.Parse(json["last_checkin"]);
      MaxStrike = json["max_strike"];
    }

    public override JSONObject ToJSON()
    {
      JSONObject json = base.ToJSON();
      json.Add("friendship_friends", NbFriends);
      json.Add("isAnonymous", IsAnonymous);
      
      // Balances, language and streak data are written only for the open session's own user, so
      // serializing any other SelfUser yields only the public fields.
      if (Id != null && Session.Instance.IsOpen && Id.Equals(Session.Instance.Id))
      {
        json.SafeAccumulate("coins", Wallets[CURRENCY.COINS].Amount)
          .SafeAccumulate("premium_currency", Wallets[CURRENCY.PREMIUM].Amount)
          .SafeAccumulate("soft_currency", Wallets[CURRENCY.SOFT].Amount)
          .SafeAccumulate("language", Language)
          .SafeAccumulate("hard_language", HardLanguage)
          .SafeAccumulate("not_seen", NotificationUnseen)
          .SafeAccumulate("daily_reward_strike_start", DailyRewardStrikeStart.ToString())
          .SafeAccumulate("last_checkin", LastCheckin.ToString())
          .SafeAccumulate("max_strike", MaxStrike);
      }
      return json;
    }

    public override void Save()
    {
      // The key includes Id, so each user gets a separate cache entry.
      string key = CACHE_KEY + Id;
      DataCache.CacheOne(key, this, 2, TIME_UNIT.Hours, false);
    }

		public override bool Update(JSONBasedClass other)
		{
			SelfUser otherEntry = other as SelfUser;

			if (otherEntry == null) { return false; }

			// The base update is told not to save, so at most one Save runs, at the end of this
			// method.
			bool isUpdated = base.Update(other, saveIfUpdated: false);

			// Properties are copied by name through reflection, and a name with no matching
			// property is skipped. A null value, possible here only for Language, never
			// overwrites.
			List<string> updatablePropertyNames = new List<string>()
			{
				"NbFriends", "IsAnonymous", "Language", "HardLanguage", "NotificationUnseen"
			};

			foreach (var propertyName in updatablePropertyNames)
			{
				var property = GetType().GetProperty(propertyName);
				if (property == null) { continue; }
				var selfEntryValue = property.GetValue(this, null);
				var otherEntryValue = property.GetValue(otherEntry, null);

				if (otherEntryValue == null || Equals(otherEntryValue, selfEntryValue)) { continue; }
				
				isUpdated = true;
				property.SetValue(this, otherEntryValue, null);
			}

			foreach (var wallet in otherEntry.Wallets)
			{
				// Balances are always copied from the other entry; the flag only records whether
				// any of them differed, for example 100 against 120 coins.
				isUpdated = isUpdated || Wallets[wallet.Key].Amount != wallet.Value.Amount;
				Wallets[wallet.Key].SetBalance(wallet.Value.Amount);
			}
			
			if (isUpdated)
			{
				Save();
			}
			return isUpdated;
		}
		
		/// <summary>
		/// Returns the wallet's resulting amount and saves after every change.
		/// </summary>
		public int AddToWallet(CURRENCY currency, int amount)
    {
      int newAmount = Wallets[currency].AddAmount(amount);
		  Save();
      return newAmount;
    }

    public int SetWalletBalance(CURRENCY currency, int amount)
    {
      int newAmount = Wallets[currency].SetBalance(amount);
      Save();
      return newAmount;
    }

    public WalletView GetWallet(CURRENCY currency)
    {
      return Wallets[currency].GetView();
    }

    public Dictionary<CURRENCY, WalletView> GetWallets()
    {
      // Builds a new dictionary on each call, so adding or removing entries in it does not change
      // Wallets.
      Dictionary<CURRENCY, WalletView> result = new Dictionary<CURRENCY, WalletView>();
      foreach (KeyValuePair<CURRENCY, Wallet> pair in Wallets)
      {
        result.Add(pair.Key, pair.Value.GetView());
      }
      return result;
    }
  }
}
