/*
 * Describes one ad format: the key sent to the server, its width and height as a Vector2, and
 * whether it is a video.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using AlreNor.Libs.JSON;
  using UnityEngine;

  public class CrossPromotionFormat 
  {
    public CrossPromotionFormat(string adsType,int width, int height, bool isVideo=false)
    {
      this.adsType = adsType;
      this.isVideo = isVideo;
      // For example, the popup entry gives a size of (900, 1500).
      this.size = new Vector2(width,height);
    }

    public string adsType { get; private set; }
    public bool isVideo { get; private set; }
    public Vector2 size { get; private set; }
  }
}
