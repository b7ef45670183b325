// Stand-in for the game: the player's hair colours, the font renderer and the file-select slot.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Celeste
{
    public class Player
    {
        public static readonly Color NormalHairColor = new(0xAC, 0x32, 0x32);
        public static readonly Color UsedHairColor = new(0x44, 0xB7, 0xFF);
    }

    /// <summary>Renderer stand-in: a drawn text is written to standard output with its colours.</summary>
    public static class ActiveFont
    {
        public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor)
            => Console.WriteLine($"{text} color {color} outline {strokeColor}");
    }

    public class OuiFileSelectSlot
    {
        public class Button
        {
            public string Label;
        }

        public string Name, Time;
        public int FurthestArea;
        public List<Button> Buttons = new() { new() { Label = "Begin" }, new() { Label = "Rename" }, new() { Label = "Delete" } };

        /// <summary>Everest's patched Render hands on to the game's own body, orig_Render.</summary>
        public void Render() => orig_Render();

        /// <summary>
        /// Draws the labels, the file time, the file name and the chapter name with black outlines, in the IL shape
        /// that the game's body has: the Button in local 5, the name and its position in locals 24 and 25. The
        /// ticket, portrait and card locals stand for the game's own ones before the name.
        /// </summary>
        public void orig_Render()
        {
            Vector2 position = new(960f, 540f), scale = Vector2.One;
            float stroke = 2f, spacing = 60f;
            Color labelColor = Color.White;
            Button button;
            for (int i = 0; i < Buttons.Count; i++)
            {
                button = Buttons[i];
                ActiveFont.DrawOutline(button.Label, position + new Vector2(0f, spacing * (i + 1)), new Vector2(.5f, 0f), scale, labelColor, stroke, Color.Black);
            }
            Vector2 timePosition = position + new Vector2(300f, -40f), timeJustify = new(1f, .5f), timeScale = scale * .8f;
            Color timeColor = Color.White;
            ActiveFont.DrawOutline(Time, timePosition, timeJustify, timeScale, timeColor, stroke, Color.Black);
            Vector2 chapterPosition = position + new Vector2(0f, -40f), chapterJustify = new(.5f, 0f), chapterScale = scale * .7f;
            Color chapterColor = Color.LightGray, nameColor = Color.White;
            Vector2 ticketPosition = position, ticketSize = scale, portraitPosition = position, portraitSize = scale, cardPosition = position, cardSize = scale;
            Color ticketColor = Color.White, portraitColor = Color.White, cardColor = Color.White;
            string name = Name;
            Vector2 namePosition = position + new Vector2(0f, -60f);
            ActiveFont.DrawOutline(name, namePosition, new Vector2(.5f, 1f), scale, nameColor, stroke, Color.Black);
            ActiveFont.DrawOutline($"Chapter {FurthestArea}", chapterPosition, chapterJustify, chapterScale, chapterColor, stroke, Color.Black);
        }
    }
}
