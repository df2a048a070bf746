/*
 * Shows an IProgressor once: the image fill is set to Ratio and the text to "Progress / Max", for
 * example "3 / 10". Either element may be left unassigned, and nothing here updates them after
 * Init.
 */
using AlreNor.Services.UI.Model;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.UI.Unity
{
    public class ProgressBarComponent : MonoBehaviour
    {
        public Image ProgressContent;
        public Text ProgressText;

        private IProgressor _progressor;

        public void Init(IProgressor progressor)
        {
            _progressor = progressor;

            if (ProgressContent != null)
                ProgressContent.fillAmount = _progressor.Ratio;

            if (ProgressText != null)
                ProgressText.text = _progressor.Progress + " / " + _progressor.Max;
        }
    }
}
