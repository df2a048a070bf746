/*
 * Console command that passes its level value to the level manager's SetMedals.
 */
using MobileConsole;

[ExecutableCommand(name = "Data/Set Medals")]
public class SetMedalsConsoleCommand : Command
{
    public bool uselessBool;

    public int level;
    public override void InitDefaultVariableValue()
    {
       
    }

    public override void OnVariableValueLoaded()
    {
      
    }

    /// <summary>
    /// Any variable edit raises level to at least 1 before Execute can use it.
    /// </summary>
    public override void OnValueChanged(string varName)
    {
        if (level < 1)
        {
            level = 1;
        }
       
    }

    public override void Execute()
    {
        var manager = GameManager.Instance.levelManager;
        manager.SetMedals(level);            
    }
}
