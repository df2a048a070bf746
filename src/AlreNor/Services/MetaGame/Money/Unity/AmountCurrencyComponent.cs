/*
 * Styles a currency display made of optional amount text, name text and a logo image. Init runs
 * from Start. It shows or hides the name and looks up the CurrencySetting for the selected
 * Currency. Each present element then gets either the shared CustomColor or the setting's base
 * color, and the logo sprite also comes from the setting. Any element reference may be left empty
 * and is then skipped.
 */
using AlreNor.Services.MetaGame.Shop;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace AlreNor.Services.MetaGame.Money.Unity
{
    public class AmountCurrencyComponent : MonoBehaviour
    {
        public bool ShowName;
        public Color CustomColor;

        public bool AmountUseCustomColor;
        public Text CurrencyAmount;

        public bool NameUseCustomColor;
        public Text CurrencyName;

        public bool LogoUseCustomColor;
        public Image CurrencyLogo;

        public CURRENCY Currency;

        public List<CurrencySetting> CurrencySettings = new List<CurrencySetting>();

        private void Start()
        {
            Init();
        }

        public void Init()
        {
            // The name is shown only when ShowName is set and the text exists, and it is hidden
            // otherwise.
            if (ShowName && CurrencyName != null)
            {
                CurrencyName.gameObject.SetActive(true);
            }
            else if (CurrencyName != null)
            {
                CurrencyName.gameObject.SetActive(false);
            }

            // When no setting matches, this is null, and elements without a custom-color flag keep
            // their current sprite and color.
            CurrencySetting setting = GetCurrencySetting(Currency);

            if (CurrencyLogo != null && setting != null)
                CurrencyLogo.sprite = setting.Logo;


            if (CurrencyAmount != null)
            {
                // The custom color takes precedence, so with AmountUseCustomColor true the amount
                // uses CustomColor even when a setting exists.
                if(AmountUseCustomColor)
                    CurrencyAmount.color = CustomColor;
                else if (setting != null)
                    CurrencyAmount.color = setting.BaseColor;
            }

            if (CurrencyName != null)
            {
                if(NameUseCustomColor)
                    CurrencyName.color = CustomColor;
                else if (setting != null)
                    CurrencyName.color = setting.BaseColor;
            }

            if (CurrencyLogo != null)
            {
                if(LogoUseCustomColor)
                    CurrencyLogo.color = CustomColor;
                else if (setting != null)
                    CurrencyLogo.color = setting.BaseColor;
            }
        }

        private CurrencySetting GetCurrencySetting(CURRENCY currency)
        {
            foreach (CurrencySetting setting in CurrencySettings)
            {
                // If the list holds several entries for one currency, the first one wins.
                if (setting.Currency == currency)
                    return setting;
            }

            return null;
        }

        /// <summary>
        /// Returns the first setting for the component's current Currency, or null when none
        /// exists.
        /// </summary>
        public CurrencySetting GetActiveSettings()
        {
            foreach (CurrencySetting setting in CurrencySettings)
            {
                if (setting.Currency == Currency)
                    return setting;
            }

            return null;
        }
    }

    /// <summary>
    /// One entry that maps a currency to its color and logo, marked Serializable so Unity can edit
    /// it inside the CurrencySettings list.
    /// </summary>
    [System.Serializable]
    public class CurrencySetting
    {
        public CURRENCY Currency;
        public Color BaseColor;
        public Sprite Logo;
    }
}
