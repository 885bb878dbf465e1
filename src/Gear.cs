/*
 * Spinning gear scenery: Init builds one immovable sprite layer, choosing a blurred texture for
 * fast spins and flipping it for negative speed, and Update turns that layer by m_SpinSpeed each
 * frame while restarting the gear sound at its shown position whenever it has stopped.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using System.Xml.Serialization;

namespace RotorGame
{
    public class Gear : SceneObject
    {
        public float                m_SpinSpeed;
        private int                 emitterCounter;

        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        private AudioEmitter    audioEmitter = new AudioEmitter();
        private CollisionManager m_CollisionManager;
        private Cue m_Cue;

        public Gear()
        {
        }

        public override bool Init()
        {
            base.Init();

            m_Active = true;
            SaveSpriteParts = false;
            Immovable = true;

            SpritePart gearShadowLayer = new SpritePart("gear", this);
            if (Math.Abs(m_SpinSpeed) > 0.05f)
            {
                gearShadowLayer.m_TextureName = "gear_blur";
            }

            gearShadowLayer.m_Origin = new Vector2(79.5f);
            m_SpriteParts.Add(gearShadowLayer);

            if (m_SpinSpeed < 0.0f)
                gearShadowLayer.m_FlipX = true;

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Skips sound and spinning while the parallax-shifted position is outside the view
            // with a 1024-unit margin, using the offset cached by the first sprite part's last
            // Draw.
            if (!m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 1024))
                return;

            Vector2 parallaxOffset = Vector2.Zero;

            if (!NoParallax)
            {
                parallaxOffset = this.SceneManager.Camera.GetParallaxOffset(Position, Layer);
            }

            // A new cue starts only when none exists or the last one finished; the emitter is
            // placed 50 units off the plane and is not moved while a cue plays.
            if (m_Cue == null || !m_Cue.IsPlaying)
            {
                m_Cue = Audio.PlaySound("gears", m_Position + parallaxOffset);

                audioEmitter.Position = new Vector3(m_Position + parallaxOffset, 50);
                m_Cue.Apply3D(Audio.Listener, audioEmitter);
            }

            // The angle changes per update, not per second, and is then passed through
            // Globals.NormalizeAngle.
            m_SpriteParts[0].m_Angle += m_SpinSpeed;
            m_SpriteParts[0].m_Angle = Globals.NormalizeAngle(m_SpriteParts[0].m_Angle);
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();
        }
    }
}
