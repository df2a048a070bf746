/*
 * Drives the menu page: PageManager hands itself in through Init, OnEnable runs the BeforeEnable
 * hook only while the pager reports MENU, and Play runs the BeforePlay hook before asking the
 * pager to show the game page. Subclasses override the two promise hooks to do work before the
 * menu settles or before the game starts.
 */
using RSG;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Template
{
    public class MenuController : MonoBehaviour
    {
        protected PageManager pager;

        public void Init(PageManager pager)
        {
            this.pager = pager;
        }

        void OnEnable ()
        {
            if (pager == null) return;

            if (pager.Status != PAGE_STATUS.MENU) return;

            BeforeEnable().ThenInMainThread((v) => {
                alreadyClickPlay = false;
                AfterEnable();
            });
        }

        protected virtual IPromise<bool> BeforeEnable()
        {
            return Promise<bool>.Resolved(true);
        }

        protected void AfterEnable()
        {
        }

        protected virtual IPromise<bool> BeforePlay()
        {
            return Promise<bool>.Resolved(true);
        }
        bool alreadyClickPlay = false;
        public void Play ()
        {
            if (pager.Status != PAGE_STATUS.MENU) return;

            // A second tap while BeforePlay is still pending returns here, so only one game switch
            // is requested per play.
            if (alreadyClickPlay)
                return;
            alreadyClickPlay = true;

            BeforePlay().ThenInMainThread((v) => {
                alreadyClickPlay = false;
                pager.DisplayGame();
            });
                
        }

    }
}
