/*
 * States of a rating prompt, from the user's answers to rated, remind, declined and closed.
 */

namespace AlreNor.Services.MetaGame.Rating
{
	public enum MESSAGE_STATE
	{
		OK, YES, NO, RATED, REMIND, DECLINED, CLOSED
	}
}
