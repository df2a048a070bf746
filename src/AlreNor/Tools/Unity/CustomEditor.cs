/*
 * Marker attribute that may be placed once on a class and is not inherited by subclasses. It
 * carries no data.
 */
using System;

namespace AlreNor.Tools.Unity {
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class CustomEditor : Attribute {
    }
}
