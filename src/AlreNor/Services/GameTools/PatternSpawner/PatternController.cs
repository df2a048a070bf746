/*
 * Base class for a spawnable level chunk. Subclasses supply Init, AfterSpawn and BeforeDespawn
 * hooks. Spawn and Despawn flip IsSpawned around those hooks, and CheckBeforeSpawn creates the
 * copies that actually go into the scene.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public abstract class PatternController : MonoBehaviour
    {
        /// <summary>
        /// Flags default to all three heights, so a new pattern accepts every entry and exit height
        /// until narrowed in the inspector.
        /// </summary>
        [EnumFlag]
        public HeightPosition entryPositions = HeightPosition.High | HeightPosition.Mid | HeightPosition.Low;
        [EnumFlag]
        public HeightPosition exitPositions = HeightPosition.High | HeightPosition.Mid | HeightPosition.Low;

        public Transform EndObject;
        private List<PatternController> Clones;
        [HideInInspector]
        public Transform MyTransform { get; private set; }

        private bool IsClone;

        protected bool IsSpawned = false;

        /// <summary>
        /// Each call instantiates a fresh copy of this object, marks it as a clone and records it
        /// in this object's own Clones list. The copy is returned without being spawned.
        /// </summary>
        public PatternController CheckBeforeSpawn() {
            if (Clones == null) {
                Clones = new List<PatternController>();
            }

            PatternController clone = null;


            clone = Instantiate(this);

            clone.IsClone = true;
            Clones.Add(clone);

            return clone;
        }

        /// <summary>
        /// The Transform is cached before Init so subclass setup can already use MyTransform.
        /// </summary>
        private void Awake() {
            MyTransform = transform;
            Init();
        }

        public Transform GetEndPoint() {
            return EndObject;
        }

        public void Spawn() {
            IsSpawned = true;
            AfterSpawn();
        }

        protected abstract void AfterSpawn();

        protected virtual void Init() {
            return;
        }

        /// <summary>
        /// BeforeDespawn runs while IsSpawned is still true. The whole GameObject is then
        /// destroyed, so a despawned pattern cannot be reused.
        /// </summary>
        public void Despawn() {
            BeforeDespawn();
            IsSpawned = false;
            Destroy(gameObject);
        }

        protected abstract void BeforeDespawn();

        /// <summary>
        /// Refreshes the cached Transform whenever the object is validated in the editor, where
        /// Awake has not run.
        /// </summary>
        private void OnValidate() {
            MyTransform = transform;
        }
    }
}
