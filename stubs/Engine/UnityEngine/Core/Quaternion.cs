/* Part of the Unity engine stand-in: a rotation that only stores its Euler angles (no rotation maths). */
using System;

namespace UnityEngine {
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion> {
        Vector3 euler;

        public static Quaternion identity => default;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { euler = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public Vector3 eulerAngles { get => euler; set => this = Euler(value); }

        static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }
        // Combines two rotations by adding their angles (exact for rotations about one axis, as in 2D).
        public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(a.euler + b.euler);
        public static bool operator ==(Quaternion a, Quaternion b) => a.Equals(b);
        public static bool operator !=(Quaternion a, Quaternion b) => !a.Equals(b);

        public bool Equals(Quaternion o) => euler.Equals(o.euler);
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => euler.GetHashCode();
        public override string ToString() => "Euler" + euler;
    }
}
