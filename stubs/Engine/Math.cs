// Stand-in for Unity's value types and math helpers (not served here): Vector3, Color, ColorUtility, Mathf.
namespace UnityEngine
{
    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
    }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1, 1);
        /// <summary>
        /// Compares exactly, component by component; Unity's Color == compares the two colours as
        /// Vector4 values within a small epsilon, so nearly equal colours count as equal there.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = default;
            // Only "#RRGGBB" and "#RRGGBBAA" are accepted; Unity also parses the short "#RGB" and
            // "#RGBA" forms and colour names such as "red".
            if (string.IsNullOrEmpty(s) || s[0] != '#' || (s.Length != 7 && s.Length != 9)) return false;
            if (!uint.TryParse(s[1..], System.Globalization.NumberStyles.HexNumber, null, out var v)) return false;
            if (s.Length == 7) v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int RoundToInt(float v) => (int)MathF.Round(v, MidpointRounding.ToEven);
        public static int FloorToInt(float v) => (int)MathF.Floor(v);
    }
}
