/*
 * Turns the attached object into a button that loads the scene named in TargetSceneName when
 * clicked, reusing any existing Button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlreNor.Services.DevTools.SceneNavigation.Unity
{
    public class GoToSceneComponent : MonoBehaviour
    {
        public string TargetSceneName;

        void Start()
        {
            var button = gameObject.GetComponent<Button>();
            if (button == null)
                button = gameObject.AddComponent<Button>();

            button.onClick.AddListener(() =>
            {
                // The field is read at click time, so later changes take effect.
                SceneManager.LoadScene(TargetSceneName);
            });
        }
    }
}
