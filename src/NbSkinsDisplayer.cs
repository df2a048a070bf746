/*
 * Copies the shop's unlocked-skins count text into this object's text every time it is enabled,
 * fetching the text component only once.
 */
using UnityEngine;

using TMPro;
[RequireComponent(typeof(TextMeshProUGUI))]
public class NbSkinsDisplayer : MonoBehaviour
{



    #region Private Vars

    /// <value>Reference to the number text component</value>
    private TMPro.TextMeshProUGUI text;

    #endregion Private Vars

    #region Built in Methods

    private void OnEnable()
    {
        if (this.text == null)
        {
            this.text = GetComponent<TextMeshProUGUI>();
        }

        var shop = GameManager.Instance.shopManager;

        this.text.text = shop.nbUnlockedText.text;
    }

    #endregion Built in Methods
}
