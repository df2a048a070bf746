/*
 * Console command that wipes all cached data and reloads the current scene; RestartApp is also
 * called by other commands that need a fresh start.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using MobileConsole;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecutableCommand(name = "Data/Reset Data")]
public class EraseDataConsoleCommand : Command
{

    public override void InitDefaultVariableValue()
    {
       
    }

    public override void OnVariableValueLoaded()
    {
      
    }

    public override void OnValueChanged(string varName)
    {
     
    }

    public override void Execute()
    {
        DataCache.RemoveAll();
        RestartApp();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the two-frame delay lets the GameManager
    /// object go away before the scene reloads, and the static references are cleared so the
    /// reloaded scene does not start with objects from the old one.
    /// </summary>
    public static void RestartApp()
    {
        
        Object.Destroy(GameManager.Instance.gameObject);
        PlayerController.camera = null;
        PlayerController.forwardFocus = null;
        
        AlreNor.Services.MetaGame.CrossPromotion.CrossPromotionManager.Instance = null;
        Sequence.Create().AddFrameDelay(2).AddAction(() =>
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }).Run();
    }
}
