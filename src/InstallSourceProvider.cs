/*
 * Maps Unity's Application.installMode onto the game's own InstallSource values, used to log where
 * the running build came from.
 */
using UnityEngine;

public class InstallSourceProvider : MonoBehaviour
{
    public enum InstallSource
    {
        Debug,
        Test,
        Store,
        Editor,
        Unknown
    }

    public static InstallSource GetInstallSource()
    {
        return GetSourceFromUnity();
    }

    private static InstallSource GetSourceFromUnity()
    {
        // DeveloperBuild becomes Debug and Adhoc becomes Test; any mode not listed, such as
        // Enterprise or Unknown, falls through to Unknown.
        switch (Application.installMode)
        {
            case ApplicationInstallMode.Store:
                return InstallSource.Store;
            case ApplicationInstallMode.DeveloperBuild:
                return InstallSource.Debug;
            case ApplicationInstallMode.Editor:
                return InstallSource.Editor;
            case ApplicationInstallMode.Adhoc:
                return InstallSource.Test;
            default:
                return InstallSource.Unknown;
        }
    }
}
