/*
 * Fixed set of splash screen teams, each with portrait and landscape image paths under
 * Assets/Shell/Sources/SplashScreens/ and a background color.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace AlreNor.Services.GamingCloud
{
    /// The order team who won SS are very important. :)
    public class SplashScreenTeam
    {
        /// <summary>
        /// MadJoh is the only team with a white background; every team uses the same file for both
        /// orientations.
        /// </summary>
        public static SplashScreenTeam MadJoh = new SplashScreenTeam("MadJoh.png", "MadJoh.png", Color.white);
        public static SplashScreenTeam AmandaLee = new SplashScreenTeam("AmandaLee.png", "AmandaLee.png", Color.black);
        public static SplashScreenTeam MindyBlack = new SplashScreenTeam("MindyBlack.png", "MindyBlack.png", Color.black);
        public static SplashScreenTeam AlreNor = new SplashScreenTeam("AlreNor.png", "AlreNor.png", Color.black);

        /// <summary>
        /// Being private, the constructor leaves these four static fields as the only instances.
        /// </summary>
        private SplashScreenTeam(string portraitPath, string landscapePath, Color backgroundColor)
        {
            // File names are joined to the folder path, so "AlreNor.png" becomes
            // "Assets/Shell/Sources/SplashScreens/AlreNor.png".
            PortraitPath = "Assets/Shell/Sources/SplashScreens/" + portraitPath;
            LandscapePath = "Assets/Shell/Sources/SplashScreens/" + landscapePath;
            BackgroundColor = backgroundColor;
        }

        public string PortraitPath { get; private set; }
        public string LandscapePath { get; private set; }
        public Color BackgroundColor { get; private set; }
    }
}
