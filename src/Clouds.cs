/*
 * Scatters large, semi-transparent, randomly rotated puffs across a rectangle and slowly spins
 * them each Update. Init sizes the puff count from the area, Update turns each puff by an amount
 * tied to its signed scale, and DrawBlack reuses Draw for a silhouette pass by swapping the tints
 * around it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    public class Clouds : SceneObject
    {
        //Members
        public Rectangle m_Area;
        private int m_SpriteLength = 1177;

        public Clouds()
            : base()
        {
            // The default area starts 64 left of and 80 above the origin and covers 1344 by 100.
            m_Area = new Rectangle(-64, -80, 1344, 100);
        }

        //Member Methods
        public override bool Init()
        {
            m_Active = true;
            m_Blend = BlendState.AlphaBlend;
            RelativeToCamera = false;

            Random rand = new Random();
            // One puff per 4200 square units: the default 1344 by 100 area gives exactly 32 puffs.
            for(int i = 0; i < (m_Area.Width * m_Area.Height /4200f); ++i)
            {
                Vector2 offset = new Vector2(m_Area.Location.X, m_Area.Location.Y);
                offset.X += m_Area.Width * (float)rand.NextDouble();
                offset.Y += m_Area.Height * (float)rand.NextDouble();

                SpritePart part = new SpritePart("blank", this);
                part.m_Offset = offset;
                // Uniform scale between 32 and 64; half the puffs are then negated on both axes,
                // which mirrors them and also reverses their spin in Update.
                part.m_Scale = new Vector2(32f + (float)rand.NextDouble() * 32);
                part.m_Angle = (float)rand.NextDouble() * MathHelper.TwoPi;
                part.m_Origin = new Vector2(2f);
                part.m_DynamicAngle = false;
                if (rand.NextDouble() < 0.5)
                {
                    part.m_Scale *= -1f;
                }
                // Alpha falls between 128 and 192.
                part.m_Tint = new Color(255, 255, 255, (int)(128 + rand.NextDouble() * 64));
                m_SpriteParts.Add(part);
            }
            m_Layer = 1f;

            m_NoParallax = true;

            SaveSpriteParts = false;

            return base.Init();
        }
        public override void Update(GameTime gameTime)
        { 
            base.Update(gameTime);

            
            for (int i = 0; i < m_SpriteParts.Count; ++i)
            {
                // The spin rate follows the signed X scale: a scale of 40 turns 0.001 radians per
                // Update, and a mirrored -40 turns the same amount the other way.
                m_SpriteParts[i].m_Angle += m_SpriteParts[i].m_Scale.X * 0.000025f;
            }
            
        }
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }
        /// <summary>
        /// Tints every puff black for one draw, then gives them back their earlier tints.
        /// </summary>
        public void DrawBlack(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Color[] tints = new Color[m_SpriteParts.Count];
            for (int i = 0; i < m_SpriteParts.Count; ++i)
            {
                tints[i] = m_SpriteParts[i].m_Tint;
                m_SpriteParts[i].m_Tint = Color.Black;
            }
            Draw(gameTime, spriteBatch);
            for (int i = 0; i < m_SpriteParts.Count; ++i)
            {
                m_SpriteParts[i].m_Tint = tints[i];
            }
        }
    }
}
