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
            if (ShowName && CurrencyName != null)
            {
                CurrencyName.gameObject.SetActive(true);
            }
            else if (CurrencyName != null)
            {
                CurrencyName.gameObject.SetActive(false);
            }

            CurrencySetting script = GetCurrencySetting(Currency);

            if (CurrencyLogo != null && script != null)
                CurrencyLogo.sprite = script.Logo;


            if (CurrencyAmount != null)
            {
                if(AmountUseCustomColor)
                    CurrencyAmount.color = CustomColor;
                else if (script != null)
                    CurrencyAmount.color = script.BaseColor;
            }

            if (CurrencyName != null)
            {
                if(NameUseCustomColor)
                    CurrencyName.color = CustomColor;
                else if (script != null)
                    CurrencyName.color = script.BaseColor;
            }

            if (CurrencyLogo != null)
            {
                if(LogoUseCustomColor)
                    CurrencyLogo.color = CustomColor;
                else if (script != null)
                    CurrencyLogo.color = script.BaseColor;
            }
        }

        private CurrencySetting GetCurrencySetting(CURRENCY currency)
        {
            foreach (CurrencySetting script in CurrencySettings)
            {
                if (script.Currency == currency)
                    return script;
            }

            return null;
        }

        public CurrencySetting GetActiveSettings()
        {
            foreach (CurrencySetting script in CurrencySettings)
            {
                if (script.Currency == Currency)
                    return script;
            }

            return null;
        }
    }

    [System.Serializable]
    public class CurrencySetting
    {
        public CURRENCY Currency;
        public Color BaseColor;
        public Sprite Logo;
    }
}
