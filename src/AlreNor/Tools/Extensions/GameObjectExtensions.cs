/*
 * Collects a GameObject's direct children into a new array, in transform sibling order;
 * grandchildren are left out and a childless object gives an empty array.
 */
using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class GameObjectExtensions
    {
        public static GameObject[] GetChildren(this GameObject go)
        {
            var trans = go.transform;
            var len = trans.childCount;
            var children = new GameObject[len];
            for (var i = 0; i < len; i++)
            {
                children[i] = go.transform.GetChild(i).gameObject;
            }

            return children;
        }
    }
}
