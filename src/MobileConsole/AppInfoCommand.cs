/*
 * Console command, listed as System/App Info, that logs the product name, bundle identifier and
 * version as one multi-line debug message.
 */
using System.Text;
using UnityEngine;

namespace MobileConsole
{
    [ExecutableCommand(name = "System/App Info")]
    public class AppInfoCommand : Command
    {
        public override void Execute()
        {
            var sb = new StringBuilder();
            
            sb.AppendLine($"App name: {Application.productName}");
            sb.AppendLine($"Bundle identifier: {Application.identifier}");
            sb.AppendLine($"App version: {Application.version}");
            
            Log.Debug(sb.ToString());
        }
    }
}
