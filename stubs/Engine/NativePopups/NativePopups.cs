/* Stands in for the native Android popup plugin: AndroidDialog and AndroidMessage print what they
 * show, and the player always takes the negative choice (a dialog answers NO, a message is closed). */
using System;
using UnityEngine;

public enum AndroidDialogResult { YES, NO, CLOSED }

public class AndroidDialog
{
    public string urlString;

    /// <summary>The player's answer; a handler added after the answer (always NO) runs at once.</summary>
    public event Action<AndroidDialogResult> ActionComplete
    {
        add { if (value != null) value(AndroidDialogResult.NO); }
        remove { }
    }

    public static AndroidDialog Create(string title, string message, string yes, string no)
    {
        Debug.Log("[AndroidDialog] " + title + ": " + message + " [" + yes + " / " + no + "] -> " + no);
        return new AndroidDialog();
    }
}

public class AndroidMessage
{
    public static AndroidMessage Create(string title, string message, string ok)
    {
        Debug.Log("[AndroidMessage] " + title + ": " + message + " [" + ok + "] -> closed");
        return new AndroidMessage();
    }
}
