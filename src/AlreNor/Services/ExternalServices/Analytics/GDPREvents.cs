/*
 * Sends the consent-popup view and the player's consent answer as parameterless events to the same
 * five analytics providers.
 */
namespace AlreNor.Services.ExternalServices.Analytics {
public static class GDPREvents {
  public enum CONSENT_TYPE {
    ACCEPTED,
    DENIED,
    UNKNOWN
  }

  public static void SendGDPRPopupShowEvent(bool isCustom) {
    // With isCustom true the name is "GDPR custom popup:show", otherwise "GDPR popup:show".
    AnalyticsCenter.SendEvent("GDPR " + (!isCustom ? string.Empty : "custom ") + "popup:show", null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
  }

  public static void SendGDPRStatusChangedEvent(CONSENT_TYPE type) {
    // The enum name follows the colon, e.g. DENIED gives "GDPR popup:DENIED".
    AnalyticsCenter.SendEvent("GDPR popup:" + type, null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
  }
}
}
