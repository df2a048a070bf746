/*
 * Switches between the menu, game and end-game canvases, keeping exactly one active and recording
 * which in Status. Start hands this manager to all three controllers before showing the menu, so
 * MenuController has its pager when OnEnable fires.
 */
using UnityEngine;

namespace AlreNor.Template
{
    public class PageManager : MonoBehaviour
    {
        [SerializeField] MenuController canvasMenu;
        [SerializeField] GameController canvasGame;
        [SerializeField] EndGameController canvasEndGame;

        public PAGE_STATUS Status {
            get { return status; }
        }

        PAGE_STATUS status;

        protected virtual void Start()
        {
            canvasMenu.Init(this);
            canvasGame.Init(this);
            canvasEndGame.Init(this);

            DisplayHome();
        }

        public virtual void DisplayHome()
        {
            // Status is set before the menu canvas is activated because MenuController.OnEnable
            // checks for MENU; setting it afterwards would skip BeforeEnable.
            status = PAGE_STATUS.MENU;
            canvasMenu.gameObject.SetActive(true);
            canvasGame.gameObject.SetActive(false);
            canvasEndGame.gameObject.SetActive(false);
        }

        public virtual void DisplayGame()
        {
            status = PAGE_STATUS.GAME;
            canvasGame.gameObject.SetActive(true);
            canvasMenu.gameObject.SetActive(false);
            canvasEndGame.gameObject.SetActive(false);
        }

        public virtual void DisplayEndGame()
        {
            status = PAGE_STATUS.ENDGAME;
            canvasEndGame.gameObject.SetActive(true);
            canvasMenu.gameObject.SetActive(false);
            canvasGame.gameObject.SetActive(false);
        }

    }
}
