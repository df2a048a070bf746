/*
 * On Start, sends an open event, shows the loader, initialises localisation and the SDK, then
 * initialises every page and shows one. SwitchPage sets the static IndexPage and refreshes pages
 * and buttons by position, so both lists must be in the same order. Close steps back to page 0
 * from page 2 or 3, and otherwise closes the scene controller.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.MetaGame;
using AlreNor.Template;
using UnityEngine;

namespace AlreNor.Hub
{
    public class HubPageController : MonoBehaviour
    {
        [SerializeField]
        SceneController Controller;

        [SerializeField]
        List<AbstractPage> pages;
        [SerializeField]
        List<HUBButton> buttons;

        [SerializeField]
        GameObject Loader;

        /// <summary>
        /// Static, so it keeps its value across instances and scene loads.
        /// </summary>
        public static int IndexPage = 0;

        /// <summary>
        /// 1 while page 2 or 3 is shown, else 0. A Close with a count consumes it before the hub
        /// itself can close.
        /// </summary>
        private int stack = 0;

        // Use this for initialization
        void Start()
        {
            AnalyticsCenter.SendEvent("HUB_OPEN");
            Loader.SetActive(true);
            LocalizedTranslate.Init(null);
            SDK.Init(true, false, false).Then(res =>
            {
                // Unity's bool check on a destroyed object: if the hub is gone by the time the SDK
                // resolves, nothing is initialised.
                if (!this)
                {
                    return;
                }
                
                foreach (var page in pages)
                {
                    page.Init(this);
                }

                // An index left over from an earlier instance is reset to page 0. When it is
                // already 0, SwitchPage would return early, so the refresh is called directly.
                if (IndexPage != 0)
                    SwitchPage(0);
                else
                    UpdateHUB();
            });
        }

        private void UpdateHUB()
        {
            UpdatePage();
            UpdateButtons();
        }

        public void SwitchPage(int i)
        {
            // Reselecting the current page does nothing, so no repeat analytics event is sent.
            if (IndexPage == i)
                return;

            IndexPage = i;
            // For example, going from page 0 to page 2 (and on to page 3) makes stack 1. The first
            // Close then returns to page 0 and makes stack 0, and the next Close closes the hub.
            stack = i == 2 || i == 3 ? 1 : 0;
            UpdateHUB();
        }

        void UpdateButtons()
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetValue(i == IndexPage);
            }
        }

        void UpdatePage()
        {
            for (int i = 0; i < pages.Count; i++)
            {
                if (i == IndexPage)
                {
                    // OnDisplay runs before activation, and a view event is sent for every page
                    // shown.
                    pages[i].OnDisplay();
                    pages[i].gameObject.SetActive(true);
                    AnalyticsCenter.SendEvent("HUB_SHOWPAGE", new Dictionary<string, object>() {{"PAGE_NAME", pages[i].Name}});
                }
                else if (pages[i].gameObject.activeInHierarchy)
                {
                    // Only pages that are active get deactivated and OnClose, so pages that were
                    // never shown are not closed.
                    pages[i].gameObject.SetActive(false);
                    pages[i].OnClose();
                }
            }
        }

        public void Close()
        {
            if (stack >= 1)
            {
                stack--;
                SwitchPage(0);
            }
            else
            {
                // With no controller, Close does nothing once stack is 0.
                if (Controller == null)
                    return;
                AnalyticsCenter.SendEvent("HUB_CLOSE");
                Controller.Close();
            }
        }
    }
}
