/* Stands in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): the camera rig keeps its targets and
 * follows their influence-weighted centre in LateUpdate; its extensions only hold their settings. */
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Camera following here jumps straight to the targets' weighted centre each frame, without
    /// ProCamera2D's smoothing, offsets or extension effects.
    /// </summary>
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
    }

    public class CinematicTarget
    {
        public Transform TargetTransform;
    }

    public class ProCamera2D : MonoBehaviour
    {
        private static ProCamera2D instance;

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        public static ProCamera2D Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ProCamera2D>();
                return instance;
            }
        }

        private void Awake() { instance = this; }

        /// <summary>
        /// The duration argument is ignored: the target gets its full influence at once instead of
        /// easing in.
        /// </summary>
        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f)
        {
            var target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV };
            CameraTargets.Add(target);
            return target;
        }

        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            CameraTargets.RemoveAll(t => t.TargetTransform == targetTransform);
        }

        public void RemoveAllCameraTargets(float duration = 0f) { CameraTargets.Clear(); }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }

        private void LateUpdate()
        {
            float x = 0, y = 0, wx = 0, wy = 0;
            foreach (var t in CameraTargets)
            {
                if (t.TargetTransform == null) continue;
                var p = t.TargetTransform.position;
                x += p.x * t.TargetInfluenceH; wx += t.TargetInfluenceH;
                y += p.y * t.TargetInfluenceV; wy += t.TargetInfluenceV;
            }
            var pos = transform.position;
            if (wx > 0) pos.x = x / wx;
            if (wy > 0) pos.y = y / wy;
            transform.position = pos;
        }
    }

    public class ProCamera2DForwardFocus : MonoBehaviour
    {
        public float LeftFocus = 0.25f;
        public float RightFocus = 0.25f;
        public float TransitionSmoothness = 0.5f;
    }

    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        public float TopBoundary = 10f;
        public float BottomBoundary = -10f;
    }
}
