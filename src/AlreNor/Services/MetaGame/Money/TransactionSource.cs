/*
 * Origin of a money transaction; NONE is the default 0 value.
 */
namespace AlreNor.Services.MetaGame.Money
{
	public enum TransactionSource
	{
		NONE, GIFT
	}
}
