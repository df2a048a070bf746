/*
 * Serves as the scene-wide singleton that holds references to the other managers and sets up the
 * play area. Awake keeps the first instance, caps the frame rate and fits the screen-border
 * sprites and colliders to the camera. Start sets time scale back to 1 whenever an interstitial
 * closes, initializes GameAnalytics and runs the data patches once the shop has its skins. Pause,
 * skip and go-home change time scale around ads, and SkipLevel always restores it after the
 * rewarded ad. An editor button builds a build-notice message and posts it to a Slack channel.
 */
using Facebook.Unity;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.Ads;
using UnityEngine;
using System;
using AlreNor.Libs.JSON;
using AlreNor.Tools.NET;
using Sirenix.OdinInspector;

public class GameManager : MonoBehaviour
{
    #region Public Variables
    /// <summary>
    /// The instance.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// The new camera to put in the scene
    /// </summary>
    [Header("Camera")]
    public Camera camera;

    /// <summary>
    /// The player.
    /// </summary>
    [Header("Player")]
    public PlayerController playerPrefab;

    /// <summary>
    /// The percentage of the screen reserved for the border (ie: percentageBorderMargin of 0.2 will lead to a 20% margin around the map)
    /// </summary>
    [Range(0f, 0.5f)]
    public float percentageBorderMargin = .05f;

    /// <summary>
    /// The size of the camera
    /// </summary>
    public static Vector2 cameraSize = Vector2.zero;

    /// <summary>
    /// The levels manager.
    /// </summary>
    [Header("Other Management Scripts")]
    public LevelsManager levelManager;
    /// <summary>
    /// The UI manager.
    /// </summary>
    public UIManager uiManager;
    /// <summary>
    /// The analytics manager.
    /// </summary>
    public AnalyticsManager analyticsManager;
    /// <summary>
    /// The color changer.
    /// </summary>
    public ColorChanger colorChanger;
    /// <summary>
    /// The ads manager.
    /// </summary>
    public AdsManager adsManager;
    /// <summary>
    /// The shop manager.
    /// </summary>
    public ShopManager shopManager;
    /// <summary>
    /// The achievement manager.
    /// </summary>
    public AchievementManager achievementManager;

    public Patcher patcher;

    public ModeManager modeManager;
    #endregion

    #region Unity Methods
    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = 60;
        // A second GameManager destroys only this component, not its game object, and skips
        // SetupCamera.
        if (GameManager.Instance == null) { GameManager.Instance = this; }
        else { Destroy(this); return; }

        // Runs in Awake so cameraSize and the borders are ready before any Start method reads
        // them.
        SetupCamera();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Every interstitial close sets time scale back to 1, whatever paused it; the subscription
        // ends with this object.
        EventListenerCenter.Default.SubscribeUntilDestroy(AlreNor.Services.ExternalServices.Ads.AdsCenter.Notif_Interstitial_Closed, gameObject, (bool val) => { Extensions.SetTimeScale(1f); }, a => true);
        GameAnalyticsSDK.GameAnalytics.Initialize();
        // The patches may move the saved level, which the menu has already read: it is read again.
        this.Wait(() => shopManager.skins != null && levelManager.patternManagers != null, () =>
        {
            patcher.StartPatching();
            levelManager.SetLevel(LevelsManager.GameMode.Normal, modeManager.unlockModes[LevelsManager.GameMode.Normal].GetCurrentLevel(true));
        });

    }

    public void Pause()
    {
        Extensions.SetTimeScale(0f);
    }

	public void UnPause()
	{
		Extensions.SetTimeScale(1f);
	}

	/// <summary>
	/// Go back to menu.
	/// </summary>
	public void GoHome()
	{
        Extensions.SetTimeScale(1f);
        if (PlayerController.player != null) { Destroy(PlayerController.player.gameObject); }
		levelManager.UnloadLevel();

        // The end-game ad or rate choice runs each time the player goes home, and its result is
        // ignored.
        adsManager.ShowEndGameDisplay().Then((bool b) => { });
        RaceGhostsManager.Instance.StopRace();
	}

	/// <summary>
	/// Skips the level.
	/// </summary>
	public void SkipLevel()
	{
        Extensions.SetTimeScale(0f);
        // Time stays frozen while the rewarded ad plays and returns to 1 on success, on no reward
        // and on error; only a shown ad sends the end event and ends the level.
        adsManager.StartRewarded(levelManager.gameMode == LevelsManager.GameMode.Challenge ? "SkipChallenge" : "Skip").Then(shown => {
            Extensions.SetTimeScale(1f);
            if (!shown) { return; }
            analyticsManager.SendEnd(true, -1);
            uiManager.ShowEndGame();
        }).Catch((System.Exception err) => {
            Extensions.SetTimeScale(1f);
        });
	}

	#endregion

	#region Methods
	/// <summary>
	/// Sets the size of the camera and borders according to the aspect ratio of the screen.
	/// This is done in order to get the same visibility no matter the aspect ratio.
	/// </summary>
	[ContextMenu("Setup Camera")]
	private void SetupCamera()
    {
        // For example, orthographicSize 5 and aspect 0.5 give cameraSize 10 high by 5 wide in
        // world units.
        cameraSize.y = camera.orthographicSize * 2;
        cameraSize.x = cameraSize.y * camera.aspect;

        // No top border is placed; each child must exist under the camera, or the .gameObject
        // access throws.
        Transform cLimitsBottom = camera.transform.Find("CameraLimitsBottom");
        Transform cLimitsLeft = camera.transform.Find("CameraLimitsLeft");
		Transform cLimitsRight = camera.transform.Find("CameraLimitsRight");

		PlaceGO(cLimitsBottom.gameObject, BorderPosition.Bot);
		PlaceGO(cLimitsLeft.gameObject, BorderPosition.Left);
		PlaceGO(cLimitsRight.gameObject, BorderPosition.Right);
    }

    private enum BorderPosition { Top, Bot, Left, Right }
    private void PlaceGO(GameObject go, BorderPosition pos)
    {
		Vector2 realSize = go.GetComponent<SpriteRenderer>().size;
        // Horizontal borders are scaled to the camera width and vertical ones to its height, so a
        // 2-unit-wide sprite on a 5-wide camera gets ratio 2.5.
        float ratio = (pos == BorderPosition.Bot || pos == BorderPosition.Top) ? cameraSize.x / realSize.x : cameraSize.y / realSize.y;
        go.transform.SetScale(ratio);

        // Shifts each collider outward, away from the screen, by this amount in the sprite's local
        // space.
        float colliderOffset = 0.6f;

        var boxCol = go.GetComponent<BoxCollider2D>();
        Vector3 edge = Vector3.zero;
        switch (pos)
        {
            case BorderPosition.Top:
                edge.y = cameraSize.y / 2;
                boxCol.offset = new Vector2(0, colliderOffset);
                break;
            case BorderPosition.Bot:
                edge.y = -cameraSize.y / 2;
                boxCol.offset = new Vector2(0, -colliderOffset);
                break;
            case BorderPosition.Right:
                edge.x = cameraSize.x / 2;
                boxCol.offset = new Vector2(colliderOffset, 0);
                break;
            case BorderPosition.Left:
                edge.x = -cameraSize.x / 2;
                boxCol.offset = new Vector2(-colliderOffset, 0);
                break;
            default:
                break;
        }
        // Each border is pushed beyond the screen edge by the margin and keeps the camera's z;
        // margin 0.05 on a 5-wide camera puts the right border 2.5 × 1.05 = 2.625 right of the
        // camera center.
        go.transform.position = camera.transform.position + edge * (1 + percentageBorderMargin);
    }
    #endregion

    #region EditorMethods
    [GUIColor(0f, 1f, 0f)]
    [Button]
    [PropertySpace(32)]
    void PostOnSlack(bool pingChannel=false, string botName="Stickman Hook Bot", 
                        string imgURL = "https://images.example/bot-icon.jpg",
                        string channel="general",
                        bool apk = true, bool testflight = true, string toTest = "Tout !") 
    {
        // Nothing is posted unless at least one build target is selected.
        if (!apk && !testflight) {
            Debug.LogWarning("No version to test = no post on slack :D"); return;
        }

        string version = Application.version;
        string productName = Application.productName;
        // The <!channel> prefix makes Slack notify everyone in the channel.
        string mainText = pingChannel ? "<!channel> " : "";
		mainText += "Nouvelle version de " + productName + " (v" + version + ") disponible sur:\n\n";
        if (apk) { mainText += "> - Android: APK disponible sur <#CHANNEL_ID|apk> !\n"; }
        if (testflight) { mainText += "> - iOS: Testflight disponible !\n"; }
        mainText += "\nChoses à tester:\n> " + toTest;


        // A missing # is added, so general becomes #general.
        if (!channel.StartsWith("#")) { channel = '#' + channel; }

        string token = "YOUR_SLACK_TOKEN";

        // The token is sent in the JSON body along with the message fields.
        JSONObject j = new JSONObject();
        j["username"] = botName;
        j["icon_url"] = imgURL;
        j["text"] = mainText;
        j["channel"] = channel;
        j["token"] = token;
        
        // The response text is logged on success and the error on failure.
        WebRequest.PostRequest("https://slack.com/api/chat.postMessage", j)
            .Then(n => { Debug.LogWarning("Message sent to slack: " + (string)n); })
            .Catch(err => { Debug.LogError(err); });
    }
    #endregion
}
