/*
 * Shows a cross-promotion image inside a container object by overriding CrossPromotionBehaviour's
 * hooks. The container is hidden on failure and while loading, and it appears only once the
 * promotion's sprite has loaded and the image and button are enabled.
 */
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class HUBFeatureImage : CrossPromotionBehaviour
    {
        [SerializeField]
        private GameObject FeatureField;

        protected override void FailedPromotion()
        {
            FeatureField.SetActive(false);
        }

        protected override void BeforeLoading()
        {
            base.BeforeLoading();
            // This runs after the base step, so the container is hidden from the start of loading
            // until DisplayAds gets a sprite.
            FeatureField.SetActive(false);
        }

        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia.GetSprite().ThenInMainThread((sprite) =>
            {
                // The sprite arrives asynchronously, and Unity's overloaded bool check is false
                // once this component is destroyed, so the callback stops before touching its
                // components.
                if(!this)
                {
                    return;
                }
                FeatureField.SetActive(true);
                Image.sprite = sprite;
                Image.preserveAspect = true;
                Image.enabled = true;
                Button.enabled = true;
                IsLoading = false;
                Button.onClick.AddListener(OnClickAds);
            });
        }
    }
}
