// Stand-in for the UnityEngine engine types the game and the mod call: plain vector math, and a renderer that draws nothing.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);

        public static Vector3 MoveTowards(Vector3 from, Vector3 to, float maxDistance)
        {
            var delta = to - from;
            float length = delta.magnitude;
            return length <= maxDistance ? to : from + delta * (maxDistance / length);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion LookRotation(Vector3 forward)
        {
            // Ignores forward.y, so the result is a turn about y alone. Unity's LookRotation also
            // pitches.
            float half = MathF.Atan2(forward.x, forward.z) / 2;
            return new Quaternion { y = MathF.Sin(half), w = MathF.Cos(half) };
        }
    }

    public struct Matrix4x4
    {
        public Vector3 position, scale;
        public Quaternion rotation;
        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { position = pos; rotation = q; scale = s; }
    }

    public class Material { }
    public class Mesh { }
    public class Texture2D { }

    public static class Graphics
    {
        public static int drawCalls;
        /// <summary>
        /// Only counts calls. Unity's DrawMesh queues the mesh for rendering.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => drawCalls++;
    }

    public static class Mathf
    {
        public const float Epsilon = float.Epsilon;
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    }
}
