/*
 * Shows the clear button only while the filter field holds text and is not being edited. The
 * button is hidden at start, when the text empties and on selection. It is shown again on deselect
 * if text remains.
 */
using TMPro;
using UnityEngine;

namespace MobileConsole
{
    public class ClearFilterButton : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _inputField;
    
        private void Awake()
        {
            _inputField.onValueChanged.AddListener(OnValueChanged);
            _inputField.onSelect.AddListener(OnSelect);
            _inputField.onDeselect.AddListener(OnDeselect);
            gameObject.SetActive(false);
        }

        private void OnValueChanged(string value)
        {
            // Typing text never shows the button; it only comes back through OnDeselect.
            if (string.IsNullOrEmpty(value))
            {
                gameObject.SetActive(false);
            }
        }

        private void OnSelect(string value)
        {
            gameObject.SetActive(false);
        }

        private void OnDeselect(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                gameObject.SetActive(true);
            }
        }
    }
}
