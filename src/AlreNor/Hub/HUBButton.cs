/*
 * Tints a tab button. SetValue(true) applies the selected colours to the background, icon and
 * label, and false applies the unselected ones. Any unassigned reference is skipped.
 */
using AlreNor.Template;
using AlreNor.Tools.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    public class HUBButton : MonoBehaviour
    {
        [SerializeField]
        Color ButtonSelect;

        [SerializeField]
        Color ButtonUnSelect;

        [SerializeField]
        Color IconSelect;

        [SerializeField]
        Color IconUnSelect;
        
        [SerializeField]
        Image icon, button;

        [SerializeField]
        Text text;

        public void SetValue(bool val)
        {
            if (button != null)
                button.color = val ? ButtonSelect : ButtonUnSelect;
            if (icon != null)
                icon.color = val ? IconSelect : IconUnSelect;
            // The label reuses the icon colours rather than having its own pair.
            if(text != null)
                text.color = val ? IconSelect : IconUnSelect;
        }
    }
}
