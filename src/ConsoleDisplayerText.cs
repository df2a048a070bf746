/*
 * Shows or hides an open-console button on the same object, caching its text and button before the
 * base Awake can raise the activation event.
 */
using TMPro;
using UnityEngine.UI;

public class ConsoleDisplayerText: ConsoleDisplayer
{
    private TextMeshProUGUI text;
    private Button button;

    public new void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
        button = GetComponent<Button>();
        base.Awake();
    }

    /// <summary>
    /// False gives empty text and a non-interactable button; true gives a two-line label and a
    /// clickable button.
    /// </summary>
    public void Activate(bool b)
    {
        if (!b)
        {
            text.text = string.Empty;
            button.interactable = false;
        }
        else
        {
            text.text = "OPEN\nCONSOLE";
            button.interactable = true;
        }
    }
}
