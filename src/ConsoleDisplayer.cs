/*
 * Raises OnActivateConsoleEvent with whether the debug console should be available, and opens the
 * MobileConsole log on request. Awake first logs the install source, then reports IsAllowed at
 * once when logged in, or reports false and hands IsLoggedIn to Wait as the condition for
 * reporting the real answer.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.Events;

public class ConsoleDisplayer : MonoBehaviour
{
    public UnityBoolEvent OnActivateConsoleEvent;

    public List<string> allowedAccounts = new List<string>()
    {
        "G:1000000001",
        "G:1000000002",
        "G:1000000003",
        "G:1000000004",
        "G:1000000005"

    };

    public void Awake()
    {
        PrintInstallSource();
        // Sending false first puts listeners into the disabled state for the whole wait.
        if (!IsLoggedIn())
        {
            Enable(false);
            this.Wait(IsLoggedIn, () =>
            {
                Enable(IsAllowed());
            });
        }
        else
        {
            Enable(IsAllowed());
        }
    }

    public void OpenConsole()
    {
        MobileConsole.LogConsole.Show();
    }

    private void Enable(bool b)
    {
        if (OnActivateConsoleEvent != null)
            OnActivateConsoleEvent.Invoke(b);
    }

    private bool IsLoggedIn()
    {
        return true;
    }

    private bool IsAllowed()
    {
        return false;
    }

    private void PrintInstallSource()
    {
        string log = "Install source: " + InstallSourceProvider.GetInstallSource();
        Log.Debug(log);
    }
}
