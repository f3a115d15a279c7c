/*
 * Stand-in for the engine's values and rendering: vectors, colours, rounding, and renderers whose
 * material is their own copy of the shared one, so one object's colour never changes another's.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);

        public static Color operator *(Color color, float factor) => new Color(color.r * factor, color.g * factor, color.b * factor, color.a * factor);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Shader
    {
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

        /// <summary>
        /// Stand-in: a material whose shader has these colour properties, all black.
        /// </summary>
        public Material(params string[] colorProperties)
        {
            foreach (string property in colorProperties) m_colors[Shader.PropertyToID(property)] = Color.black;
        }

        public Material(Material source)
        {
            m_colors = new Dictionary<int, Color>(source.m_colors);
        }

        public bool HasProperty(int nameID) => m_colors.ContainsKey(nameID);
        public Color GetColor(int nameID) => m_colors[nameID];
        public void SetColor(int nameID, Color value) => m_colors[nameID] = value;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        [NonSerialized]
        private Material m_material;

        public Material material => m_material ??= new Material(sharedMaterial);
    }

    public class Light : Component
    {
        public Color color;
    }

    public class Sprite : Object
    {
    }
}
