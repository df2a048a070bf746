/*
 * Console command that stores the activateNoAds toggle under the ads manager's no-ads key and then
 * restarts through the reset command's RestartApp, without erasing other cached data.
 */
using AlreNor.Services.DevTools.Cache;
using MobileConsole;

[ExecutableCommand(name = "Data/No Ads")]
public class NoAdsConsoleCommand : Command
{
    public bool uselessBool;

    public bool activateNoAds;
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
        DataCache.CacheValue(AdsManager.noAdsKey, activateNoAds);
        EraseDataConsoleCommand.RestartApp();
        
    }
}
