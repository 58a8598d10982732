// A stand-in for the Unity engine: the value types, maths and key codes that src/ and example/ use,
// written from their calls.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public static Color white => new Color(1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        // The factor is clamped to 0..1.
        public static Color Lerp(Color from, Color to, float t)
        {
            return new Color(Mathf.Lerp(from.r, to.r, t), Mathf.Lerp(from.g, to.g, t), Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
        }
    }

    public static class Mathf
    {
        // The factor is clamped to 0..1, as in Unity.
        public static float Lerp(float from, float to, float t)
        {
            return from + (to - from) * Math.Clamp(t, 0f, 1f);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    // With no renderer, a rotation only keeps its Euler angles in degrees.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Rect
    {
        public float height;
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        // The maximum is excluded.
        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }

    public enum KeyCode
    {
        None, Q, W, E, A, S, D, Z, X, C, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
