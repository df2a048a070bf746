/*
 * Shows the skins just unlocked, one after the other: each one's image and dance in a popup that
 * the player closes with Next. Skins given while the popup is open are shown after the current ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinPopupManager : Singleton<SkinPopupManager>
{
    public Animator animator;
    public Image img;
    public Animator danceAnimator;

    private readonly Queue<Skin> toShow = new Queue<Skin>();

    /// <summary>
    /// Queues the skins (null entries are left out) and opens the popup on the first one.
    /// </summary>
    public void ShowUnlocks(List<Skin> skins)
    {
        bool showing = toShow.Count > 0;
        foreach (Skin skin in skins)
        {
            if (skin != null) toShow.Enqueue(skin);
        }
        if (!showing && toShow.Count > 0)
        {
            ShowCurrent();
            animator.SetTrigger("Show");
        }
    }

    /// <summary>
    /// The popup's button: the next skin, or the popup closes after the last one.
    /// </summary>
    public void Next()
    {
        if (toShow.Count == 0) return;
        toShow.Dequeue();
        if (toShow.Count > 0) ShowCurrent();
        else animator.SetTrigger("Hide");
    }

    private void ShowCurrent()
    {
        Skin skin = toShow.Peek();
        img.sprite = skin.GetFallinSprite();
        skin.GetImage().Then(sprite => { img.sprite = sprite; });
        danceAnimator.runtimeAnimatorController = skin.GetFinishAnimatorController();
    }
}
