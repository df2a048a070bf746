/*
 * Shows one cross-promoted app in a list. Once the model's icon has loaded, it sets the image and
 * wires the button. A click logs a HUB_APP_CLICKED event, with the app name and ad type, to
 * several analytics providers and then opens the app's link.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.HubApps
{
    public class AppLineBehaviour : MonoBehaviour
    {
        [SerializeField] private Image Icon;
        [SerializeField] private Button button;

        public void Init(CrossPromotionModel model)
        {
            model.GetIcon().Then(delegate (Sprite sprite) {
                Icon.sprite = sprite;
                // The listener is added only after the icon resolves, so clicks before then do
                // nothing. Each call to Init adds one more listener.
                button.onClick.AddListener(() => {
                    string eventName = "HUB_APP_CLICKED";
                    var param = new Dictionary<string, object>();
                    param.Add("APP_NAME", model.Name);
                    param.Add("TYPE", model.AdsType);
                    AnalyticsCenter.SendEvent(eventName, param,
                    AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK |
                    AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS |
                    AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                    Application.OpenURL(model.Links.GetURL());
                });
            });
        }
    }
}
