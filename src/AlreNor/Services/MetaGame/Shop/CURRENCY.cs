/*
 * Currencies a shop item can be priced in: premium, soft, coins, or in-app purchase.
 */
using AlreNor.Tools.Extensions;
using Newtonsoft.Json;

namespace AlreNor.Services.MetaGame.Shop
{
	public enum CURRENCY
	{
		PREMIUM, SOFT, COINS, IAP
	}
}
