/*
 * Currencies a shop item can be priced in: premium, soft, coins, or in-app purchase.
 */
using Game.Services.Local;
using AlreNor.Services.DevTools.Analytics;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Patterns.DesignPatterns;
using Newtonsoft.Json;

namespace AlreNor.Services.MetaGame.Shop
{
	public enum CURRENCY
	{
		PREMIUM, SOFT, COINS, IAP
	}
}
