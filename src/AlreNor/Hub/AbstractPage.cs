/*
 * Base for hub pages. The controller calls Init once, which stores the controller and then runs
 * the AfterInit hook. OnDisplay and OnClose are hooks run when the page is shown or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    public abstract class AbstractPage : MonoBehaviour
    {
        protected HubPageController pageController;

        [SerializeField]
        protected GameObject Loader;
        public abstract string Name { get; }

        public void Init(HubPageController controller)
        {
            pageController = controller;
            AfterInit();
        }

        protected virtual void AfterInit()
        {
        }

        public virtual void OnDisplay()
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
