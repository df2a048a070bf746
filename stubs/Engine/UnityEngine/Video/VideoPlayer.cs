/* Stands in for UnityEngine.Video's VideoPlayer as a data holder; no video plays. */
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public Camera targetCamera { get; set; }
    }
}
