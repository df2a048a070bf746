/*
 * Exercises the data-save cache. It writes three copies of one test object, logs them, checks for
 * a key before writing it, then pushes, clears the cache and pulls, logging values at each stage.
 * After the push is started it also clears the cache and stores a null value. A sequence then
 * waits 30, writes ten values to one key, and writes another key twice, 31 real-time seconds
 * apart.
 */
using UnityEngine;
using AlreNor.Services.CustomUserData;
using RSG;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.DevTools;

public class datacacheTest : MonoBehaviour {

	// Use this for initialization
	void Start () {

        MyClass c = new MyClass(true, "Tessssst");

        DataSave.Set<MyClass>("key_test", c);
        DataSave.Set<MyClass>("key_test2", new MyClass(true, "Tessssst"));
        DataSave.Set<MyClass>("key_test3", new MyClass(true, "Tessssst"));

        Debug.Log($"PRE PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test")}");
        Debug.Log($"PRE PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test2")}");
        Debug.Log($"PRE PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test3")}");

        // The key is checked before this run writes it below, so finding it means a value was
        // already there; Exist is tested first so Get is only called on a present key.
        Debug.Log("EXIST FROM CACHE → " + (DataSave.Exist("SHOULD_BE_HERE") == false ? " but it's not" : DataSave.Get<MyClass>("SHOULD_BE_HERE").ToString()));

        MyClass c2 = new MyClass(false, "SHOULD BE PRIVATE");

        DataSave.Set<MyClass>("SHOULD_BE_HERE", c2);

        // If Push resolves later, the ClearCache and null-key lines below run before these
        // callbacks.
        DataSave.Push()
            .Then(okPush => {
                // Clearing before Pull lets the next two logs show the emptied cache, and the pull
                // logs show what came back.
                DataSave.ClearCache();

                Debug.Log("PUSH → ok");

                Debug.Log($"TEST_KEY EXIST → {DataSave.Exist("key_test")}");
                Debug.Log($"TEST_KEY DATA → {DataSave.Get<MyClass>("key_test")}");

                DataSave.Pull()
                      .Then(okPull =>
                      {
                          Debug.Log("PULL → ok");
                          Debug.Log($"POST PULL TEST_KEY EXIST → {DataSave.Exist("key_test")}");
                          Debug.Log($"POST PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test")}");
                          Debug.Log($"POST PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test2")}");
                          Debug.Log($"POST PULL TEST_KEY DATA → {DataSave.Get<MyClass>("key_test3")}");

                      })
                      .Catch(Debug.LogError);
            })
            .Catch(Debug.LogError);

        DataSave.ClearCache();

        // Storing null shows whether Exist reports a key holding null and what Get returns for it.
        DataSave.Set<MyClass>("test_null", null);
        Debug.Log("TEST NULL →" + DataSave.Exist("test_null"));
        Debug.Log("TEST NULL DATA →" + DataSave.Get<MyClass>("test_null"));

        int i = 1;

        Sequence.Create()
            .AddDelay(30)
            .AddSequence(
                Sequence.Create()
                        .AddAction(() =>
                        {
                            // The action runs once and overwrites the same key with 1 through 10
                            // in turn, leaving i at 11.
                            while (i <= 10)
                            {
                                DataSave.Set<int>("test_push", i);
                                i++;
                            }
                        }))
            .AddSequence(Sequence.Create()
                                 .AddAction(() => DataSave.Set<int>("test_push_date_time", 1))
                                 .AddRealTimeDelay(31f)
                                 .AddAction(() => DataSave.Set<int>("test_push_date_time", 2)))
            .Run();
	}
}
