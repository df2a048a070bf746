/*
 * Runs a grappling ball that spawns at the level's spawn point, hooks onto its closest Target
 * through a SpringJoint2D while the button is held, respawns when it leaves the play area and ends
 * the level on landing on the finish line. Awake sets up either the real player (caches camera
 * settings in static fields and replaces the static `player`) or a non-real copy that has a
 * balancingHook and grabs it one frame later. Each frame, Update picks the closest target, checks
 * bounds, reads input, then lays the rope sprite between the body and its anchor. Respawn may show
 * an interstitial before Spawn, and Finish slows time, zooms in and shows the end screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools;
using static AlreNor.Services.GameTools.Easings;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Tools.Extensions;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Points to the current real instance; a new real instance's Awake destroys the previous
    /// holder's game object before taking its place.
    /// </summary>
    public static PlayerController player;

    //CAMERA
    public static float initialCameraZoom;

    /// <summary>
    /// These defaults, initialCameraZoom and initialBoundary are read from the camera only while
    /// `camera` is still null, so later player instances restore the first values rather than ones
    /// ZoomOnPlayer changed.
    /// </summary>
    public static float initialForwardFocus = 1f;
    public static float initialForwardFocusSmoothness = .5f;
    public static float initialBoundary;
    public static Camera camera;
    public static ProCamera2DForwardFocus forwardFocus;
    /// <summary>
    /// Overwritten in Awake by the position of the object named LevelsManager.currentSpawnName when
    /// one exists.
    /// </summary>
    public Vector2 startingPos = Vector2.zero;
    /// <summary>
    /// Filled in Awake with every Target in the scene and extended by AddTarget; scanned in full
    /// each frame by UpdateClosestTarget.
    /// </summary>
    public List<Target> targets = new List<Target>();

    public Target closestTarget { get; private set; }
    public Target hookedTarget { get; private set; }
    public SpriteRenderer finishLine { get; private set; }


    [Header("Rope Impulse")]
    public Transform ropeSprite;

    public bool ropeImpulseActive = true;
    public float ropeImpulseForce = 0.05f;
    public float ropeImpulseCooldown = 0.5f;
    /// <summary>
    /// Time.time of the last release impulse; with a 0.5 cooldown, releases at 1.0 and 1.3 push
    /// only once.
    /// </summary>
    private float lastImpulse = 0f;

    [Header("Spawn")]
    public GameObject spawnFX;

    /// <summary>
    /// Multiplies the spawn FX particle system's `time` to give the delay before the ball appears.
    /// </summary>
    [Range(0, 1)]
    public float timeToSpawn = 0.75f;

    /// <summary>
    /// Seconds for the elastic scale tween from 0 to initialScale.
    /// </summary>
    [Range(0, 1)]
    public float growthDuration = 0.25f;

    [Header("Other controllers")]
    public PlayerAnimationController animationController;

    public PlayerGhostController ghostController;

    [Header("Misc")]
    public int nbOfDeathBeforeSkip = 5;

    public float cameraZoomOnEndGame = 2f;

    /// <summary>
    /// Scales the angular velocity SetRotation derives from surface contact.
    /// </summary>
    public float angularMultiplier = 1;

    public Transform _t { get; private set; }
    public Rigidbody2D _rb { get; private set; }
    /// <summary>
    /// When assigned, the instance is not real: it skips camera and spawn setup and hooks onto this
    /// body instead of a Target.
    /// </summary>
    public Rigidbody2D balancingHook;
    public GameObject confettisPrefab;

    public bool isReal { get; private set; } = true;

    public int deathCount { get; private set; } = 0;

    private CircleCollider2D _collider;
    private SpringJoint2D _joint;
    private TrailRenderer _trailRd;
    private bool canRespawn = true;

    private Vector2 finishSize;
    private bool finished;
    private bool canGrap = false;
    private float initialScale;
    /// <summary>
    /// -1 means not captured yet; SetupRope stores the rope's x scale on the first replay-saving
    /// frame and reuses it.
    /// </summary>
    private float ropeScaleX = -1;

    private void Awake()
    {
        isReal = balancingHook == null;

        _t = transform;
        _rb = GetComponent<Rigidbody2D>();
        _collider = GetComponent<CircleCollider2D>();
        _joint = GetComponent<SpringJoint2D>();
        _trailRd = transform.Find("Trail").GetComponent<TrailRenderer>();

        // Detached so the rope is placed in world space by SetupRope rather than rotating and
        // scaling with the ball; OnDestroy therefore destroys it separately.
        ropeSprite.parent = null;

        // Sets the falling sprite now; Start calls again and only sets the animator.
        UpdateSkin(true);

        if (isReal)
        {
            if (camera == null)
            {
                camera = ProCamera2D.Instance.GetComponent<Camera>();
                initialCameraZoom = camera.orthographicSize;
                forwardFocus = camera.GetComponent<ProCamera2DForwardFocus>();
                initialForwardFocus = forwardFocus.LeftFocus;
                initialForwardFocusSmoothness = forwardFocus.TransitionSmoothness;
                // Only the top boundary is stored; the bottom is restored as its negation, so both
                // are kept symmetric about y = 0.
                initialBoundary = GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary;
            }

            if (player != null)
            {
                Destroy(player.gameObject);
                player = null;
            }

            var spawn = GameObject.Find(LevelsManager.currentSpawnName);
            if (spawn != null)
            {
                startingPos = spawn.transform.position;
            }

            GameManager.Instance.uiManager.pauseButton.SetActive(true);

            initialScale = _t.localScale.x;
            deathCount = 0;
            // Spawn's Ungrab returns at once here because nothing is hooked yet.
            Spawn();
            ghostController.Spawn();
            ProCamera2D.Instance.AddCameraTarget(_t);
            forwardFocus.LeftFocus = initialForwardFocus;
            forwardFocus.RightFocus = initialForwardFocus;
            forwardFocus.TransitionSmoothness = initialForwardFocusSmoothness;
            GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary = initialBoundary;
            GameManager.Instance.levelManager.cameraBoundariesSetter.botBoundary = -initialBoundary;
            targets = FindObjectsOfType<Target>().ToList();
            finishLine = FindObjectOfType<FinishScript>().GetComponent<SpriteRenderer>();
            finishSize = finishLine.size;
            player = this;
            GameManager.Instance.uiManager.HideSkipButton();
        }
        else
        {
            // The non-real copy grabs its balancingHook one frame after Awake.
            Sequence.Create().AddFrameDelay(1)
                .AddAction(Grab)
                .Run();
        }
    }


    private void Start()
    {
        UpdateSkin();
    }

    /// <summary>
    /// When the selected skin or its scriptable is not ready yet, it retries every frame until it
    /// is; retries pass firstFrame false, so the falling sprite is set only if the first call
    /// succeeds.
    /// </summary>
    private void UpdateSkin(bool firstFrame = false)
    {
        var skin = GameManager.Instance.shopManager.selected;
        if (skin == null || skin.GetScriptable() == null)
        {
            Sequence.Create().AddFrameDelay(1)
                .AddAction(() => UpdateSkin())
                .Run();

            return;
        }

        if (firstFrame)
        {
            GetComponent<SpriteRenderer>().sprite = skin.GetFallinSprite();
        }

        GetComponent<Animator>().runtimeAnimatorController = skin.GetAnimatorController();
    }

    /// <summary>
    /// Releases the rope, resets time scale and progress, parks the body as Static 1000 units left
    /// of the spawn, then after the FX delay brings it back. canGrap stays false meanwhile, so
    /// Update returns early and does no input or bounds checks.
    /// </summary>
    private void Spawn()
    {
        if (!isReal) return;

        Ungrab();

        GameManager.Instance.analyticsManager.SendStart();

        1f.SetTimeScale();
        GameManager.Instance.uiManager.ResetProgressBar();
        canGrap = false;

        _t.position = startingPos + new Vector2(-1000, 0);
        _rb.bodyType = RigidbodyType2D.Static;

        var fxGo = Instantiate(spawnFX, startingPos, Quaternion.identity);
        var fx = fxGo.GetComponent<ParticleSystem>();

        Sequence.Create()
            .AddDelay(fx.time * timeToSpawn)
            .AddAction(() =>
            {
                //Unparent trail
                var prevTrail = _trailRd;
                // The old trail is detached and left to fade over its own time, so the jump back
                // to startingPos does not draw a streak from the parked position.
                prevTrail.transform.parent = null;
                Destroy(prevTrail.gameObject, prevTrail.time);

                //Change rigidbody settings
                canGrap = true;
                _rb.bodyType = RigidbodyType2D.Dynamic;
                // Scale starts at 0 so the tween below grows the ball into view.
                _t.SetScale(0);
                _t.position = startingPos;

                // Clears any motion left from the previous life.
                _rb.velocity = Vector2.zero;
                _t.rotation = Quaternion.identity;
                _rb.angularVelocity = 0;


                //tween scale
                0f.CountTo(initialScale, growthDuration, val => { _t.SetScale(val); },
                    easing: EasingFunctions.ElasticEaseOut);

                //New trail
                var newTrail = Instantiate(_trailRd, _t.position, Quaternion.identity, _t);
                // The clone is parented to _t and becomes the trail the next Spawn detaches.
                _trailRd = newTrail;

                // Re-armed only once the ball is back, so the bounds and CameraLimits checks can
                // queue just one Respawn per life.
                canRespawn = true;

                animationController.SetState(PlayerState.Fall);
            })
            .Run();
    }

    /// <summary>
    /// Works only while the rope is shown. Turns the ball to face its anchor and starts the rope at
    /// the joint anchor offset along that direction, scaled by y scale. The rope sprite is centred
    /// halfway and stretched by the distance. Example: ball (0,0), anchor (0,4), joint anchor y
    /// 0.5, scale 1: origin (0,0.5), length 3.5, centre (0,2.25), y scale 10.5.
    /// </summary>
    private void SetupRope()
    {
        if (ropeSprite.gameObject.activeSelf)
        {
            var anchor = isReal ? hookedTarget.transform.position : balancingHook.transform.position;
            _t.up = (anchor - _t.position).normalized;

            // While a replay is being saved, the x scale is also reset to its captured value each
            // frame.
            bool saveReplay = ghostController != null && ghostController.ghostSaver.saveReplay;

            var origin = _t.position + _t.up * _joint.anchor.y * _t.localScale.y;

            ropeSprite.up = _t.up;
            var dir = anchor - origin;
            ropeSprite.position = origin + dir / 2;
            if (saveReplay)
            {
                if (ropeScaleX == -1)
                {
                    ropeScaleX = ropeSprite.localScale.x;
                }

                ropeSprite.SetScale(ropeScaleX, dir.magnitude * 3, 1);
            }
            else
            {
                ropeSprite.SetScaleY(dir.magnitude * 3);
            }
        }
    }

    private void Update()
    {
        if (isReal)
        {
            // Nothing runs while the ball is parked by Spawn or the in-game canvas is hidden.
            if (!canGrap || !GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy) return;

            if (animationController.currentState == PlayerState.Finished)
            {
                return;
            }

            UpdateClosestTarget();

            // Out of bounds is checked only when not hooked; clearing canRespawn stops another
            // respawn until Spawn re-arms it.
            if (hookedTarget == null && canRespawn && (_t.position.x < -10 || _t.position.y < -10))
            {
                canRespawn = false;
                Respawn(true);
                return;
            }


            if (Input.GetMouseButtonDown(0))
            {
                // Presses over UI do not grab, but the rope is still laid out this frame.
                if (EventSystem.current.IsTouchOverUIObject())
                {
                    SetupRope();
                    return;
                }

                Grab();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Releasing over UI keeps the rope attached, and a release with no joint has
                // nothing to undo.
                if (EventSystem.current.IsTouchOverUIObject() || !_joint.enabled)
                {
                    SetupRope();
                    return;
                }

                Ungrab();
            }

            SetupRope();
        }
        else
        {
            SetupRope();
        }
    }

    [BoxGroup("Methods")]
    [HorizontalGroup("Methods/Grab")]
    [GUIColor(0, 1f, 0)]
    [Button]
    public void Grab()
    {
        // Connects to the closest target, or the balancingHook body for a non-real copy. The rest
        // length is the current distance minus the anchor offset, so the rope starts taut without
        // a yank. Example: 5 units away, anchor magnitude 0.5: distance 4.5.
        _joint.connectedBody = isReal ? closestTarget.rb : balancingHook.GetComponent<Rigidbody2D>();
        _joint.autoConfigureDistance = false;
        _joint.distance = Vector2.Distance(_t.position,
            isReal ? closestTarget.transform.position : balancingHook.transform.position) - _joint.anchor.magnitude;
        _joint.enabled = true;
        ropeSprite.gameObject.SetActive(true);

        if (isReal)
        {
            closestTarget.MarkAsHooked();
            hookedTarget = closestTarget;

            FeedbackHapticHandler.Trigger(FeedbackHapticType.ImpactMedium);

            SetupRope();
        }

        animationController.SetState(PlayerState.Hook, false);
    }

    [BoxGroup("Methods")]
    [HorizontalGroup("Methods/Grab")]
    [GUIColor(1f, 0, 0f)]
    [Button]
    public void Ungrab()
    {
        // A no-op unless real, hooked and jointed, which lets Spawn and Finish call it
        // unconditionally.
        if (hookedTarget == null || !isReal || !_joint.enabled) return;

        _joint.connectedBody = null;
        _joint.enabled = false;
        ropeSprite.gameObject.SetActive(false);
        // Zero length so no stale rope shows when it is next activated before SetupRope runs.
        ropeSprite.SetScaleY(0);

        hookedTarget.MarkNormal(false);
        hookedTarget = null;
        // The released target is reset first, then the current closest is highlighted again, which
        // may be the same target.
        closestTarget.MarkAsClosest();

        // The upward push is applied at most once per cooldown window.
        if (ropeImpulseActive && Time.time - lastImpulse > ropeImpulseCooldown)
        {
            lastImpulse = Time.time;
            _rb.AddForce(Vector2.up * ropeImpulseForce, ForceMode2D.Impulse);
        }

        animationController.SetState(PlayerState.Roll, false);
    }

    public void AddTarget(Target t)
    {
        targets.Add(t);
    }

    /// <summary>
    /// Linear scan for the nearest target; the first target seeds the search and ties keep the
    /// earlier one, so an empty list gives null. The hooked target keeps its hooked mark, and a
    /// previous closest that is neither hooked nor still nearest is reset to normal.
    /// </summary>
    private void UpdateClosestTarget()
    {
        var closestDistance = -1f;
        Target nearest = null;
        foreach (var target in targets)
        {
            var distance = Vector2.Distance(_t.position, target.transform.position);

            if (nearest == null || distance < closestDistance)
            {
                nearest = target;
                closestDistance = distance;
            }
        }

        if (hookedTarget != null && nearest != closestTarget && closestTarget != hookedTarget)
        {
            closestTarget.MarkNormal(false);
        }

        // When the nearest is the hooked one, MarkAsClosest is skipped so the hooked mark stays.
        if (nearest == hookedTarget)
        {
            closestTarget = nearest;
            return;
        }


        if (closestTarget != null && closestTarget != hookedTarget && closestTarget != nearest)
        {
            closestTarget.MarkNormal(false);
        }

        closestTarget = nearest;
        if (closestTarget != null)
        {
            closestTarget.MarkAsClosest();
        }
    }

    /// <summary>
    /// Shows at most one arrow, only while the finish sprite is not visible to any camera; the side
    /// comes from the finish line's x relative to the camera. The arrow's y is then set to the
    /// finish line's screen-space y.
    /// </summary>
    private void DrawFinishArrow()
    {
        GameObject left = GameManager.Instance.uiManager.leftArrowImg.gameObject;
        GameObject right = GameManager.Instance.uiManager.rightArrowImg.gameObject;
        bool finishIsVisible = finishLine.isVisible;
        bool finishIsOnTheRight = (finishLine.transform.position - ProCamera2D.Instance.gameObject.transform.position).x > 0;

        left.SetActive(!finishIsVisible && !finishIsOnTheRight);
        right.SetActive(finishIsVisible ? false : finishIsOnTheRight);

        //Placement
        if (finishIsVisible) return;


        var yPosition = ProCamera2D.Instance.GetComponent<Camera>()
            .WorldToScreenPoint(finishLine.transform.position).y;
        if (finishIsOnTheRight)
        {
            right.transform.SetPositionY(yPosition);
        }
        else
        {
            left.transform.SetPositionY(yPosition);
        }
    }

    [BoxGroup("Methods")]
    [Button]
    [GUIColor(0, 0.93f, 0.93f)]
    private void Respawn(bool countDeath = true)
    {
        // Ignored after the level is finished.
        if (finished) return;

        Action RespawnAction = () =>
        {
            // Guards the case where the action runs from an ad callback after this object was
            // destroyed.
            if (gameObject.IsDestroyed()) return;

            if (ghostController != null)
            {
                ghostController.Respawn();
            }

            // Deaths are counted only outside Race mode.
            if (GameManager.Instance.levelManager.gameMode != LevelsManager.GameMode.Race)
            {
                if (countDeath)
                {
                    deathCount++;
                    if (deathCount >= nbOfDeathBeforeSkip)
                    {
                        if (AdsCenter.Instance.IsRewardedReady)
                        {
                            GameManager.Instance.uiManager.ShowSkipButton();
                        }
                        else
                        {
                            // Without a ready rewarded ad, the count is held one below the
                            // threshold so the next death checks again. Example with 5: the fifth
                            // death sets 4, the sixth reaches 5 and rechecks.
                            deathCount = nbOfDeathBeforeSkip - 1;
                        }
                    }
                }
            }

            GameManager.Instance.analyticsManager.SendRespawn(GameManager.Instance.uiManager.progressBar.fillAmount);
            Spawn();
        };

        // Uncounted respawns skip the ad path and run at once.
        if (!countDeath)
        {
            RespawnAction();
            return;
        }

        // Time is frozen while the interstitial shows and restored on success or failure before
        // respawning.
        if (GameManager.Instance.levelManager.gameMode != LevelsManager.GameMode.Race && AdsCenter.Instance.IsInterstitialReady &&
            AdsCenter.Instance.ShouldPlayInterstitial())
        {
            0f.SetTimeScale();
            GameManager.Instance.adsManager.ShowInterstitial().Then(_ =>
            {
                1f.SetTimeScale();
                RespawnAction();
            }).Catch(_ =>
            {
                1f.SetTimeScale();
                RespawnAction();
            });
        }
        else
        {
            RespawnAction();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Matched by object name.
        if (other.gameObject.name == "ForceFinish")
        {
            Finish();
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Runs each physics step inside a CameraLimits trigger; the canRespawn gate keeps it to
        // one counted respawn per life.
        if (other.gameObject.name.StartsWith("CameraLimits") && hookedTarget == null && canRespawn)
        {
            canRespawn = false;
            Respawn();
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (!finished)
        {
            animationController.SetState(PlayerState.Roll, false);
        }

        if (other.gameObject.name == "Finish")
        {
            // Contact with the finish while moving downward is not checked here; OnCollisionStay2D
            // still checks it each step after.
            if (_rb.velocity.y < 0) return;
            checkFinish(other);
        }
        else
        {
            SetRotation(other);
        }
    }

    private void OnCollisionStay2D(Collision2D other)
    {
        if (finished) return;

        if (other.gameObject.name == "Finish")
        {
            checkFinish(other);
        }
        else
        {
            SetRotation(other);
        }
    }

    /// <summary>
    /// Builds the surface tangent from the first contact normal, oriented by horizontal direction,
    /// and spins the ball by the velocity projected onto it. Example: normal (0,1), velocity
    /// (3,-1): tangent (1,0), projection 3, so angularVelocity -3 times angularMultiplier, negative
    /// when moving right.
    /// </summary>
    private void SetRotation(Collision2D other)
    {
        if (other.contacts != null && other.contacts.Length > 0)
        {
            var normal = other.contacts[0].normal;
            bool isRight = _rb.velocity.x > 0;

            var dir = new Vector2(!isRight ? -normal.y : normal.y, !isRight ? normal.x : -normal.x);
            var velocity = Vector3.Project(_rb.velocity, dir);

            _rb.angularVelocity = velocity.magnitude * angularMultiplier * (!isRight ? 1 : -1);
        }
    }

    private void checkFinish(Collision2D other)
    {
        // The ball must not be below the collided object's y.
        if (finished || _t.position.y < other.transform.position.y) return;

        var finishScale = finishLine.transform.localScale;
        // Accepts x within the finish line's x plus or minus size.y*scale.y + size.x*scale.x.
        // Example: size (4,0.5), scale (1,1), x 10: half-range 4.5, so 5.5 to 14.5.
        if (_t.position.x < finishLine.transform.position.x - (finishSize.y * finishScale.y + finishSize.x * finishScale.x) ||
            _t.position.x > finishLine.transform.position.x + (finishSize.y * finishScale.y + finishSize.x * finishScale.x))
            return;

        Finish(other);
    }

    public void ForceFinish() => Finish(isForced: true);

    private void Finish(Collision2D other = null, bool isForced = false)
    {
        if (finished) return;
        // Set first so repeated collision-stay and trigger calls return early.
        finished = true;

        GameManager.Instance.uiManager.levelClearedText.text = "Level Cleared";
        //Race
        SerializedSingleton<RaceGhostsManager>.Instance.PlayerFinished();
        GameManager.Instance.uiManager.updateProgressBar = false;
        GameManager.Instance.uiManager.pauseButton.SetActive(false);
        GameManager.Instance.uiManager.HideSkipButton();

        //Stop rotation
        _rb.angularVelocity = 0;
        // Turns the ball to face along its velocity now that spin is stopped.
        _t.up = _rb.velocity.normalized;

        if (!isForced)
        {
            //Start particle system
            var confettisGo = Instantiate(confettisPrefab);
            // Confetti is placed about two frames of travel ahead of the ball, facing its motion.
            confettisGo.transform.position = (Vector2)transform.position + _rb.velocity * 2 * Time.deltaTime;
            confettisGo.transform.up = _rb.velocity.normalized;
        }

        //Slow motion
        1f.CountTo(.05f, 1f,
            val => { val.SetTimeScale(); },
            () => Sequence.Create()
                .AddRealTimeDelay(1)
                .AddAction(() =>
                {
                    // Time scale is eased from 1 to 0.05 over one second, then after a real-time
                    // delay restored before the ghost recording stops and the end screen shows.
                    1f.SetTimeScale();
                    ghostController.StopRecording();
                })
                .AddAction(() => GameManager.Instance.uiManager.ShowEndGame())
                .Run(), EasingFunctions.CircularEaseOut);


        if (other != null)
        {
            // Only a collision finish enables a child named "FX" on the finish object.
            var fx = other.gameObject.transform.Find("FX");
            if (fx != null)
            {
                fx.gameObject.SetActive(true);
            }
        }

        //Zoom on player
        ZoomOnPlayer();

        Ungrab();
        if (!isForced)
        {
            // A forced finish skips the Finished animation, as it skips the confetti.
            animationController.SetState(PlayerState.Finished);
        }

        GameManager.Instance.uiManager.levelClearedText.gameObject.SetActive(true);
        GameManager.Instance.adsManager.ShowRatePopup();

        //analytics
        var rank = GameManager.Instance.levelManager.gameMode != LevelsManager.GameMode.Race
            ? -1
            : SerializedSingleton<RaceGhostsManager>.Instance.myRank;
        // Rank is -1 outside Race mode.
        GameManager.Instance.analyticsManager.SendEnd(pos: rank);
    }

    /// <summary>
    /// Clears forward focus so the camera centres on the ball, tweens the size from
    /// initialCameraZoom (not the current size) to cameraZoomOnEndGame over 0.5 s, and widens the
    /// vertical bounds by up to 10 both ways from the setter's stored values.
    /// </summary>
    private void ZoomOnPlayer()
    {
        //FOCUS
        forwardFocus.LeftFocus = 0;
        forwardFocus.RightFocus = 0;
        forwardFocus.TransitionSmoothness = 0.25f;


        var initialVal = initialCameraZoom;
        var endVal = cameraZoomOnEndGame;
        initialVal.CountTo(endVal, .5f, val => { camera.orthographicSize = val; },
            easing: EasingFunctions.SineEaseInOut);

        var cameraBoundaries = GameManager.Instance.levelManager.cameraBoundariesSetter;
        0f.CountTo(10f, .5f,
            val =>
            {
                cameraBoundaries.bounds.TopBoundary = cameraBoundaries.topBoundary + val;
                cameraBoundaries.bounds.BottomBoundary = cameraBoundaries.botBoundary - val;
            },
            easing: EasingFunctions.Linear);
    }

    #region quick test purposes

    private void OnValidate()
    {
        if (nbOfDeathBeforeSkip <= 0)
        {
            nbOfDeathBeforeSkip = 1;
        }
    }

    #endregion

    /// <summary>
    /// The rope sprite was unparented in Awake, so it is not destroyed with this object and is
    /// removed here.
    /// </summary>
    private void OnDestroy()
    {
        //ROPE
        if (ropeSprite != null && !ropeSprite.gameObject.IsDestroyed())
        {
            Destroy(ropeSprite.gameObject);
        }
    }
}
