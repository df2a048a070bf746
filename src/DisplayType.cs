/*
 * What AdsManager shows at the end of a game, picked per number of games finished: nothing, an
 * interstitial, the rate popup or the no-ads popup.
 */
public enum DisplayType
{
    None,
    Interstitial,
    PopupRate,
    PopupNoAds
}
