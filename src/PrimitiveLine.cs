using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    /// <summary>
    /// Debug drawer for a polyline of 1 pixel lines, drawn into a batch the caller has begun.
    /// </summary>
    public class PrimitiveLine
    {
        public static Texture2D pixel;

        private List<Vector2> m_Vectors = new List<Vector2>();

        public Color Colour = Color.White;
        public Vector2 Position;

        public void AddVector(Vector2 vector)
        {
            m_Vectors.Add(vector);
        }

        public void ClearVectors()
        {
            m_Vectors.Clear();
        }

        /// <summary>
        /// Replaces the points with a ring around the origin; the first point is repeated so the
        /// ring closes.
        /// </summary>
        public void CreateCircle(float radius, int sides)
        {
            m_Vectors.Clear();
            for (int i = 0; i <= sides; i++)
            {
                float angle = MathHelper.TwoPi * (i % sides) / sides;
                m_Vectors.Add(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius);
            }
        }

        public void Render(SpriteBatch spriteBatch)
        {
            for (int i = 1; i < m_Vectors.Count; i++)
            {
                Vector2 start = Position + m_Vectors[i - 1];
                Vector2 line = m_Vectors[i] - m_Vectors[i - 1];
                spriteBatch.Draw(pixel, start, null, Colour, (float)Math.Atan2(line.Y, line.X), Vector2.Zero,
                                 new Vector2(line.Length() / pixel.Width, 1f / pixel.Height), SpriteEffects.None, 0f);
            }
        }
    }
}
