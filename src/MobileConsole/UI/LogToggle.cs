/*
 * Write-only bridge from the abstract log toggle to a Unity Toggle and a count label; setting isOn
 * or text only pushes the value to that widget.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MobileConsole.UI
{
    public class LogToggle : ILogToggle
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private TextMeshProUGUI _lbNum;

        public override bool isOn
        {
            set => _toggle.isOn = value;
        }

        public override string text
        {
            set => _lbNum.text = value;
        }
    }
}
