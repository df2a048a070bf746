/*
 * Fills a text component with the localized store price for the product named by inAppBundle; the
 * placeholder stays when the bundle is empty or the store info has no price string.
 */
using AlreNor.Services.ExternalServices.IAP;
using UnityEngine;
using UnityEngine.UI;

public class InAppPurchasePriceTextSetter : MonoBehaviour
{
    public string inAppBundle;

    void Awake()
    {
        SetText("$...");
        if (string.IsNullOrEmpty(inAppBundle))
            return;

        var localized = IAPManager.Instance.GetLocalizedInfos(inAppBundle);
        if (localized == null || !localized.Has("localizedPriceString"))
            return;

        var str = localized["localizedPriceString"].AsString;
        if (str == null)
            return;
        SetText(str);
    }

    /// <summary>
    /// Writes to a legacy Text if present, otherwise to a TextMeshProUGUI; with neither, the call
    /// does nothing.
    /// </summary>
    public void SetText(string str)
    {
        var text = GetComponent<Text>();
        if (text != null)
            text.text = str;
        else
        {
            var textMesh = GetComponent<TMPro.TextMeshProUGUI>();
            if (textMesh != null)
                textMesh.text = str;
        }
    }
}
