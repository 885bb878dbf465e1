/*
 * Static helpers for screenshots, texture recolouring and word wrapping. TakeScreenCap copies the
 * back buffer into a texture and writes it as a timestamped PNG in the working directory.
 * ColorSwap returns a new texture with one colour, or a tolerance band around it, replaced.
 * SplitString inserts line breaks so each measured line stays under a pixel width. The first two
 * reuse the shared static pixels field, which each call reallocates.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RotorGame;

class Utils
{
    #region Debugging

    static Color[] pixels;

    public static void TakeScreenCap(GraphicsDevice device)
    {
        int width = device.PresentationParameters.BackBufferWidth;
        int height = device.PresentationParameters.BackBufferHeight;
        pixels = new Color[width * height];
        device.GetBackBufferData(pixels);
        using (Texture2D shot = new Texture2D(device, width, height))
        using (FileStream file = File.Create("screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png"))
        {
            shot.SetData(pixels);
            shot.SaveAsPng(file, width, height);
        }
    }

    public static Texture2D ColorSwap(Texture2D texture, Color target, Color swap, Color epsilon, bool preserveDifference, GraphicsDevice device)
    {
        int pixelsCount = texture.Width * texture.Height;

        pixels = new Color[pixelsCount];
        texture.GetData<Color>(pixels);

        // Color.Black as the tolerance means exact matches only.
        bool flexible = epsilon != Color.Black;

        for (int i = 0; i < pixelsCount; i++)
        {
            // Transparent pixels and pixels already equal to swap are left unchanged. Exact
            // matching compares alpha too, while the tolerance test below checks only RGB.
            if (pixels[i].A != 0 && pixels[i] != swap)
            {
                if (pixels[i] == target)
                {
                    pixels[i] = swap;
                }
                else if (flexible &&
                         Math.Abs(target.R - pixels[i].R) <= epsilon.R &&
                         Math.Abs(target.G - pixels[i].G) <= epsilon.G &&
                         Math.Abs(target.B - pixels[i].B) <= epsilon.B)
                {
                    // The swap colour is darkened by each channel's distance from target, and
                    // alpha is kept. Example: target (200,0,0), swap (100,100,255) and pixel
                    // (190,5,0) give (90,95,255).
                    if (preserveDifference)
                    {
                        pixels[i].R = (byte)(swap.R - Math.Abs(pixels[i].R - target.R));
                        pixels[i].G = (byte)(swap.G - Math.Abs(pixels[i].G - target.G));
                        pixels[i].B = (byte)(swap.B - Math.Abs(pixels[i].B - target.B));
                    }
                    else
                    {
                        pixels[i] = swap;
                    }
                }
            }
        }

        Texture2D result = new Texture2D(device, texture.Width, texture.Height);
        result.SetData<Color>(pixels);

        return result;
    }

    #endregion

    /// <summary>
    /// Greedy wrap: at each space, the text since the current line start is measured at the given
    /// scale. The last position that still fits is remembered. When a measurement reaches
    /// lineLength, the line is cut at that position and measuring restarts there.
    /// </summary>
    public static string SplitString(string text, SpriteFont font, float scale,int lineLength)
    {
        string msg = text;

        string wrap = string.Empty;
        int lastWhiteSpace = 0;
        int startSubstring = 0;

        // The end of the text is checked like a space, so the last word is measured too.
        for (int i = 0; i <= msg.Length; i++)
        {
            if (i == msg.Length || msg[i] == ' ')
            {
                if (font.MeasureString(msg.Substring(startSubstring, i - startSubstring)).X * scale < lineLength)
                {
                    lastWhiteSpace = i;
                }
                else
                {
                    // A single word wider than the line has no earlier break point, so it is cut
                    // after the word itself and still overflows.
                    if (lastWhiteSpace <= startSubstring)
                    {
                        lastWhiteSpace = i;
                    }

                    wrap += msg.Substring(startSubstring, lastWhiteSpace - startSubstring) + '\n';
                    // The new line starts at the space itself, so every wrapped line after the
                    // first begins with a space. The loop's i++ then moves past it.
                    startSubstring = lastWhiteSpace;
                    i = lastWhiteSpace;
                }
            }
        }

        // Whatever remains after the last break, possibly the whole text, is appended without a
        // trailing newline.
        wrap += msg.Substring(startSubstring);

        return wrap;
    }

}
