/*
 * Button handler that loads a scene asynchronously. It loads the landscape scene when the chosen
 * hub is LANDSCAPE and the portrait scene for any other value.
 */
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Hub
{
    public class HubAccessBehaviour : MonoBehaviour
    {
        [SerializeField]
        SceneField Landscape;

        [SerializeField]
        SceneField Portrait;

        [SerializeField]
        HUB_CHOOSED _choosenHub;

        public void ClickOnButton()
        {
            // SceneField converts implicitly to its stored scene name.
            string sceneName = Portrait;
            if (_choosenHub == HUB_CHOOSED.LANDSCAPE)
                sceneName = Landscape;
            ASceneController.LoadSceneAsync(sceneName);
        }
    }
}
