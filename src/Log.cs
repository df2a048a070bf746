/*
 * The game's log front: Debug, Warning and Error write through Unity's Debug.Log, LogWarning and
 * LogError.
 */
public static class Log
{
    public static void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void Warning(string message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void Error(string message)
    {
        UnityEngine.Debug.LogError(message);
    }
}
