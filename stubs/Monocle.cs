// Stand-in for the game's engine, Monocle: the running scene and the colour helper.
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class Scene
    {
        /// <summary>Seconds the scene has run; the host sets it.</summary>
        public float TimeActive { get; set; }
    }

    public static class Engine
    {
        public static Scene Scene { get; set; } = new();
    }

    public static class Calc
    {
        /// <summary>HSV to RGB, hue in [0, 1), saturation and value in [0, 1].</summary>
        public static Color HsvToColor(float hue, float s, float v)
        {
            float h = hue * 6, c = v * s, x = c * (1 - Math.Abs(h % 2 - 1)), m = v - c;
            (float r, float g, float b) = (int)h switch
            {
                0 => (c, x, 0f),
                1 => (x, c, 0f),
                2 => (0f, c, x),
                3 => (0f, x, c),
                4 => (x, 0f, c),
                _ => (c, 0f, x),
            };
            return new Color(r + m, g + m, b + m);
        }
    }
}
