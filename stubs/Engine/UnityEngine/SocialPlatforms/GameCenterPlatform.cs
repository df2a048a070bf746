/* Stands in for the UnityEngine.SocialPlatforms.GameCenter namespace, which the game imports but
 * uses nothing from; one empty type makes the namespace exist. */
namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform { }
}
