/*
 * Test screen for the ads service. It registers a custom consent popup and starts the ads center,
 * then every 30 frames paints two images green or red by whether an interstitial and a rewarded ad
 * are ready. Its public methods show each ad type, toggle the banner and force the consent popup,
 * logging each promise result.
 */
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Services.Security;
using AlreNor.Libs.JSON;

public class AdsTest : MonoBehaviour {

	public Image RewardedReady;
    public Image InterstitialReady;
    public GDPRPopup customPopUp;
    public Transform canvasPopUp;

	private bool bannerHidden = false;
	
	// Use this for initialization
	void Start () {
        // The custom popup and the canvas it is shown under are handed over before Init runs.
        AdsCenter.SetCustomGDPR(customPopUp, canvasPopUp);
		AlreNor.Services.ExternalServices.Ads.AdsCenter.Init (0f, 0f, 0, true, null, null);
	}
	
	// Update is called once per frame
	void Update () {

        // Every line below dereferences Instance, so frames are skipped while it is null.
        if (AdsCenter.Instance == null)

            return;

        // Readiness is polled only on frames divisible by 30, such as 30, 60 and 90.
        if (Time.frameCount % 30 != 0)    
            return;        
        

		InterstitialReady.color = AdsCenter.Instance.IsInterstitialReady ? Color.green : Color.red;
        RewardedReady.color = AdsCenter.Instance.IsRewardedReady ? Color.green : Color.red;
	}

	public void DisplayRewarded() {
		AdsCenter.Instance.DisplayRewarded ()
            .Then(res => {
                Debug.Log ("Rewarded Done : " + (string)res.ToJSON ());
            })
            .Catch(err =>
                   {
                       Debug.LogError(err);
                   });
	}

	public void DisplayIntertitial() {
		AdsCenter.Instance.DisplayInterstitial ()
            .Then(res => {
                Debug.Log ("Inter Done : " + res);
            });
	}

	public void DisplayBanner() {
		// bannerHidden starts false, so the first call hides the banner and flips it to true, and
		// the next call shows it; ^= true simply toggles.
		if (bannerHidden)
			AdsCenter.Instance.DisplayBanner ();
		else 
			AdsCenter.Instance.HideBanner();
		bannerHidden ^= true;
	}

    public void DisplayGDPRPopUp()
    {
        DisplayGDPRPopUp(true);
    }

    /// <summary>
    /// force defaults to false, but the public wrapper above always passes true.
    /// </summary>
    private void DisplayGDPRPopUp(bool force = false)
    {
        AdsCenter.Instance.ShowGDPRPopUp(force)
            .Then(result =>
            {
                Debug.Log("DONE : " + result);
            })
            .Catch(error =>
            {
                Debug.LogError("Error : " + error);  
            });
    }
}
