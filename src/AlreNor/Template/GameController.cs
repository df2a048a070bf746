/*
 * Drives the game page: PageManager hands itself in through Init, and EndGame, called when a game
 * is over, asks the pager to show the end-game page. It does nothing unless the pager is in GAME.
 */
using UnityEngine;

namespace AlreNor.Template
{
    public class GameController : MonoBehaviour
    {
        protected PageManager pager;

        public void Init(PageManager pager)
        {
            this.pager = pager;
        }

        public void EndGame()
        {
            if (pager == null || pager.Status != PAGE_STATUS.GAME) return;

            pager.DisplayEndGame();
        }
    }
}
