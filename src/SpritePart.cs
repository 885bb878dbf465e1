/*
 * One textured layer of a scene object, stored as XML through its public fields, that Draw places
 * relative to its parent. Draw adds the camera's parallax offset for the parent's layer and caches
 * it in m_ParallaxOffsetCache, maps the combined layer to a sprite depth, optionally turns the
 * offset with the parent's angle using a cached result, and combines the parent's scale, angle and
 * tint with its own. Load must run before Draw so that m_Texture is set from the texture name.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.Xml.Serialization;

namespace RotorGame
{
    [XmlInclude(typeof(SpriteSheet))]
    [XmlInclude(typeof(Emitter))]
    public class SpritePart
    {
        [XmlIgnore]
        public Texture2D            m_Texture;
        public string               m_TextureName;

        public Vector2              m_Offset;
        public Vector2              m_Origin;
        public Vector2              m_Scale;

        [DefaultValue(0.0f)]
        public float                m_Angle;

        public Color                m_Tint;

        public Rectangle            m_Source;

        [DefaultValue(false)]
        public bool                 m_FlipX;

        [DefaultValue(false)]
        public bool                 m_FlipY;

        public float                m_LayerAdjust;

        [XmlIgnore]
        public bool                 m_DynamicAngle;

        [XmlIgnore]
        public bool                 m_Visible;

        /// <summary>
        /// This field, m_PreviousOffset and m_CachedAngleOffset memoise the rotated offset, so the
        /// trigonometry in Draw runs only when the parent angle or the offset changes.
        /// </summary>
        protected float             m_PreviousParentAngle;

        protected Vector2           m_PreviousOffset;

        protected Vector2           m_CachedAngleOffset;

        // Cache our parallax offset
        // calculations for critical path
        public Vector2              m_ParallaxOffsetCache;

        protected Vector2           m_ParentPositionCache;

        protected float             m_ParentLayerCache;

        [XmlIgnore]
        public SceneObject m_Parent;

        public SpritePart(string textureName, 
                          SceneObject parent)
        {
            m_TextureName = textureName;
            m_Scale = Vector2.One;
            m_Tint = Color.White;
            // A zero-size source rectangle makes Draw use the whole texture.
            m_Source = new Rectangle(0, 0, 0, 0);
            m_FlipX = false;
            m_FlipY = false;
            m_Parent = parent;
            m_DynamicAngle = false;
            m_Visible = true;
        }

        public SpritePart()
        {
            m_TextureName = "";
            m_Scale = Vector2.One;
            m_Tint = Color.White;
            m_Source = new Rectangle(0, 0, 0, 0);
            m_FlipX = false;
            m_FlipY = false;
            m_DynamicAngle = false;
            m_Visible = true;
        }

        public virtual void Update(GameTime gameTime)
        {
            
        }

        public virtual void Draw(SceneObject parent,
                                 SpriteBatch spriteBatch)
        {
            // Fully transparent or hidden parts draw nothing and leave the parallax cache
            // unchanged.
            if ((m_Tint.A == 0) || !m_Visible)
                return;
            SpriteEffects spriteEffects =   (m_FlipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | 
                                            (m_FlipY ? SpriteEffects.FlipVertically : SpriteEffects.None);

            Vector2 offset = Vector2.Zero;

            if (!parent.NoParallax)
            {
                // Layers from 0 through 0.1 draw without parallax and keep the previous cache
                // value.
                if ((parent.Layer < 0.0f) || (parent.Layer > 0.1f))
                {
                    m_ParallaxOffsetCache = parent.SceneManager.Camera.GetParallaxOffset(parent.Position,
                                                                                        parent.Layer);
                    offset = m_ParallaxOffsetCache;
                }
            }

            float layer = parent.Layer + m_LayerAdjust;
            if (parent.UseLayerAdjustment)
                    layer += parent.LayerAdjustment;

            // Maps layers -1 to 1 onto sprite depths 0 to 1; e.g. a parent layer of 0.2 with an
            // adjustment of -0.1 gives depth 0.55.
            layer = (layer + 1.0f) * .5f;

            Vector2 angledOffset = m_Offset;

            // A white part tint defers to the parent's tint, so a part cannot force pure white
            // over a tinted parent.
            Color tint = m_Tint == Color.White ? parent.Tint : m_Tint;

            // Turns the offset by the parent's angle only when m_DynamicAngle is set and that
            // angle is nonzero; an offset of (10, 0) at a parent angle of π/2 becomes about (0,
            // 10).
            if (m_DynamicAngle && parent.Angle != 0.0f)
            {
                if (m_Offset.X != 0.0f || m_Offset.Y != 0.0f)
                {
                    if (parent.Angle != m_PreviousParentAngle || m_Offset != m_PreviousOffset)
                    {
                        m_PreviousParentAngle = parent.Angle;

                        float mag = m_Offset.Length();
                        Vector2 nrm = m_Offset;

                        nrm.Normalize();

                        float finalAngle = (float)Math.Atan2(nrm.Y, nrm.X) + m_PreviousParentAngle;

                        angledOffset = mag * new Vector2((float)Math.Cos(finalAngle), (float)Math.Sin(finalAngle));
                        
                        m_CachedAngleOffset = angledOffset;
                        m_PreviousOffset = m_Offset;
                    }
                    else
                    {
                        angledOffset = m_CachedAngleOffset;
                    }
                }
            }

            // Draw our sprite here
            if (m_Source.Width == 0 || m_Source.Height == 0)
            {
                // The tint is rebuilt as opaque RGB scaled by its alpha, giving a
                // premultiplied-alpha colour.
                spriteBatch.Draw(m_Texture,
                                 parent.Position + angledOffset + offset,
                                 default(Rectangle?),
                                 new Color((int)tint.R, (int)tint.G, (int)tint.B) * (tint.A / 255.0f),
                                 parent.Angle + m_Angle,
                                 m_Origin,
                                 parent.Scale * m_Scale,
                                 spriteEffects,
                                 layer);
            }
            else
            {
                spriteBatch.Draw(m_Texture,
                                 parent.Position + angledOffset + offset,
                                 m_Source,
                                 new Color((int)tint.R, (int)tint.G, (int)tint.B) * (tint.A / 255.0f),
                                 parent.Angle + m_Angle,
                                 m_Origin,
                                 parent.Scale * m_Scale,
                                 spriteEffects,
                                 layer);
            }
        }

        public virtual bool Load(ContentManager contentManager)
        {
            // An empty name skips loading and leaves m_Texture as it was.
            if (m_TextureName != string.Empty)
            {
                m_Texture = contentManager.Load<Texture2D>("Textures/" + m_TextureName);
            }
            return true;
        }

        public virtual bool Unload()
        {
            return true;
        }
    }
}
