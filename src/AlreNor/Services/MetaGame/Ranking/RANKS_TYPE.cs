/*
 * Ranking scopes: global, friends only, or mixed, with GLOBAL as the default.
 */
namespace AlreNor.Services.MetaGame.Ranking
{
	public enum RANKS_TYPE
	{
		GLOBAL, FRIENDS, MIXED
	}
}
