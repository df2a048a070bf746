/*
 * Top-level screen states: menu, in game, and end of game.
 */
namespace AlreNor.Template
{
	public enum PAGE_STATUS
	{
		MENU, GAME, ENDGAME
	}
}
