/* Stands in for the GhostTool2D replay recorder: it records, frame by frame, the positions and rotations
 * of the given Ghostable2D objects, keeps recordings and replays by name, turns a replay into bytes and
 * back, and replays a loaded one by moving ghost objects along its frames, then raises OnFinished. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Marks an object whose transform GhostTool2D records.</summary>
public class Ghostable2D : MonoBehaviour { }

/// <summary>
/// startRecording captures a first frame at once, and LateUpdate then appends one frame per
/// rendered frame to every open recording until stopRecording moves it into the finished-recording
/// cache; saved replays are looked up before that cache. Each loadReplay call gets a fresh id (the
/// name, '#' and a running count), so one replay can be loaded several times and each copy plays on
/// its own. Update advances every running copy by the frame time and snaps its ghosts to the last
/// frame at or before that time, without blending between frames. OnFinished is raised only after
/// the loop, so its handlers may clear or load replays without changing the dictionary while it is
/// being enumerated.
/// </summary>
public class GhostTool2D : MonoBehaviour
{
    private const int Stride = 6;

    /// <summary>Recorded frames: a time and, per object, position x, y, z and rotation angles x, y, z.</summary>
    private class Replay
    {
        public string[] names;
        public readonly List<float> times = new List<float>();
        public readonly List<float[]> frames = new List<float[]>();
        public float Duration { get { return times.Count == 0 ? 0f : times[times.Count - 1]; } }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(names.Length);
                foreach (var n in names) w.Write(n ?? "");
                w.Write(times.Count);
                for (int i = 0; i < times.Count; i++)
                {
                    w.Write(times[i]);
                    foreach (var f in frames[i]) w.Write(f);
                }
                w.Flush();
                return stream.ToArray();
            }
        }

        public static Replay FromBytes(byte[] data)
        {
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                var replay = new Replay { names = new string[r.ReadInt32()] };
                for (int i = 0; i < replay.names.Length; i++) replay.names[i] = r.ReadString();
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    replay.times.Add(r.ReadSingle());
                    var frame = new float[replay.names.Length * Stride];
                    for (int j = 0; j < frame.Length; j++) frame[j] = r.ReadSingle();
                    replay.frames.Add(frame);
                }
                return replay;
            }
        }
    }

    private class Recording
    {
        public Ghostable2D[] objects;
        public Replay replay;
        public float start;
    }

    private class Playing
    {
        public Replay replay;
        public Transform[] ghosts;
        public float time;
        public bool running;
    }

    private static GhostTool2D current;

    public static GhostTool2D instance
    {
        get
        {
            if (current == null)
            {
                current = new GameObject("GhostTool2D").AddComponent<GhostTool2D>();
                DontDestroyOnLoad(current.gameObject);
            }
            return current;
        }
    }

    /// <summary>Raised with the replay id when a replay reaches its last frame.</summary>
    public event Action<string> OnFinished;

    private readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();
    private readonly Dictionary<string, Replay> cache = new Dictionary<string, Replay>();
    private readonly Dictionary<string, Replay> saved = new Dictionary<string, Replay>();
    private readonly Dictionary<string, Playing> loaded = new Dictionary<string, Playing>();
    private int loads;

    private void Awake()
    {
        if (current == null) current = this;
    }

    public void startRecording(Ghostable2D[] objects, string name)
    {
        var rec = new Recording { objects = objects, start = Time.time, replay = new Replay { names = objects.Select(o => o.name).ToArray() } };
        recordings[name] = rec;
        Capture(rec);
    }

    public void stopRecording(string name)
    {
        Recording rec;
        if (!recordings.TryGetValue(name, out rec)) return;
        recordings.Remove(name);
        cache[name] = rec.replay;
    }

    /// <summary>Keeps the finished recording cacheName as the replay saveName.</summary>
    public void saveRecordingFromCache(string cacheName, bool overwrite, string saveName)
    {
        Replay replay;
        if (!cache.TryGetValue(cacheName, out replay)) Debug.LogWarning("GhostTool2D: no recording named " + cacheName);
        else if (overwrite || !saved.ContainsKey(saveName)) saved[saveName] = replay;
    }

    public byte[] shareReplay(string name)
    {
        var replay = Find(name);
        return replay == null ? null : replay.ToBytes();
    }

    public void receiveReplay(string name, byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            Debug.LogWarning("GhostTool2D: no data for replay " + name);
            return;
        }
        saved[name] = Replay.FromBytes(data);
    }

    /// <summary>Loads a saved replay (or a finished recording) for replaying; returns its id, or null when unknown.</summary>
    public string loadReplay(string name)
    {
        var replay = Find(name);
        if (replay == null)
        {
            Debug.LogWarning("GhostTool2D: no replay named " + name);
            return null;
        }
        var id = name + "#" + (++loads);
        loaded[id] = new Playing { replay = replay };
        return id;
    }

    public float getReplayDuration(string id)
    {
        Playing p;
        return id != null && loaded.TryGetValue(id, out p) ? p.replay.Duration : 0f;
    }

    public void startReplaying(string id)
    {
        Playing p;
        if (id == null || !loaded.TryGetValue(id, out p)) return;
        if (p.ghosts == null) p.ghosts = p.replay.names.Select(n => new GameObject("Ghost " + n).transform).ToArray();
        p.time = 0f;
        p.running = true;
        Apply(p);
    }

    public void StopAllReplays()
    {
        foreach (var p in loaded.Values)
        {
            p.running = false;
            if (p.ghosts != null) foreach (var g in p.ghosts) if (g != null) Destroy(g.gameObject);
            p.ghosts = null;
        }
    }

    public void clearAllReplayingCache2D()
    {
        StopAllReplays();
        loaded.Clear();
    }

    private Replay Find(string name)
    {
        Replay replay;
        if (name != null && (saved.TryGetValue(name, out replay) || cache.TryGetValue(name, out replay))) return replay;
        return null;
    }

    private static void Capture(Recording rec)
    {
        var frame = new float[rec.objects.Length * Stride];
        var last = rec.replay.frames.LastOrDefault();
        for (int i = 0; i < rec.objects.Length; i++)
        {
            var o = rec.objects[i];
            if (o == null)
            {
                if (last != null) Array.Copy(last, i * Stride, frame, i * Stride, Stride);
                continue;
            }
            Vector3 p = o.transform.position;
            Vector3 e = o.transform.eulerAngles;
            new[] { p.x, p.y, p.z, e.x, e.y, e.z }.CopyTo(frame, i * Stride);
        }
        rec.replay.times.Add(Time.time - rec.start);
        rec.replay.frames.Add(frame);
    }

    private static void Apply(Playing p)
    {
        var times = p.replay.times;
        if (times.Count == 0 || p.ghosts == null) return;
        int index = times.FindLastIndex(t => t <= p.time);
        var frame = p.replay.frames[Math.Max(index, 0)];
        for (int i = 0; i < p.ghosts.Length; i++)
        {
            if (p.ghosts[i] == null) continue;
            int k = i * Stride;
            p.ghosts[i].position = new Vector3(frame[k], frame[k + 1], frame[k + 2]);
            p.ghosts[i].eulerAngles = new Vector3(frame[k + 3], frame[k + 4], frame[k + 5]);
        }
    }

    private void Update()
    {
        var finished = new List<string>();
        foreach (var pair in loaded)
        {
            var p = pair.Value;
            if (!p.running) continue;
            p.time += Time.deltaTime;
            Apply(p);
            if (p.time >= p.replay.Duration)
            {
                p.running = false;
                finished.Add(pair.Key);
            }
        }
        foreach (var id in finished) OnFinished?.Invoke(id);
    }

    private void LateUpdate()
    {
        foreach (var rec in recordings.Values) Capture(rec);
    }
}
