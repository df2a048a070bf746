/*
 * Which hub scene HubAccessBehaviour opens: the portrait or the landscape one.
 */
namespace AlreNor.Hub
{
    public enum HUB_CHOOSED
    {
        PORTRAIT, LANDSCAPE
    }
}
