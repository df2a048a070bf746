/*
 * Shows a localized string on a UI Text or, failing that, a TextMesh on the same object,
 * optionally inserting a runtime value and forcing its case. Start picks the component and does
 * the first render by assigning EndedValue, whose setter reruns UpdateText on every change.
 */
using System;
using AlreNor.Services.DevTools.Event;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.DevTools.Language
{
    public class LocalizedTextBehaviour : MonoBehaviour
    {
        [SerializeField]
        string DefaultValue = string.Empty;
        [SerializeField]
        private string LocalizedKey;
        [SerializeField]
        private string TextMeshSortingLayer = string.Empty;
        [SerializeField]
        private TEXTCASE_TYPE CaseType;
        [SerializeField]
        private bool UsesEndedValue;

        string _endedValue = string.Empty;

        public string EndedValue
        {
            get
            {
                return _endedValue;
            }
            set
            {
                _endedValue = value;
                UpdateText();
            }
        }

        Text text;
        TextMesh textMesh;

        bool isText = true;

        void Start()
        {
            text = base.GetComponent<Text>();
            if (text == null)
            {
                textMesh = base.GetComponent<TextMesh>();
                if (textMesh == null)
                {
                    throw new Exception("LocalizedText need a Text or TextMesh component !");
                }
                else
                {
                    isText = false;

                    // Only the TextMesh path sets a sorting layer, on its MeshRenderer; an empty
                    // value leaves the renderer's layer unchanged.
                    if (this.TextMeshSortingLayer != string.Empty)
                        base.GetComponent<MeshRenderer>().sortingLayerName = this.TextMeshSortingLayer;
                }
            }

            // Going through the property setter triggers the first UpdateText; DefaultValue is
            // used only if nothing set EndedValue before Start.
            EndedValue = _endedValue == string.Empty ? DefaultValue : _endedValue;
        }

        public void UpdateText()
        {
            // Before Start finds a component, or while LocalizedTranslate is not initialized, this
            // does nothing, so a value set early is kept and shown on the next update.
            if (!LocalizedTranslate.IsInitialized() || (text == null && textMesh == null))
                return;

            string result = LocalizedTranslate.GetLocalized(LocalizedKey, null);
            // The localized string is a format pattern: "Level {0}" with EndedValue "3" gives
            // "Level 3".
            if (this.UsesEndedValue)
                result = string.Format(result, this.EndedValue);
            switch (CaseType)
            {
                case TEXTCASE_TYPE.LOWER_CASE:
                    result = result.ToLower();
                    break;
                case TEXTCASE_TYPE.UPPER_CASE:
                    result = result.ToUpper();
                    break;
                default:
                    break;
            }

            if (isText)
            {
                text.text = result;
            }
            else
            {
                textMesh.text = result;
            }
        }

        public void SetValue(object o)
        {
            EndedValue = o.ToString();
        }
    }
}
