// Stand-in for UnityEngine's maths types (Vector2, Vector3, Quaternion, Mathf, Random): the members the game's scripts call,
// with Unity's documented behaviour (left-handed, degrees, Euler turns about z, then x, then y; Lerps clamp t).
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude => MathF.Sqrt (x * x + y * y);

		public static Vector2 operator + (Vector2 a, Vector2 b) => new Vector2 (a.x + b.x, a.y + b.y);
		public static Vector2 operator - (Vector2 a, Vector2 b) => new Vector2 (a.x - b.x, a.y - b.y);
		public static implicit operator Vector3 (Vector2 v) => new Vector3 (v.x, v.y, 0);
		public static implicit operator Vector2 (Vector3 v) => new Vector2 (v.x, v.y);
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3 (0, 0, 0);
		public static Vector3 one => new Vector3 (1, 1, 1);
		public static Vector3 up => new Vector3 (0, 1, 0);
		public static Vector3 forward => new Vector3 (0, 0, 1);

		public float magnitude => MathF.Sqrt (x * x + y * y + z * z);

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator - (Vector3 a) => new Vector3 (-a.x, -a.y, -a.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);
		public static Vector3 operator * (float d, Vector3 a) => a * d;
		public static Vector3 operator / (Vector3 a, float d) => new Vector3 (a.x / d, a.y / d, a.z / d);

		public static float Distance (Vector3 a, Vector3 b) => (a - b).magnitude;

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01 (t);

		public static Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 toTarget = target - current;
			float distance = toTarget.magnitude;
			if (distance <= maxDistanceDelta || distance == 0) {
				return target;
			}
			return current + toTarget / distance * maxDistanceDelta;
		}

		public static Vector3 ClampMagnitude (Vector3 vector, float maxLength)
		{
			float length = vector.magnitude;
			return length > maxLength ? vector / length * maxLength : vector;
		}

		internal static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

		internal static Vector3 Scale (Vector3 a, Vector3 b) => new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);

		public override string ToString () => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		internal static Quaternion identity => new Quaternion (0, 0, 0, 1);

		public static Quaternion Euler (float x, float y, float z)
		{
			return AngleAxis (y, Vector3.up) * AngleAxis (x, new Vector3 (1, 0, 0)) * AngleAxis (z, Vector3.forward);
		}

		public static Quaternion Euler (Vector3 euler) => Euler (euler.x, euler.y, euler.z);

		internal static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			var q = System.Numerics.Quaternion.CreateFromAxisAngle (new System.Numerics.Vector3 (axis.x, axis.y, axis.z) / axis.magnitude, angle * MathF.PI / 180);
			return new Quaternion (q.X, q.Y, q.Z, q.W);
		}

		internal static Quaternion LookRotation (Vector3 forward, Vector3 up)
		{
			Vector3 f = forward / forward.magnitude;
			Vector3 r = Vector3.Cross (up, f);
			r = r / r.magnitude;
			Vector3 u = Vector3.Cross (f, r);
			// System.Numerics takes row vectors: the rows are the turned right, up and forward
			var m = new System.Numerics.Matrix4x4 (r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
			var q = System.Numerics.Quaternion.CreateFromRotationMatrix (m);
			return new Quaternion (q.X, q.Y, q.Z, q.W);
		}

		internal static Quaternion Inverse (Quaternion q) => new Quaternion (-q.x, -q.y, -q.z, q.w);

		public static Quaternion operator * (Quaternion a, Quaternion b)
		{
			return new Quaternion (
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3 (q.x, q.y, q.z);
			Vector3 t = Vector3.Cross (u, v) * 2;
			return v + t * q.w + Vector3.Cross (u, t);
		}

		public Vector3 eulerAngles {
			get {
				float sinX = Math.Clamp (2 * (w * x - y * z), -1, 1);
				float ex = MathF.Asin (sinX);
				float ey = MathF.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
				float ez = MathF.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				return new Vector3 (degrees360 (ex), degrees360 (ey), degrees360 (ez));
			}
		}

		static float degrees360 (float radians)
		{
			float d = radians * 180 / MathF.PI % 360;
			return d < 0 ? d + 360 : d;
		}
	}

	public static class Mathf
	{
		public static float Abs (float f) => Math.Abs (f);

		public static float Lerp (float a, float b, float t) => a + (b - a) * Clamp01 (t);

		public static float LerpAngle (float a, float b, float t)
		{
			float delta = ((b - a) % 360 + 360) % 360;
			if (delta > 180) {
				delta -= 360;
			}
			return a + delta * Clamp01 (t);
		}

		internal static float Clamp01 (float t) => Math.Clamp (t, 0, 1);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random ();

		/// <summary>
		/// Gives a value from 0 up to but never 1, as System.Random.NextDouble does, whereas
		/// Unity's Random.value can also return 1.
		/// </summary>
		public static float value => (float)random.NextDouble ();
	}
}
