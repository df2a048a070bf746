/*
 * Holds the cross-promotion manager instance of the running game. The debug console's erase-data
 * command clears it, so the next promotion is set up from scratch.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  public class CrossPromotionManager
  {
    /// <summary>
    /// The current instance, or null when none is set up.
    /// </summary>
    public static CrossPromotionManager Instance { get; set; }
  }
}
