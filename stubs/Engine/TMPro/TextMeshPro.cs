/* Stands in for TextMesh Pro's UI text and input field as data holders: text, color and margin
 * are kept; setting an input field's text notifies onValueChanged, and Select/Deselect (called
 * by the host) send onSelect/onDeselect with the current text. */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        /// <summary>Left, top, right and bottom margins.</summary>
        public virtual Vector4 margin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        private string text_ = "";
        public string text
        {
            get => text_;
            set { value = value ?? ""; if (value == text_) return; text_ = value; onValueChanged.Invoke(value); }
        }

        public void Select() { onSelect.Invoke(text_); }
        public void Deselect() { onDeselect.Invoke(text_); }
    }
}
