/*
 * An event handler registered with EventDispatcher, known by the id that Listen returns and that
 * Unlisten takes.
 */
namespace AlreNor.Services.DevTools.Event
{
    public interface IHandler
    {
        /// <summary>
        /// The handler's id.
        /// </summary>
        int GetId();
    }
}
