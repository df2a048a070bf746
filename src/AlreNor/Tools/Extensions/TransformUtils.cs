/*
 * Extension helpers for Unity transforms and vectors. They reset or copy transforms, set single
 * axes of position, rotation and scale, convert between Euler angles and quaternions, and map
 * between 2D and 3D vectors. The `Set...` methods with optional float arguments use `NaN` as the
 * marker for "keep the current value". Each reads the current vector, swaps in the given
 * components and writes the vector back once.
 */
using System;
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class TransformUtils
    {
        /// <summary>
        /// Position and rotation are reset in world space but scale in local space.
        /// </summary>
        public static void Reset(this Transform transform)
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Copies world position and rotation but local scale. Under parents with different scales,
        /// `dst` can therefore look a different size than `src`.
        /// </summary>
        public static void ApplyFrom(this Transform dst, Transform src)
        {
            dst.position = src.position;
            dst.rotation = src.rotation;
            dst.localScale = src.localScale;
        }
        
        public static Vector3 Clone(this Vector3 src)
        {
            return new Vector3(src.x, src.y, src.z);
        }

        public static Vector2 Clone(this Vector2 src)
        {
            return new Vector2(src.x, src.y);
        }

        /// <summary>
        /// Unity returns Euler angles in degrees, each normalized to 0..360.
        /// </summary>
        public static Vector3 ToVector(this Quaternion quaternion)
        {
            return quaternion.eulerAngles;
        }

        public static Quaternion ToQuaternion(this Vector3 vector)
        {
            return Quaternion.Euler(vector.x, vector.y, vector.z);
        }

        /// <summary>
        /// Gives the angle from the +x axis in degrees, in the range -180..180. For example, (0,1)
        /// gives 90 and (-1,0) gives 180.
        /// </summary>
        public static float ToAngle(this Vector2 vector2)
        {
            return Mathf.Atan2(vector2.y, vector2.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Omitted axes stay as they are, so `SetPosition(y: 2)` only moves along y. Because `NaN`
        /// is the skip marker, a `NaN` coordinate can never be written through this method.
        /// </summary>
        public static void SetPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            var v = transform.position;
            x = float.IsNaN(x) ? v.x : x;
            y = float.IsNaN(y) ? v.y : y;
            z = float.IsNaN(z) ? v.z : z;

            transform.position = new Vector3(x, y, z);
        }

        public static void SetLocalPosition(this Transform t, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            var v = t.localPosition;
            x = float.IsNaN(x) ? v.x : x;
            y = float.IsNaN(y) ? v.y : y;
            z = float.IsNaN(z) ? v.z : z;
            
            t.localPosition = new Vector3(x,y,z);
        }

        /// <summary>
        /// Kept axes come from the current `eulerAngles` decomposition, not from the values last
        /// assigned. So a kept axis may read back with a different but equivalent value, normalized
        /// to 0..360.
        /// </summary>
        public static void SetRotation(this Transform t, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            var v = t.rotation.eulerAngles;
            x = float.IsNaN(x) ? v.x : x;
            y = float.IsNaN(y) ? v.y : y;
            z = float.IsNaN(z) ? v.z : z;
			
            t.rotation = Quaternion.Euler(x,y,z);
        }

        public static void SetLocalRotation(this Transform t, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            var v = t.localRotation.eulerAngles;
            x = float.IsNaN(x) ? v.x : x;
            y = float.IsNaN(y) ? v.y : y;
            z = float.IsNaN(z) ? v.z : z;
			
            t.localRotation = Quaternion.Euler(x,y,z);
        }

        /// <summary>
        /// Works on `localScale`, in line with the other scale helpers here.
        /// </summary>
        public static void SetScale(this Transform t, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            var v = t.localScale;
            x = float.IsNaN(x) ? v.x : x;
            y = float.IsNaN(y) ? v.y : y;
            z = float.IsNaN(z) ? v.z : z;
            
            t.localScale = new Vector3(x,y,z);
        }

        public static void SetAllScale(this Transform t, float s)
        {
            t.localScale = new Vector3(s, s, s);
        }
		
        public static void ForAllChildren(this GameObject go, Action<Transform> action)
        {
            ForAllChildren(go.transform, action);
        }
		
        /// <summary>
        /// Enumerating a `Transform` visits only its direct children, not deeper descendants.
        /// </summary>
        public static void ForAllChildren(this Transform t, Action<Transform> action)
        {
            foreach (Transform child in t)
            {
                action.Invoke(child);   
            }
        }
		
        public static void SetScaleX(this GameObject go, float scaleX)
        {
            SetScaleX(go.transform, scaleX);
        }
        /// <summary>
        /// `localScale` returns a copy, so the struct is changed locally and then assigned back for
        /// the change to take effect.
        /// </summary>
        public static void SetScaleX(this Transform t, float scaleX)
        {
            var scale = t.localScale;
            scale.x = scaleX;
            t.localScale = scale;
        }
		
        public static void SetScaleY(this GameObject go, float scaleY)
        {
            SetScaleY(go.transform, scaleY);
        }
        public static void SetScaleY(this Transform t, float scaleY)
        {
            var scale = t.localScale;
            scale.y = scaleY;
            t.localScale = scale;
        }
		
        public static void SetScaleZ(this GameObject go, float scaleZ)
        {
            SetScaleZ(go.transform, scaleZ);
        }
        public static void SetScaleZ(this Transform t, float scaleZ)
        {
            var scale = t.localScale;
            scale.z = scaleZ;
            t.localScale = scale;
        }

        public static Vector3 To3(this Vector2 v, float z = 0)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// Drops z.
        /// </summary>
        public static Vector2 To2(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }
}
