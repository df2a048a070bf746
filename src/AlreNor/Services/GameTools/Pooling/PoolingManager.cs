/*
 * Pools PoolObject instances in queues keyed by their concrete type name plus an optional key
 * string, so spawning reuses despawned objects before instantiating new ones. Callers reach the
 * manager through Instance, which creates a persistent one when none exists. Awake prewarms the
 * inspector-listed prefabs and despawns listed scene objects into the pools. Spawn takes an idle
 * object from the matching queue or instantiates a copy, and Despawn calls BeforeDespawn at once
 * but returns the object to its queue only one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using AlreNor.Services.DevTools;
using UnityEngine;


namespace AlreNor.Services.GameTools.Pooling {
    public class PoolingManager : MonoBehaviour {
        /// <summary>
        /// Parallel to numberNeeded: entry i is prewarmed numberNeeded[i] times, and the type-only
        /// Spawn overloads search this list.
        /// </summary>
        [SerializeField] private List<PoolObject> prefabs;
        [SerializeField] private List<int> numberNeeded;

        /// <summary>
        /// Objects already in the scene that are put into the pools on Awake.
        /// </summary>
        [SerializeField] private List<PoolObject> existingObjects;


        private static PoolingManager _instance;

        /// <summary>
        /// Idle objects per key of concrete type name + TypeKey; a queue is created on the first
        /// despawn under that key.
        /// </summary>
        private Dictionary<string, Queue<PoolObject>> _queues = new Dictionary<string, Queue<PoolObject>>();

        /// <summary>
        /// Returns the manager whose Awake ran last, or creates one on a new GameObject kept across
        /// scene loads.
        /// </summary>
        public static PoolingManager Instance {
            get {
                if (_instance == null) {
                    _instance = new GameObject("Pooling").AddComponent<PoolingManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        private void Awake() {
            _instance = this;
            if (prefabs != null) {
                for (var i = 0; i < prefabs.Count; i++) {
                    if (prefabs[i] == null) continue;
                    // numberNeeded needs at least as many entries as prefabs, matched by index.
                    LoadMultiple(prefabs[i], numberNeeded[i]);
                }
            }

            if (existingObjects != null) {
                foreach (var poolObject in existingObjects) {
                    if (poolObject == null) continue;
                    poolObject.Despawn();
                }
            }
        }

        /// <summary>
        /// Prewarming is spread over frames by a coroutine, so the pool is not filled when this
        /// call returns.
        /// </summary>
        public void LoadMultiple(PoolObject poolObject, int number) {
            StartCoroutine(_LoadMultiple(poolObject, number));
        }

        private IEnumerator _LoadMultiple(PoolObject poolObject, int number) {
            for (var i = 0; i < number; i++) {
                // Each iteration spawns an object under the empty key and despawns it straight
                // away, then waits for the end of a frame before the next one.
                Spawn<PoolObject>(poolObject).Despawn();
                yield return new WaitForEndOfFrame();
            }
        }

        public T Spawn<T>() where T : PoolObject {
            return Spawn<T>(Vector3.zero, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position) where T : PoolObject {
            return Spawn<T>(position, Quaternion.identity, transform);
        }

        public T Spawn<T>(Vector3 position, Quaternion rotation) where T : PoolObject {
            return Spawn<T>(position, rotation, transform);
        }

        /// <summary>
        /// Picks the first prefab whose type is T or derives from it and spawns it under the empty
        /// key; logs a warning and returns null when none fits.
        /// </summary>
        [CanBeNull]
        public T Spawn<T>(Vector3 position, Quaternion rotation, Transform parent) where T : PoolObject {
            var targetType = typeof(T);

            foreach (var poolObject in prefabs) {
                if (targetType.IsAssignableFrom(poolObject.GetType())){
                    return Spawn(poolObject as T, position, rotation, parent);
                }
            }
            Debug.LogWarning("This type was not specified in the editor. You should use Spawn<T>(T Object) function.");
            return null;
        }

        /// <summary>
        /// Overloads without a parent use this manager's transform as parent.
        /// </summary>
        public T Spawn<T>(T Object, string key = "", bool forceNew = false) where T : PoolObject {
            return Spawn<T>(Object, Vector3.zero, Quaternion.identity, transform, key, forceNew);
        }


        public T Spawn<T>(T Object, Vector3 position, string key = "", bool forceNew = false) where T : PoolObject {
            return Spawn<T>(Object, position, Quaternion.identity, transform, key, forceNew);
        }

        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, string key = "", bool forceNew = false) where T : PoolObject {
            return Spawn<T>(Object, position, rotation, transform, key, forceNew);
        }

        /// <summary>
        /// key separates pools for the same type; forceNew skips the pool and always instantiates.
        /// </summary>
        public T Spawn<T>(T Object, Vector3 position, Quaternion rotation, Transform parent,
            string key = "", bool forceNew = false) where T : PoolObject
        {
            Queue<PoolObject> queue = null;
            var typeKey = Object.GetType().ToString() + key;

            if (!forceNew && _queues.TryGetValue(typeKey, out queue) && queue.Count > 0) {
                var pooledObject = (T) null;
                
                lock (queue) {
                    // Dequeues until a non-null entry not marked spawned turns up or the queue is
                    // empty; entries passed over are dropped from the queue.
                    while (queue.Count > 0 && (pooledObject == null || (pooledObject.IsSpawned))) {
                        pooledObject = queue.Dequeue() as T;
                    }
                }
                
                if (pooledObject != null) {
                    // Unparenting, setting world position and rotation, then reparenting keeps the
                    // given world pose, since SetParent keeps the world position by default.
                    pooledObject.transform.SetParent(null);
                    pooledObject.transform.position = position;
                    pooledObject.transform.rotation = rotation;
                    pooledObject.transform.SetParent(parent);

                    pooledObject.IsSpawned = true;
                    pooledObject.AfterSpawn();
                    return pooledObject;
                }
            }

            // With no usable pooled object a fresh copy is made; TypeKey records key so Despawn
            // returns it to the queue Spawn reads from.
            var newObject = GameObject.Instantiate(Object, position, rotation, parent);
            newObject.AfterSpawn();
            newObject.TypeKey = key;
            newObject.IsSpawned = true;
            return newObject;
        }
        
        public void Despawn(PoolObject Object) {
            if (Object == null) return;
            
            // Builds the same key as Spawn so the object goes back to the queue it can be taken
            // from.
            var typeKey = Object.GetType().ToString() + Object.TypeKey;

            Queue<PoolObject> pool = null;
            if (!_queues.TryGetValue(typeKey, out pool)) {
                pool = new Queue<PoolObject>();
                _queues.Add(typeKey, pool);
            }

            // BeforeDespawn runs immediately, but the object is marked idle and enqueued only
            // after one frame, so it can't be handed out again in the frame it was released.
            Object.BeforeDespawn();
            Sequence.Create()
                .AddFrameDelay(1)
                .AddAction(() => {
                    Object.IsSpawned = false;
                    pool.Enqueue(Object);
                }).Run();
        }
    }
    
    // ReSharper disable once ClassNeverInstantiated.Global
    public abstract class PoolObject : MonoBehaviour {
        /// <summary>
        /// Key suffix given at instantiation, combined with the type name to pick the queue.
        /// </summary>
        internal string TypeKey;
        public bool IsSpawned { get; internal set; }
        public abstract void AfterSpawn();
        public abstract void BeforeDespawn();

        /// <summary>
        /// Goes through Instance, so it creates a manager if none exists yet.
        /// </summary>
        public void Despawn() {
            PoolingManager.Instance.Despawn(this);
        }
    }
}
