/*
 * Base of the components that show a cross-promotion. At Start it hides its image and button, asks
 * CrossPromotionController for a promotion of its Type, then hands it to DisplayAds on the main
 * thread, or calls FailedPromotion when there is none. A click on the shown ad opens the promoted
 * app's store link. IsLoading stays true until the ad is shown (DisplayAds clears it) or has failed.
 */
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public abstract class CrossPromotionBehaviour : MonoBehaviour
    {
        [SerializeField]
        protected CROSSPROMOTION_TYPE Type = CROSSPROMOTION_TYPE.HUB_FEATURE;

        [SerializeField]
        protected Image Image;

        [SerializeField]
        protected Button Button;

        public bool IsLoading { get; protected set; }

        /// <summary>
        /// Opens the store link of the promotion being shown.
        /// </summary>
        protected UnityAction OnClickAds;

        protected virtual void Start()
        {
            BeforeLoading();
            CrossPromotionController.GetPromotion(Type)
                .ThenInMainThread(promotion =>
                {
                    OnClickAds = () => Application.OpenURL(promotion.Links.GetURL());
                    DisplayAds(promotion);
                })
                .CatchInMainThread(err =>
                {
                    Debug.LogWarning(err);
                    IsLoading = false;
                    FailedPromotion();
                });
        }

        /// <summary>
        /// Hides the image and button while the promotion loads.
        /// </summary>
        protected virtual void BeforeLoading()
        {
            IsLoading = true;
            Image.enabled = false;
            Button.enabled = false;
        }

        protected virtual void FailedPromotion()
        {
        }

        protected virtual void DisplayAds(CrossPromotionModel promotion)
        {
            IsLoading = false;
        }
    }
}
