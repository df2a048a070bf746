/*
 * Ways a cross-promotion can be presented: popup, hub feature or a video variant.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
	public enum CROSSPROMOTION_TYPE
	{
		POPUP, HUB_FEATURE, VIDEO_404_434
	}
}
