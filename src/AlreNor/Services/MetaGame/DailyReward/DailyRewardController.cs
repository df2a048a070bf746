/*
 * Builds the player's daily reward calendar, caches it, and sends the check-in, claim, restore and
 * reset requests to the daily_reward endpoints. Get first runs Checkin, which calls the server
 * only when the profile's last check-in is not today and caches the reply under
 * CHECK_IN_CACHE_KEY. GetList then gives each day a state worked out from the profile's streak
 * dates. Restore, Reset and ClaimAll read that cached check-in reply and write it back after
 * changing its flags, so those flags decide whether a restore or reset may be sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RSG;
using AlreNor.Services.Security;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Libs.JSON;
using Shell.AlreNorSDK.Services.MetaGame.Shop.Model;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.DailyReward
{
	public static class DailyRewardController
	{
		private static string CACHE_KEY = "DAILY_REWARD";
		private static string CHECK_IN_CACHE_KEY = "DAILY_REWARD_CHECK_IN";

		/// <summary>
		/// A failed check-in is caught and treated as "not checked in", so the list still loads. A
		/// new check-in forces a reload, so the states match the new day.
		/// </summary>
		public static IPromise<List<DailyRewardProduct>> Get(bool forceReset = false, bool needSDKInitialized = true)
		{
			return Checkin(needSDKInitialized)
				.Catch(error => Promise<bool>.Resolved(false))
				.Then<List<DailyRewardProduct>>(hasCheckedin => {
					if (hasCheckedin) 
					{
						forceReset = true;
					}
					return GetList(forceReset, needSDKInitialized);
				});
		}

		private static IPromise<List<DailyRewardProduct>> GetList(bool forceReset = false, bool needSDKInitialized = true)
		{
			return DataLoader.GetList<DailyRewardProduct>(
				"/daily_reward/get", 
				"daily_reward", 
				null, 
				CACHE_KEY, 
				true, 
				"daily_reward.json",
				false,
				false,
				forceReset,
				needSDKInitialized
			)
			.Then<List<DailyRewardProduct>>(dailyRewardProducts => {
				return Account.GetProfile(forceReset, !needSDKInitialized)
					.Then<List<DailyRewardProduct>>(selfUser => {
						// Example: the streak starts on the 1st, the last check-in was on the 9th
						// and there are 7 products, so 8 % 7 = 1. An empty product list makes this
						// modulo throw DivideByZeroException.
						int currentDayIndex = (selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days % dailyRewardProducts.Count;
						// This is 0 when the player checked in today, so no day can be marked
						// MISSED then.
						int missedDay = (DateTime.Now.Date - selfUser.LastCheckin.Date).Days;
						// The checks run in order: a day with an action token is CLAIMABLE
						// wherever it sits, then days up to the current index are CLAIMED, then
						// only the single day after it is MISSED, and every other day is
						// UNAVAILABLE.
						for (int dayIndex = 0; dayIndex < dailyRewardProducts.Count; dayIndex++)
						{
							if (dailyRewardProducts[dayIndex].ActionToken != null)
							{
								dailyRewardProducts[dayIndex].SetState(DailyRewardProduct.STATE.CLAIMABLE);
							}
							else if (dayIndex <= currentDayIndex)
							{
								dailyRewardProducts[dayIndex].SetState(DailyRewardProduct.STATE.CLAIMED);
							}
							else if (missedDay > 0 && dayIndex == (currentDayIndex + 1))
							{
								dailyRewardProducts[dayIndex].SetState(DailyRewardProduct.STATE.MISSED);
							}
							else 
							{
								dailyRewardProducts[dayIndex].SetState(DailyRewardProduct.STATE.UNAVAILABLE);
							}
						}
						// The list is cached for three hours with the states set here, so later
						// cached reads return these states instead of the server's.
						DataCache.CacheList<DailyRewardProduct>(CACHE_KEY, dailyRewardProducts, 3, TIME_UNIT.Hours);
						return Promise<List<DailyRewardProduct>>.Resolved(dailyRewardProducts);
					});
			});
		}

		/// <summary>
		/// Whole days from the streak start to the last check-in, with no wrap by the list length,
		/// read from the profile without forcing a refresh.
		/// </summary>
		public static IPromise<int> GetUserNbConsecutiveDays()
		{
			return Account.GetProfile(false, false)
				.Then<int>(selfUser => {
					return Promise<int>.Resolved((selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days);
				});
		}

		public static IPromise<int> GetCurrentIndex()
		{
			return Account.GetProfile(false, false)
				.Then<int>(selfUser => {
					return Get()
						.Then<int>(dailyRewardProducts => {
							int currentDayIndex = (selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days;
							int daysBtwStartAndNow = (DateTime.Now.Date - selfUser.DailyRewardStrikeStart.Date).Days;
							// Example with 7 days, start on the 1st and last check-in on the 9th:
							// if today is the 12th, min(11, 9) = 9 and 9 % 7 = 2. If the last
							// check-in was today (the 9th), min(8, 9) = 8 and 8 % 7 = 1.
							return Promise<int>.Resolved(Mathf.Min(daysBtwStartAndNow, currentDayIndex + 1) % dailyRewardProducts.Count);
						});
				});
		}

		/// <summary>
		/// The index comes from a second Get call, so it is only valid while both lists have the
		/// same length.
		/// </summary>
		public static IPromise<DailyRewardProduct> GetActive()
		{
			return Get()
				.Then<DailyRewardProduct>(dailyRewardProducts => {
					return GetCurrentIndex()
						.Then<DailyRewardProduct>(activeIndex => {
							return Promise<DailyRewardProduct>.Resolved(dailyRewardProducts[activeIndex]);
						});
				});
		}

		// -- CHECK_IN -- //
		public static DailyRewardCheckinResponse GetCheckinResponse()
		{
			return DataCache.GetOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY);
		}

		/// <summary>
		/// Returns false when no check-in reply has been cached yet.
		/// </summary>
		public static bool ShouldRestore()
		{
			if (GetCheckinResponse() == null)
			{
				return false;
			}
			return GetCheckinResponse().ShouldRestore;
		}

		/// <summary>
		/// Returns false when no check-in reply has been cached yet.
		/// </summary>
		public static bool ShouldClaim()
		{
			if (GetCheckinResponse() == null)
			{
				return false;
			}
			return GetCheckinResponse().ShouldClaim;
		}

		/// <summary>
		/// Resolves true as soon as any day carries an action token.
		/// </summary>
		public static IPromise<bool> NeedToClaim()
		{
			return Get()
				.Then<bool>(dailyRewardProducts => {
					bool needToClaim = false;
					foreach(DailyRewardProduct dailyRewardProduct in dailyRewardProducts)
					{
						if (dailyRewardProduct.ActionToken != null)
						{
							needToClaim = true;
							break;
						}
					}
					return Promise<bool>.Resolved(needToClaim);
				});
		}

		public static IPromise<bool> Checkin(bool needSDKInitialized = true)
		{
			return Account.GetProfile(true, !needSDKInitialized)
				.Then<bool>(selfUser => {
					// If the player already checked in today, this resolves false without sending
					// a request and leaves the cached reply as it is.
					if (selfUser.LastCheckin.Date == DateTime.Now.Date)
					{
						return Promise<bool>.Resolved(false);
					}
					return DataLoader.GetOne<DailyRewardCheckinResponse>(
						"/daily_reward/checkin", 
						null, 
						null, 
						null,
						true,
						null,
						false,
						false,
						false,
						needSDKInitialized
					)
					.Then<bool>(checkin => {
						// Every later rewrite of this key uses the same -1 duration.
						DataCache.CacheOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY, checkin, -1, TIME_UNIT.Milliseconds);
						return Promise<bool>.Resolved(true);
					});
				});
		}

		// -- RESTORE -- //
		public static IPromise<ActionToken> Restore(CURRENCY currencyRestoreType)
		{
			// Rejects before sending any request unless the cached reply asks for a restore.
			if (!ShouldRestore())
			{
				return Promise<ActionToken>.Rejected(new SystemException("Should not restore daily rewards"));
			}
			JSONObject body = new JSONObject()
			{
				{ "restore_type", CURRENCY_METHODS.GetString(currencyRestoreType) }
			};
			return DataLoader.GetOne<ActionToken>(
				"/daily_reward/restore", 
				"action_token", 
				body
			)
			.Then<ActionToken>(response => {
				// Clears the restore flag and re-caches the reply, so further Restore and Reset
				// calls reject until the flag is raised again.
				GetCheckinResponse().SetShouldRestore(false);
				DataCache.CacheOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY, GetCheckinResponse(), -1, TIME_UNIT.Milliseconds);
				return Promise<ActionToken>.Resolved(response);
			});
		}

		// -- RESET -- //
		public static IPromise<DailyRewardResetResponse> Reset()
		{
			// Uses the same restore flag as Restore, so it only proceeds while a restore is due.
			if (!ShouldRestore())
			{
				return Promise<DailyRewardResetResponse>.Rejected(new SystemException("Should not reset daily rewards"));
			}
			return DataLoader.GetOne<DailyRewardResetResponse>(
				"/daily_reward/reset"
			)
			.Then<DailyRewardResetResponse>(response => {
				// The returned products pass through ShopController.UpdateProducts, and the
				// response's products are replaced with the result.
				return ShopController.UpdateProducts(response.Products)
					.Then<DailyRewardResetResponse>(products => {
						response.SetProducts(products);
						GetCheckinResponse().SetShouldRestore(false);
						DataCache.CacheOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY, GetCheckinResponse(), -1, TIME_UNIT.Milliseconds);
						return Promise<DailyRewardResetResponse>.Resolved(response);
					});
			});
		}

		// --- CLAIM --- //
		public static IPromise<List<ShopProduct>> ClaimAll()
		{
			return DataLoader.GetList<ShopProduct>(
				"/daily_reward/claim_all",
				"products"
			)
			.Then<List<ShopProduct>>(claimAllResponse => {
				if (GetCheckinResponse() != null)
				{
					GetCheckinResponse().SetShouldClaim(false);
					DataCache.CacheOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY, GetCheckinResponse(), -1, TIME_UNIT.Milliseconds);
				}
				return Account.GetProfile(false, false)
					.Then<List<ShopProduct>>(selfUser => {
						// Once the days since the streak start reach the number of products, the
						// cycle is over. Example: 7 products, start on the 1st, today the 8th: 7 ≥
						// 7, so the restore flag is raised to open Reset's check, and Reset is
						// called. Both branches resolve null, not the claimed products.
						int daysBtwStartAndNow = (DateTime.Now.Date - selfUser.DailyRewardStrikeStart.Date).Days;
						return Get()
							.Then<List<ShopProduct>>(dailyRewardProducts => {
								if (daysBtwStartAndNow < dailyRewardProducts.Count)
								{
									return Promise<List<ShopProduct>>.Resolved(null);
								}
								GetCheckinResponse().SetShouldRestore(true);
								return Reset()
									.Then<List<ShopProduct>>(resetResponse => {
										return Promise<List<ShopProduct>>.Resolved(null);
									});
							});
					});
			});
		}

		public static IPromise<ShopProduct> Claim(DailyRewardProduct dailyRewardProduct)
		{
			// Rejects with a null reason unless the day is in the CLAIMABLE state.
			if (dailyRewardProduct.State != DailyRewardProduct.STATE.CLAIMABLE)
			{
				return Promise<ShopProduct>.Rejected(null);
			}
			return Claim((string)(JSONNode)dailyRewardProduct.ActionToken);
		}

		public static IPromise<ShopProduct> Claim(string actionToken)
		{
			JSONObject body = new JSONObject()
			{
				{ "action_token", actionToken }
			};
			return DataLoader.GetOne<ShopProduct>(
				"/daily_reward/claim",
				"product",
				body
			)
			.Then<ShopProduct>(response => {
				// Re-caches the check-in reply without changing it, then starts Get(true) without
				// waiting for it. The list refresh runs on its own, and the caller never sees its
				// errors.
				DataCache.CacheOne<DailyRewardCheckinResponse>(CHECK_IN_CACHE_KEY, GetCheckinResponse(), -1, TIME_UNIT.Milliseconds);
				Get(true);
				return Promise<ShopProduct>.Resolved(response);
			});
		}
	}
}
