/*
 * Row that sets an achievement's user value from a text field. Init binds the achievement and
 * shows its name. The button parses the field as an integer, sends it through
 * AchievementsController.SetUserValue and logs the reward result.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementSetterComponent : MonoBehaviour
    {
        public Text Name;
        public InputField ValueField;
        public Button SetButton;
    
        private Achievement _achievement;

        private void Start()
        {
           SetButton.onClick.AddListener(() =>
           {
               // Text that is not a whole number, such as "12.5" or an empty field, is ignored
               // without feedback.
               if (!int.TryParse(ValueField.text, out var value))
                   return;
               AchievementsController.SetUserValue(_achievement.Id, value).Then((gotReward) =>
               {
                   Debug.Log("Got reward : "+gotReward);
               });
           });
        }

        public void Init(Achievement achievement)
        {
            _achievement = achievement;
           Name.text = _achievement.Name;
        }
    }
}
