/*
 * Shows the global and friends rankings for the board named by the static RankId. Initialization
 * requests both, and each response feeds its tab's fill coroutine and its own-rank line. The tabs
 * and YourLine lists use indices 0–1 for signed-in users and 2–3 for anonymous ones. ReloadTabs
 * picks the visible pair once the profile is known, and Facebook login reloads them after the
 * account is linked and friends are imported.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using AlreNor.Services.MetaGame;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Ranking;

using AlreNor.Tools.Unity;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Facebook;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Hub.Rank;

namespace AlreNor.Hub
{
	public class RankPage : AbstractPage
	{
		#region Members
		/// <summary>
		/// Static, so every instance requests the same board; it must be set before AfterInit runs.
		/// </summary>
		public static string RankId = "default";

		[SerializeField] private List<TabController> tabs = null;
		[SerializeField] private List<HUBButton> buttons = null;
		[SerializeField] private List<YourController> YourLine = null;
		/// <summary>
		/// 0 selects the global tab and 1 the friends tab, matching the order of buttons.
		/// </summary>
		private int currentIndex = 0;

		private bool loading = false;
		#endregion Members

		#region Callbacks
		/// <inherited />
		public override string Name
		{
			get
			{
				return "Ranks";
			}
		}

		/// <inherited />
		public override void OnDisplay()
		{
			// SwitchTab(0) already reloads the tabs; otherwise the current tab is refreshed in
			// place.
			if(currentIndex != 0)
				SwitchTab(0);
			else
				ReloadTabs();
		}

		private void LoadRanks()
		{
			Ranks.GetGlobalRanks(RankId)
				.Then(response => {
					// Each response is handed to the main thread as a coroutine, because the fill
					// creates UI objects over several frames.
					MainThreadExecutor.ExecuteCoroutine(tabs[0].FillWithRanks(response));
					YourLine[0].Init(response);
				});
			Ranks.GetFriendsRanks(RankId)
				.Then(response => {
					MainThreadExecutor.ExecuteCoroutine(tabs[1].FillWithRanks(response));
					YourLine[1].Init(response);
				});
		}

		/// <inherited />
		protected override void AfterInit()
		{
			// ReloadTabs hides the loader again once the profile arrives.
			Loader.SetActive(true);
			// Fill the tabs with ranks
			LoadRanks();
			// Switch buttons appearance
			ReloadTabs();
			// Set activation on buttons
			UpdateButtons();
		}
		#endregion Callbacks
		
		#region Methods
		/// <summary> Call when a new tab is display. </summary>
		/// <param name="index"> The seleceted tab's index. </param>
		public void SwitchTab(int index)
		{
			// Clicking the tab that is already active does nothing.
			if(currentIndex == index)
				return;
			currentIndex = index;
			ReloadTabs();
			UpdateButtons();
		}
		
		private void ReloadTabs()
		{
			foreach(var tab in tabs)
				tab.SetActiveContent(false);
			
			foreach(var line in YourLine)
				line.gameObject.SetActive(false);
			
			Account.GetProfile().ThenInMainThread(mySelf => {
				// Example: the friends tab (1) for an anonymous user shows tabs[3] and
				// YourLine[3].
				int index = currentIndex;
				if(mySelf.IsAnonymous)
					index += 2;
				tabs[index].SetActiveContent(true);
				YourLine[index].gameObject.SetActive(true);
				Loader.SetActive(false);
			});
		}
		
		private void UpdateButtons()
		{
			for(int i = 0; i < buttons.Count; i++)
				buttons[i].SetValue(i == currentIndex);
		}
		#endregion Methods

#pragma warning disable 1591
		public void LazyLoading(Vector2 values)
		{

		}
		public void FacebookLogin()
		{
			AnalyticsCenter.SendEvent("HUB_LOGIN_BEGIN", new Dictionary<string, object> { { "TYPE", "Facebook" } });
			Loader.SetActive(true);
			// Each step waits for the previous one: Facebook login, account login with its result,
			// then import of Facebook friends. Any failure skips to Catch, which logs the error
			// and hides the loader.
			FbWraper.Instance.LogIn()
				.Then(response => Account.LoginWithFacebook(response))
				.Then(res => Friendship.ImportAllFacebookFriends(true))
				.ThenInMainThread(response =>  {
					AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object> { { "TYPE", "Facebook" }, { "RESULT", "Success" } });
					Loader.SetActive(false);
					// Re-reads the profile so the shown tab pair matches the account now signed
					// in.
					ReloadTabs();
				})
				.Catch(err => {
					AnalyticsCenter.SendEvent("HUB_LOGIN_END", new Dictionary<string, object> { { "TYPE", "Facebook" }, { "RESULT", "Failure" } });
					Debug.LogError(err);
					Loader.SetActive(false);
				});
		}
#pragma warning restore
	}
}
