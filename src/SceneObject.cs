/*
 * The base class for everything placed in a scene. It holds transform, motion, draw and collider
 * state, integrates motion each frame, culls and draws its sprite parts, draws an editor handle,
 * and applies pushes that its colliders have gathered. The lifecycle is: construct (inactive and
 * visible), then Init (marks it initialized and creates the collider list), then Load (loads
 * sprite parts), then Update and Draw every frame; Update and Draw do nothing before Init. The
 * XmlInclude attributes let XmlSerializer write and read the listed subclasses through SceneObject
 * references, while XmlIgnore members stay runtime-only.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace RotorGame
{
    [System.Xml.Serialization.XmlInclude(typeof(GunTurret))]
    [System.Xml.Serialization.XmlInclude(typeof(Checkpoint))]
    [System.Xml.Serialization.XmlInclude(typeof(GroundTurret))]
    [System.Xml.Serialization.XmlInclude(typeof(AirMine))]
    [System.Xml.Serialization.XmlInclude(typeof(Spikes))]
    [System.Xml.Serialization.XmlInclude(typeof(Gear))]
    [System.Xml.Serialization.XmlInclude(typeof(Clouds))]
    [System.Xml.Serialization.XmlInclude(typeof(Door))]
    [System.Xml.Serialization.XmlInclude(typeof(Exhaust))]
    [System.Xml.Serialization.XmlInclude(typeof(Button))]
    [System.Xml.Serialization.XmlInclude(typeof(EnvSoundTrigger))]

    // Base object for any sceneobject - contains all game data like position, velocity, acceleration and such; functions for updating, drawing
    public class SceneObject
    {
        #region MAIN INTERFACE

        /// <summary>
        /// Set by Init; gates Update, Draw and Destroy.
        /// </summary>
        protected bool m_Initialized;
        [System.Xml.Serialization.XmlIgnore]
        public List<Collider> m_Colliders;
        public List<SpritePart> m_SpriteParts;
        protected float m_Angle;
        protected float m_AngularVelocity;
        protected float m_AngularAcceleration;
        protected Vector2 m_Scale;
        protected SceneManager m_SceneManager;

        protected Vector2 m_Position;
        protected Vector2 m_Velocity;
        protected Vector2 m_Acceleration;
        protected Vector2 m_Drag;

        protected bool m_DrawCollision;
        protected Rectangle m_Collision;
        /// <summary>
        /// The constructor sets this to -1. In SolveCollisions, a value above zero forces the
        /// sliding response even on bouncy objects.
        /// </summary>
        protected float m_VelocityLimit;

        protected Color m_Tint;

        protected bool m_ToBeRemoved;
        protected bool m_Active;
        protected bool m_Visible;

        protected float m_Layer;
        protected bool m_RelativeToCamera;
        protected bool m_NoParallax;
        protected bool m_Immovable;
        protected float m_CurrentTopLimit;
        protected float m_CurrentBottomLimit;

        protected float m_LayerAdjustment;
        protected bool m_UseLayerAdjustment;

        protected BlendState m_Blend;

        protected bool m_Destroyed;
        protected bool m_Bouncy;
        protected Rectangle m_Handle;
        protected bool m_Selected;
        protected Vector2 m_DragStart;

        /// <summary>
        /// When false, Draw skips the frustum test and always draws.
        /// </summary>
        public bool m_Cull = true;

        public bool SaveSpriteParts;

        [System.Xml.Serialization.XmlIgnore]
        public CollisionManager m_CollisionManager;
        public int m_DestructAfterCheckpoint;

        /// <summary>
        /// With DefaultValue, XmlSerializer leaves the element out when the value equals the stated
        /// default.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public float Angle { get { return m_Angle; } set { m_Angle = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public float AngularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        public Vector2 Scale { get { return m_Scale; } set { m_Scale = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public SceneManager SceneManager { get { return m_SceneManager; } set { m_SceneManager = value; } }

        public Vector2 Position { get { return m_Position; } set { m_Position = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public Vector2 Velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public Vector2 Acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public bool DrawCollisionEnabled { get { return m_DrawCollision; } set { m_DrawCollision = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public bool ToBeRemoved { get { return m_ToBeRemoved; } set { m_ToBeRemoved = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public bool Immovable { get { return m_Immovable; } set { m_Immovable = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public bool Active { get { return m_Active; } set { m_Active = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public bool Visible { get { return m_Visible; } set { m_Visible = value; } }

        public float Layer { get { return m_Layer; } set { m_Layer = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public bool UseLayerAdjustment { get { return m_UseLayerAdjustment; } }
        [System.Xml.Serialization.XmlIgnore]
        public float LayerAdjustment { get { return m_LayerAdjustment; } set { m_LayerAdjustment = value; } }
        [System.ComponentModel.DefaultValue(false)]
        public bool NoParallax
        {
            get { return m_NoParallax; }
            set { m_NoParallax = value; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool Selected { get { return m_Selected; } set { m_Selected = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public Vector2 DragStart { get { return m_DragStart; } set { m_DragStart = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public float CurrentTopLimit { get { return m_CurrentTopLimit; } set { m_CurrentTopLimit = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public float CurrentBottomLimit { get { return m_CurrentBottomLimit; } set { m_CurrentBottomLimit = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public BlendState BlendState { get { return m_Blend; } set { m_Blend = value; } }

        [System.ComponentModel.DefaultValue(true)]
        public bool RelativeToCamera
        {
            get { return m_RelativeToCamera; }
            set { m_RelativeToCamera = value; }
        }
        public Color Tint { get { return m_Tint; } set { m_Tint = value; } }

        [System.Xml.Serialization.XmlIgnore]
        public bool Destroyed { get { return m_Destroyed; } set { m_Destroyed = value; } }
        [System.Xml.Serialization.XmlIgnore]
        public bool Bouncy { get { return m_Bouncy; } set { m_Bouncy = value; } }

        #endregion

        /// <summary>
        /// The previous frame's velocity, kept for the averaged position step in Update.
        /// </summary>
        private Vector2 oldVelocity = new Vector2();

        public SceneObject()
        {
            m_Initialized = false;
            m_SpriteParts = new List<SpritePart>();
            m_ToBeRemoved = false;
            // Subclasses must set m_Active to true for Update to integrate anything.
            m_Active = false;
            m_Visible = true;
            m_Scale = Vector2.One;
            m_Layer = 0.0f;
            m_Immovable = false;
            m_Selected = false;
            m_UseLayerAdjustment = false;
            SaveSpriteParts = true;

            m_Blend = BlendState.AlphaBlend;
            m_LayerAdjustment = 0.0f;
            m_VelocityLimit = -1.0f;

            m_RelativeToCamera = true;
            m_NoParallax = false;

            m_Tint = Color.White;

            m_Destroyed = false;
            m_Bouncy = false;
        }

        /// <summary>
        /// Replaces the collider list, so calling Init again drops any colliders added earlier.
        /// </summary>
        public virtual bool Init()
        {
            m_Initialized = true;
            m_Colliders = new List<Collider>();
            return true;
        }

        public virtual void Load(ContentManager contentManager)
        {
            for (int i = 0; i < m_SpriteParts.Count; ++i)
                m_SpriteParts[i].Load(contentManager);
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!m_Initialized || !m_Active)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            oldVelocity = m_Velocity;
            // A trapezoid step: with v = 100, a = 200 and dt = 0.5, the new velocity is 200 and
            // the position moves (100 + 200) * 0.5 * 0.5 = 75.
            m_Velocity += m_Acceleration * dt;
            m_Position += (oldVelocity + m_Velocity) * 0.5f * dt;
            // Acceleration is a per-frame input; callers must add forces again every frame, as
            // Projectile does for gravity.
            m_Acceleration.X = 0;
            m_Acceleration.Y = 0;

            m_Angle += m_AngularVelocity;
            float oldAngularVelocity = m_AngularVelocity;
            m_AngularVelocity += m_AngularAcceleration * dt;
            // The same averaged step for rotation; angular acceleration is then cleared like
            // linear acceleration.
            m_Angle += (oldAngularVelocity + m_AngularVelocity) * 0.5f * dt;
            m_AngularAcceleration = 0;

            // Drag scales the velocity by 1 - drag * dt, clamped at zero: a drag of 2 at dt =
            // 0.016 keeps 96.8%, and a drag * dt of 1 or more stops the axis without reversing it.
            m_Velocity.X *= Math.Max(1f - m_Drag.X * dt, 0f);
            m_Velocity.Y *= Math.Max(1f - m_Drag.Y * dt, 0f);
            
            for (int i = 0; i < m_SpriteParts.Count; ++i)
                m_SpriteParts[i].Update(gameTime);

            // Done after all angle changes, so every caller sees the angle Globals.NormalizeAngle
            // returns.
            m_Angle = Globals.NormalizeAngle(m_Angle);
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!m_Initialized || !m_Visible || m_SpriteParts.Count == 0)
                return;

            // With culling on, an object with no scene manager is never drawn. Camera-relative
            // objects are drawn only when their parallax-shifted position lies within the frustum,
            // with a margin of 2048 * Scale.X.
            if (m_Cull)
                if (m_SceneManager == null || (m_RelativeToCamera && !m_SceneManager.Camera.InFrustum(m_Position + (m_NoParallax ? Vector2.Zero : m_SceneManager.Camera.GetParallaxOffset(this.Position, this.Layer)), 2048f * m_Scale.X)))
                    return;

            for (int i = 0; i < m_SpriteParts.Count; ++i)
                m_SpriteParts[i].Draw(this, spriteBatch);
        }

        /// <summary>
        /// An editor marker that is 16 screen pixels square, whatever the zoom: at zoom 2 it covers
        /// 8 world units centered on the position.
        /// </summary>
        public virtual void DrawHandle(GameTime gameTime, SpriteBatch spriteBatch)
        {
            Vector2 parallaxOffset = Vector2.Zero;
            if (!NoParallax)
            {
                // Only layers outside 0 to 0.1 are shifted for parallax, so a handle on the
                // gameplay layers sits right on the position.
                if (Layer < 0.0f || Layer > 0.1f)
                    parallaxOffset = this.SceneManager.Camera.GetParallaxOffset(Position, Layer);
            }

            int size = 16;

            m_Handle = new Rectangle((int)(Position.X + parallaxOffset.X - (size * 0.5f) / m_SceneManager.Camera.Zoom), (int)(Position.Y + parallaxOffset.Y - (size * 0.5f) / m_SceneManager.Camera.Zoom), (int)(size / m_SceneManager.Camera.Zoom), (int)(size / m_SceneManager.Camera.Zoom));

            // Blue by default and magenta for objects fixed to the screen; green for a selected
            // object overrides both.
            Color c = new Color(0, 0, 255);
            if (!m_RelativeToCamera)
                c = new Color(255, 0, 255);

            if (m_Selected)
                c = new Color(0, 255, 0);

            spriteBatch.Draw(this.SceneManager.BlankTexture, m_Handle, c);

            if (m_Selected)
                spriteBatch.DrawString(this.SceneManager.Font, Position.ToString(), new Vector2(m_Handle.Center.X, m_Handle.Center.Y), Color.White, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Does nothing before Init. Otherwise it marks the colliders for removal by their owner
        /// and unloads the sprite parts, while leaving the lists in place.
        /// </summary>
        public virtual void Destroy()
        {
            if (!m_Initialized)
                return;
            
            m_Destroyed = true;

            for (int i = 0; i < m_Colliders.Count; ++i)
                m_Colliders[i].ToBeRemoved = true;
            for (int i = 0; i < m_SpriteParts.Count; ++i)
                m_SpriteParts[i].Unload();
        }

        public bool HandleIntersects(Vector2 p)
        {
            Vector2 adjusted = p;
            // Moves the screen point into world space through the inverted view matrix. The result
            // is compared with the rectangle from the last DrawHandle call, so DrawHandle must
            // have run first.
            adjusted = Vector2.Transform(adjusted, Matrix.Invert(this.SceneManager.Camera.ViewMatrix));
            if (m_Handle.Contains((int)adjusted.X, (int)adjusted.Y))
                return true;
            return false;
        }

        public virtual void UpdateColliderPositions()
        {
        }

        /// <summary>
        /// Sums the pushes from all colliders with a valid collision, each negated as direction
        /// times magnitude, and sums their normals. Movable objects clear each accumulator,
        /// immovable ones leave it alone, and every collider is updated either way.
        /// </summary>
        public void SolveCollisions(GameTime gameTime)
        {
            Vector2 totalResponse = Vector2.Zero;
            Vector2 totalNormal = Vector2.Zero;
            int count = 0;
            for (int collider = 0; collider < m_Colliders.Count; ++collider)
            {
                if (!m_Immovable)
                {
                    if (m_Colliders[collider].ResponseAccumulator.ValidCollision)
                    {
                        totalResponse -= m_Colliders[collider].ResponseAccumulator.Direction * m_Colliders[collider].ResponseAccumulator.Magnitude;
                        totalNormal += m_Colliders[collider].ResponseAccumulator.Direction;
                        ++count;
                    }

                    m_Colliders[collider].ClearResponseAccumulator();
                }
                m_Colliders[collider].Update(gameTime);
            }

            // A zero total push skips the response, even when some colliders reported collisions.
            if (totalResponse.X != 0 || totalResponse.Y != 0)
            {
                // The averaged normal is not renormalized: normals (0, 1) and (1, 0) give (0.5,
                // 0.5).
                totalNormal /= (float)count;

                if (m_VelocityLimit > 0f)
                {
                    m_Position += totalResponse;
                    float dot = Vector2.Dot(m_Velocity, totalNormal);
                    // Removes the velocity along the averaged normal: a velocity of (10, 5)
                    // against the normal (0, 1) has a dot product of 5 and becomes (10, 0).
                    m_Velocity -= totalNormal * 1.0f * dot;
                }
                else
                {
                    m_Position += totalResponse;
                    float dot = Vector2.Dot(m_Velocity, totalNormal);

                    if (!m_Bouncy)
                        m_Velocity -= totalNormal * 1.0f * dot;
                    else
                    {
                        // Bouncy objects keep their velocity and add the push vector to it instead
                        // of sliding.
                        m_Velocity += totalResponse;
                    }
                }
            }
        }
    }
}
