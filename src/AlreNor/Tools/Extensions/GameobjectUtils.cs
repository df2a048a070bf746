/*
 * Checks, through GetComponent, whether a GameObject or the GameObject a component sits on carries
 * a component of type T.
 */
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class GameObjectUtils
    {
        public static bool HasComponent<T>(this Component obj)
        {
            return obj.gameObject.HasComponent<T>();
        }

        public static bool HasComponent<T>(this GameObject obj)
        {
            return obj.GetComponent<T>() != null;
        }
    }
}
