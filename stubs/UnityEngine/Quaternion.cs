// Stand-in for the Unity engine: Quaternion, with Unity's conventions over System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        static Quaternion From(N.Quaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        N.Quaternion ToNumerics()
        {
            return new N.Quaternion(x, y, z, w);
        }

        // Degrees; Z is applied first, then X, then Y (the order of yaw-pitch-roll).
        public static Quaternion Euler(float x, float y, float z)
        {
            return From(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // The Z-X-Y angles of the rotation, each in degrees in [0,360).
        public Vector3 eulerAngles
        {
            get
            {
                double m12 = 2.0 * ((double)y * z - (double)w * x);
                double ax, ay, az;
                if (Math.Abs(m12) < 0.999999)
                {
                    ax = Math.Asin(-m12);
                    ay = Math.Atan2(2.0 * ((double)x * z + (double)w * y), 1.0 - 2.0 * ((double)x * x + (double)y * y));
                    az = Math.Atan2(2.0 * ((double)x * y + (double)w * z), 1.0 - 2.0 * ((double)x * x + (double)z * z));
                }
                else
                {
                    // Looking straight up or down: the roll is folded into the yaw.
                    ax = -Math.Sign(m12) * Math.PI / 2.0;
                    ay = Math.Atan2(-2.0 * ((double)x * z - (double)w * y), 1.0 - 2.0 * ((double)y * y + (double)z * z));
                    az = 0.0;
                }

                return new Vector3(Positive(ax), Positive(ay), Positive(az));
            }
        }

        static float Positive(double radians)
        {
            float deg = (float)(radians * (180.0 / Math.PI) % 360.0);
            if (deg <= 0f)
            {
                deg += 360f;
            }

            return deg >= 360f ? 0f : deg;
        }

        // +Z looks along forward and +Y towards upwards. A zero forward gives identity; an
        // upwards parallel to forward gives the shortest turn from +Z to forward.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            if (forward.magnitude < 1e-5f)
            {
                return identity;
            }

            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.magnitude < 1e-5f)
            {
                return f.z < -0.999999f ? new Quaternion(1f, 0f, 0f, 0f) : Normalize(new Quaternion(-f.y, f.x, 0f, 1f + f.z));
            }

            r.Normalize();
            Vector3 u = Vector3.Cross(f, r);
            return From(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
                r.x, r.y, r.z, 0f,
                u.x, u.y, u.z, 0f,
                f.x, f.y, f.z, 0f,
                0f, 0f, 0f, 1f)));
        }

        // Degrees; the axis need not be unit length, and a zero axis gives identity.
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            if (axis.magnitude <= 1e-6f)
            {
                return identity;
            }

            Vector3 a = axis.normalized;
            return From(N.Quaternion.CreateFromAxisAngle(new N.Vector3(a.x, a.y, a.z), angle * Mathf.Deg2Rad));
        }

        // Angle in degrees in [0,360] about a unit axis; identity gives 0 about +X.
        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            Quaternion q = Normalize(this);
            float rad = 2f * (float)Math.Acos(Math.Clamp(q.w, -1f, 1f));
            angle = rad * Mathf.Rad2Deg;
            if (rad == 0f)
            {
                axis = Vector3.right;
                return;
            }

            float div = 1f / (float)Math.Sqrt(1f - q.w * q.w);
            axis = new Vector3(q.x * div, q.y * div, q.z * div);
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (mag < Mathf.Epsilon)
            {
                return identity;
            }

            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public Quaternion normalized
        {
            get { return Normalize(this); }
        }

        // Along the shorter arc; t is clamped to [0,1].
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return From(N.Quaternion.Slerp(a.ToNumerics(), b.ToNumerics(), Mathf.Clamp01(t)));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return From(lhs.ToNumerics() * rhs.ToNumerics());
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            N.Vector3 v = N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), rotation.ToNumerics());
            return new Vector3(v.X, v.Y, v.Z);
        }
    }
}
