// Stand-in for Unity's Mathf: only what the game's scripts call; plain real math.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Exp(float f) => MathF.Exp(f);
        public static float Log(float f) => MathF.Log(f);
        public static float Log(float f, float b) => MathF.Log(f, b);
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Floor(float f) => MathF.Floor(f);
        public static float Round(float f) => MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);

        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }
        public static bool Approximately(float a, float b) =>
            MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), 1.1754944E-38f * 8f);

        public static float MoveTowards(float cur, float target, float maxDelta) =>
            MathF.Abs(target - cur) <= maxDelta ? target : cur + Sign(target - cur) * maxDelta;
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length) { t = Repeat(t, length * 2f); return length - MathF.Abs(t - length); }
        public static float DeltaAngle(float cur, float target)
        {
            float d = Repeat(target - cur, 360f);
            return d > 180f ? d - 360f : d;
        }
        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

        // Critically damped spring towards target, stepped by this frame's deltaTime.
        public static float SmoothDamp(float cur, float target, ref float velocity, float smoothTime)
        {
            float dt = Time.deltaTime;
            smoothTime = MathF.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime, x = omega * dt;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = cur - target;
            float temp = (velocity + omega * change) * dt;
            velocity = (velocity - omega * temp) * exp;
            float result = target + (change + temp) * exp;
            if ((target - cur > 0f) == (result > target)) { result = target; velocity = dt > 0f ? (result - target) / dt : 0f; }
            return result;
        }

        // Smooth 2D gradient noise in [0, 1], a fixed pattern for given coordinates.
        public static float PerlinNoise(float x, float y)
        {
            // Values differ from Unity's noise at the same coordinates, since the gradients come
            // from the hash in Grad, and they are clamped to [0, 1], where Unity's may stray
            // slightly outside that range.
            int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
            float fx = x - xi, fy = y - yi;
            float u = Fade(fx), v = Fade(fy);
            float a = Lerp(Grad(xi, yi, fx, fy), Grad(xi + 1, yi, fx - 1f, fy), u);
            float b = Lerp(Grad(xi, yi + 1, fx, fy - 1f), Grad(xi + 1, yi + 1, fx - 1f, fy - 1f), u);
            return Clamp01(0.5f + 0.5f * Lerp(a, b, v) * 1.4142135f);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Grad(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)ix * 374761393u + (uint)iy * 668265263u;
            h = (h ^ (h >> 13)) * 1274126177u;
            float ang = (h ^ (h >> 16)) % 1024u / 1024f * 2f * MathF.PI;
            return MathF.Cos(ang) * dx + MathF.Sin(ang) * dy;
        }
    }
}
