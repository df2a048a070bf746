/*
 * Describes one recorded ghost and stores its replay bytes as a Base64 string under the ghost's
 * name inside a JSON object at path, so several ghosts can share one file. Saving reads the
 * existing object first and writes it back with this ghost's key replaced. Reading decodes that
 * key and resolves null on a missing file or any error. Conversion moves a ghost from its own
 * file, kept in oldPath, to the per-level file "Ghosts/<level>.json", and editor buttons compare,
 * revert or delete the stored entries.
 */
using System;
using RSG;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class GhostSave
{
    [ReadOnly]
    public string name;
    [ReadOnly]
    public int spawnPoint;
    [ReadOnly]
    public PlayerSkinScriptable skin;
    [ReadOnly]
    public float duration = -1;
    [ReadOnly]
    public string path;
    [HideInInspector]
    private byte[] data;

    [ReadOnly]
    public string oldPath;

    public GhostSave(string name, byte[] data, int spawnPoint, PlayerSkinScriptable skin, float duration, string path)
    {
        // A random number from 0 to 99999998 is appended, so ghosts saved under the same base name
        // get distinct keys and file names.
        this.name = name + UnityEngine.Random.Range(0, 99999999);
        this.spawnPoint = spawnPoint;
        this.skin = skin;
        // The stored duration is a quarter second shorter than the recorded one.
        this.duration = duration - .25f;
        // path arrives as a folder ending in '/', e.g. "Ghosts/3/Easy/" gives
        // "Ghosts/3/Easy/<name>.ghost".
        this.path = path + this.name + ".ghost";
        this.data = data;

        SaveData(data);
    }

    /// <summary>
    /// Orders ghosts by duration, shortest first.
    /// </summary>
    public int CompareTo(GhostSave other) => duration.CompareTo(other.duration);
    
    public IPromise<byte[]> GetOldData()
    {
        if(oldPath == null)
        {
            // No old location means there is nothing to compare or convert from, so null is
            // returned.
            return Promise<byte[]>.Resolved(null);
        }

        return StreamingAssets.GetFileBytes(oldPath);
    }

    public IPromise<byte[]> GetData()
    {
        Promise<byte[]> prm = new Promise<byte[]>();
        StreamingAssets.GetObject(path).Then(JSON =>
        {
            if(JSON == null)
            {
                prm.Resolve(null);
                return;
            }

            var data = JSON[name].AsString;
            
            prm.Resolve(Convert.FromBase64String(data));
        }).Catch(e =>
        {
            // Read failures resolve null rather than reject, so callers only need a null check.
            prm.Resolve(null);
        });
        return prm;
    }

    [Button]
    private void CheckNewData()
    {
        GetOldData().Then(d1 =>
        {
            GetData().Then(d2 =>
            {
                var same = true;
                // The arrays count as different if either is missing or the lengths differ;
                // otherwise they are compared byte by byte and the result is logged.
                if(d1 == null || d2 == null || d1.Length != d2.Length)
                {
                    same = false;
                }
                else
                {
                    for(int i = 0; i < d1.Length; i++)
                    {
                        if(d1[i] != d2[i])
                        {
                            same = false;
                            break;
                        }
                    }
                }
                Debug.LogWarning(same);
            });
        });
    }

    [Button]
    private void changePath()
    {
        // A null or empty oldPath means there is nothing to revert to.
        if(string.IsNullOrEmpty(oldPath))
        {
            return;
        }

        path = oldPath;
        oldPath = string.Empty;
    }

    [Button]
    public void ConvertToNexFormat(int level)
    {
        ConvertToNexFormatPromise(level);
    }
    public IPromise<bool> ConvertToNexFormatPromise(int level)
    {
        Promise<bool> prm = new Promise<bool>();

        SubConvertToNewFormat(level).Then(b =>
        {
            Debug.LogWarning(name + ": " + b);

            prm.Resolve(true);
        }).Catch(e =>
        {
            Debug.LogError(name + ": " + e);
            prm.Reject(e);
        });
        return prm;
    }

    private IPromise<bool> SubConvertToNewFormat(int level)
    {
        // A set oldPath marks the ghost as already converted, and the promise resolves false
        // without touching the files.
        if(!string.IsNullOrEmpty(oldPath))
        {
            return Promise<bool>.Resolved(false);
        }

        // Both paths change before the read, so GetOldData reads from the previous location and
        // SaveData writes to the new per-level file.
        oldPath = path;
        path = "Ghosts/" + level + ".json";

        Promise<bool> prm = new Promise<bool>();
        GetOldData().Then(d =>
        {
            Debug.LogWarning("Got Old Data");
            SaveData(d).Then(b =>
            {
                Debug.LogWarning("Saved Old Data");
                prm.Resolve(true);
            }).Catch(prm.Reject);
        }).Catch(prm.Reject);

        return prm;
    }

    private IPromise<bool> SaveData(byte[] data)
    {
        Promise<bool> prm = new Promise<bool>();

        // Shared by the success and failure branches: a null or unreadable object is replaced with
        // an empty one, so the first save creates the file.
        Action<JSONObject> saveAction = JSON =>
        {
            if(JSON == null)
            {
                JSON = new JSONObject();
            }

            JSON[name] = new JSONString(Convert.ToBase64String(data));

            StreamingAssets.SaveObject(path, JSON);

            // Resolves once SaveObject has been called; the outcome of the write is not awaited.
            prm.Resolve(true);
        };
        StreamingAssets.GetObject(path).Then(saveAction).Catch(err =>
        {
            saveAction(null);
        });

        return prm;
    }

    [Button, GUIColor(1, 0, 0, 1)]
    private void DeleteStreamingAsset()
    {
        StreamingAssets.GetObject(path).Then(JSON =>
        {
            if(JSON == null)
            {
                return;
            }
            // Only this ghost's key is removed, and other ghosts in the same file stay.
            JSON.Remove(name);

            StreamingAssets.SaveObject(path, JSON);
        });
    }

}
