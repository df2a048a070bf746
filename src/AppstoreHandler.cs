/*
 * Opens the store page of an app, given its store id, through Application.OpenURL.
 */
using UnityEngine;

public class AppstoreHandler : MonoBehaviour
{
    /// <summary>
    /// Opens the store page of the app with this id (the Android package name in this build).
    /// </summary>
    public void openAppInStore(string appId)
    {
        Application.OpenURL("market://details?id=" + appId);
    }
}
