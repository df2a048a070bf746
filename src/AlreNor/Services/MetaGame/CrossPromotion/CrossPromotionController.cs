/*
 * Fetches one cross-promotion ad for a given format from the public endpoint and keeps the latest
 * result for each format. A CROSSPROMOTION_TYPE is first resolved to its format key and video flag
 * through crossPromotionAdsTypes. The private overload posts the format and platform, builds a
 * CrossPromotionModel from the "application" object of the reply, and stores it in promotions only
 * when its check passes.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
  using System.Collections.Generic;
  using UnityEngine;
  using RSG;
  using AlreNor.Services.DevTools;
  using AlreNor.Services.DevTools.Request;
  using System;
  using AlreNor.Libs.JSON;

  public static class CrossPromotionController
  {
    /// <summary>
    /// Created lazily by GetPromotion. Holds the most recent model for each format key, and a new
    /// fetch replaces the older one.
    /// </summary>
    public static Dictionary<string, CrossPromotionModel> promotions;
    public static Dictionary<CROSSPROMOTION_TYPE,CrossPromotionFormat> crossPromotionAdsTypes = 
      new Dictionary<CROSSPROMOTION_TYPE,CrossPromotionFormat> 
    {
      {CROSSPROMOTION_TYPE.POPUP, new CrossPromotionFormat("popup",900,1500,false)},
      {CROSSPROMOTION_TYPE.HUB_FEATURE, new CrossPromotionFormat("hub_feature",720,400,false)},
      {CROSSPROMOTION_TYPE.VIDEO_404_434, new CrossPromotionFormat("video_404_434",404,434,true)}
    };

    public static IPromise<CrossPromotionModel> GetPromotion(CROSSPROMOTION_TYPE type, string targetDevice = null)
    {
      // A type missing from crossPromotionAdsTypes makes the indexer throw KeyNotFoundException
      // here, before any promise is returned.
      string adsType = crossPromotionAdsTypes[type].adsType;
      bool isVideo = crossPromotionAdsTypes[type].isVideo;

      return GetPromotion(adsType, isVideo, targetDevice);
    }

    private static IPromise<CrossPromotionModel> GetPromotion(string adsType, bool isVideo, string targetDevice)
    {
      if (promotions == null) promotions = new Dictionary<string, CrossPromotionModel>();
      if (adsType == null)
      {
        return Promise<CrossPromotionModel>.Rejected(new AlreNorError(Services.DevTools.Request.ERROR_STATUS.UNKNOWN_ERROR, "Ads Type is not registered in SDK."));
      }
      JSONObject data = new JSONObject();
      data.Add("format", adsType);

      if (targetDevice != null)
      {
          data.Add("platform", targetDevice);
      } else
      {
          // Without a target device, the request asks for the android promotion.
          data.Add("platform", "android");
      }

      return RequestHandler.Post("/public/cross_promotion/get", data, true).Then<CrossPromotionModel>(response =>
      {
        // The format and video flag are set before InitWithCheck, so the media object is read
        // under the format key.
        CrossPromotionModel promotion = new CrossPromotionModel(isVideo, adsType);
        JSONObject json = response.Data["application"].AsObject;
        if (!promotion.InitWithCheck(json))
        {
          // Thrown inside the Then callback, so it rejects the returned promise and the incomplete
          // model is not stored in promotions.
          throw new AlreNorError(Services.DevTools.Request.ERROR_STATUS.UNKNOWN_ERROR, "Promotion of " + adsType + " is incomplete.");
        }

        if (promotions.ContainsKey(adsType))
        {
          promotions[adsType] = promotion;
        }
        else
        {
          promotions.Add(adsType, promotion);
        }

        return promotion;
      });
    }
  }
}
