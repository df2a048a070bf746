/*
 * Asset data that styles log rows: an icon and color entry per log type, plus colors for odd and
 * even rows, looked up by log type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MobileConsole.UI
{
    public class LogCellConfig : ScriptableObject
    {
        [Serializable]
        public class IconConfig
        {
            public LogType logType;
            public Sprite icon;
            public Color color;
        }

        public List<IconConfig> iconConfigs;
        public Color oddCellColor;
        public Color evenCellColor;

        public IconConfig GetIconConfig(LogType logType)
        {
            // Returns the first matching entry, or null when no entry has this type.
            return iconConfigs.Find(config => config.logType == logType);
        }
    }
}
