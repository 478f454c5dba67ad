// Stand-in for ScriptHookVDotNet v3's GTA.Math: the vector members that the script calls.
using System;
using System.Globalization;

namespace GTA.Math
{
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;

		public float Y;

		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}

		public float Length()
		{
			return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public float DistanceTo(Vector3 position)
		{
			return (position - this).Length();
		}

		/// <summary>
		/// The game's heading of this direction: 0 is north (+Y), 90 is west (-X).
		/// </summary>
		public float ToHeading()
		{
			float heading = (float)(System.Math.Atan2(-X, Y) * 180.0 / System.Math.PI);
			return heading < 0f ? heading + 360f : heading;
		}

		public static Vector3 operator +(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vector3 operator -(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}

		public static Vector3 operator *(Vector3 vector, float scale)
		{
			return new Vector3(vector.X * scale, vector.Y * scale, vector.Z * scale);
		}

		public static bool operator ==(Vector3 left, Vector3 right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Vector3 left, Vector3 right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Vector3 other)
		{
			return X == other.X && Y == other.Y && Z == other.Z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && Equals((Vector3)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z);
		}
	}

	public struct Vector2
	{
		public float X;

		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
