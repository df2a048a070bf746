/*
 * Records the real player's ghostable objects through GhostTool2D under NameToRecord while the
 * GhostSaver's saveReplay flag is on. Spawn starts a recording and StopRecording or destruction
 * ends it, with recording tracking whether one is running so the stop is issued once.
 */
using RSG;
using UnityEngine;
using VoxelBusters.NativePlugins;

[RequireComponent(typeof(Ghostable2D))]
public class PlayerGhostController : MonoBehaviour
{
    /// <summary>
    /// Shared recording key; GhostSaver.SaveLastReplay reads the cache under the same name.
    /// </summary>
    public static string NameToRecord = "PlayerRecord";

    /// <summary>
    /// Read live from the GhostSaver, so toggling saveReplay takes effect at the next check.
    /// </summary>
    private bool saveToScriptableObject { get { return ghostSaver.saveReplay; } }

    public PlayerController controller;
    public GhostSaver ghostSaver;
    public Color GhostColor;

    private bool recording;

    public Ghostable2D[] objectsToGhost;

    void Awake()
    {
    }

    public void SetGhostAlpha() 
    {
       // GhostColor is used only for the real player while saving is on; otherwise the tint is
       // white.
       var trueColor = controller.isReal && saveToScriptableObject;
        GetComponent<SpriteRenderer>().material.color = (trueColor) ? GhostColor : Color.white;
    }

    // Use this for initialization
    public void Start()
    {
        if(!controller.isReal)
        {
            return;
        }
        // Only the real player subscribes, which matches the unsubscribe in OnDestroy.
        GhostTool2D.instance.OnFinished += onFinished;
    }

    public void Spawn()
    {
        if(!controller.isReal || !saveToScriptableObject)
        {
            return;
        }
        recording = true;
        GhostTool2D.instance.startRecording(objectsToGhost, NameToRecord);
    }

    public void Respawn()
    {
    }

    public void StopRecording()
    {
        if(!saveToScriptableObject || !recording)
        {
            return;
        }
        GhostTool2D.instance.stopRecording(NameToRecord);
        recording = false;
    }

    void onFinished(string name)
    {
        if(!controller.isReal)
        {
            return;
        }
    }

    void OnDestroy()
    {
        if(!controller.isReal)
        {
            return;
        }
        if(recording) {
            // A recording still running at destruction is stopped before unsubscribing.
            GhostTool2D.instance.stopRecording(NameToRecord);
        }
        GhostTool2D.instance.OnFinished -= onFinished;
    }
}
