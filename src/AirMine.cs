/*
 * Builds and simulates an enemy mine tethered by a chain of nine masses and eight springs, whose
 * first mass stays anchored where the mine started. Init lays the masses out in a column and adds
 * one body sprite, then one link sprite and one stretched chain sprite per spring, so sprite
 * indices follow spring order. Each visible Update pins the last mass to the mine, relaxes springs
 * and masses eight times, moves the mine back onto that mass and re-aims every sprite along its
 * spring. Contact with the player or a projectile leads through Damage or Destruct, which hides
 * the body, spawns an explosion and reverses the mine's steady pull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace RotorGame
{
    public class AirMine : SceneObject
    {
        /*-----
        Members
        -----*/
        protected float m_Health;
        /// <summary>
        /// False after Destruct; Update then switches to the stronger opposite pull and stops
        /// reacting to collisions.
        /// </summary>
        protected bool m_Alive;

        /// <summary>
        /// Spring i joins m_Masses[i] to m_Masses[i + 1], so springs run in order from the anchor
        /// to the mine.
        /// </summary>
        protected List<Spring> m_Springs;
        protected List<Mass> m_Masses;

        /// <summary>
        /// True while the mine was in view on the previous Update; culling clears it, so the next
        /// visible tick gives the chain a fresh random sideways nudge.
        /// </summary>
        bool updatedLastTick = false;



        /*----------
        Properties
        ----------*/
        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            // Destruct hands this manager to the Explosion it creates; XmlIgnore keeps it out of
            // XML serialization.
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }




        /*------------
        Member Methods
        ------------*/
        public AirMine()
        {
        }

        public override bool Init()
        {
            base.Init();
            
            m_Active = true;
       

            m_Alive = true;
            m_Health = 100.0f;
            SaveSpriteParts = false;
            m_Drag = Vector2.Zero;
            m_Bouncy = true;


            // This is collider index 0, the only one added here; Update, Destruct and
            // UpdateColliderPositions all address it by that index.
            CircleCollider col = new CircleCollider();
            col.Radius = 32f;
            col.Center = Position;
            col.GroupID = CollisionGroup.ENEMY;
            col.m_Disregard.Add(CollisionGroup.TERRAIN);
            col.Tag = 99;
            m_Colliders.Add(col);

            // Part 0 is the mine body; parts 1 to 8 become links and 9 to 16 chain pieces, one of
            // each per spring.
            SpritePart part = new SpritePart("airMine", this);
            part.m_Origin = new Vector2(32, 32);
            m_SpriteParts.Add(part);


            m_Springs = new List<Spring>();
            m_Masses = new List<Mass>();
            int numSegments = 8;
            int segmentLength = 35;

            // Nine masses, one more than the segment count, spaced 35 units toward negative Y with
            // up to one unit of random sideways jitter; mass 3, for example, starts at Position +
            // (jitter, -105).
            for (int i = 0; i < numSegments + 1; ++i)
            {
                Mass mass = new Mass();
                mass.Position = Position + new Vector2(Globals.RandFloatRange(-1, 1), -i * segmentLength);

                m_Masses.Add(mass);
            }
            for (int i = 0; i < numSegments; ++i)
            {
                Spring spring = new Spring(segmentLength, segmentLength, segmentLength, 1);
                spring.StartNode = m_Masses[i];
                spring.EndNode = m_Masses[i + 1];

                m_Springs.Add(spring);
            }
            // Only the first mass is anchored; Update drags the last one to the mine, so the chain
            // hangs between the two.
            m_Masses[0].IsAnchor = true;


            for (int i = 0; i < m_Springs.Count; ++i)
            {
                // Each link picks link01 or link02 at random, so the chain mixes the two sprites.
                if (Globals.RandIntRange(0, 10) < 5)
                {
                    part = new SpritePart("link01", this);
                }
                else
                {
                    part = new SpritePart("link02", this);
                }
                part.m_Origin = new Vector2(5, 5);
                part.m_Angle = 0;
                m_SpriteParts.Add(part);
            }

            for (int i = 0; i < m_Springs.Count; ++i)
            {
                part = new SpritePart("chain", this);
                part.m_Origin = new Vector2(2, 0);
                part.m_Angle = 0;
                // Chain pieces sit slightly off the link layer; Update stretches them in Y to each
                // spring's current length.
                part.m_LayerAdjust = 0.01f;
                m_SpriteParts.Add(part);
            }

            return true;
        }
        public override void Update(GameTime gameTime)
        {
            //if culled, return
            if (!m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 512))
            {
                // Pending forces on the masses are dropped while culled, and clearing the flag
                // triggers a new nudge on return.
                updatedLastTick = false;
                for (int i = 0; i < m_Masses.Count; ++i)
                {
                    m_Masses[i].m_Forces = Vector2.Zero;
                }

                return;
            }
            

            base.Update(gameTime);


            if (!updatedLastTick)
            {
                for (int i = 0; i < m_Masses.Count; ++i)
                {
                    m_Masses[i].ApplyForce(new Vector2(Globals.RandFloatRange(-2, 2), 0));
                }
                updatedLastTick = true;
            }



            // While alive the mine is pulled gently toward negative Y, the side the chain was laid
            // out on; once destroyed a stronger pull toward the anchor side takes over.
            if (m_Alive)
            {
                m_Acceleration.Y -= 4;
            }
            else
            {
                m_Acceleration.Y += 36;
            }

            // ik effector
            m_Masses[m_Masses.Count - 1].Position = Position;
            // The end mass leads the mine by one velocity step before the springs relax.
            m_Masses[m_Masses.Count - 1].Position += m_Velocity;


            // Eight relaxation passes per frame; the springs are updated from the mine end back to
            // the anchor before all masses integrate.
            for (int i = 0; i < 8; ++i)
            {
                for (int s = m_Springs.Count - 1; s > -1; --s)
                {
                    m_Springs[s].Update(gameTime);
                }
                for (int m = 0; m < m_Masses.Count; ++m)
                {
                    m_Masses[m].Update(gameTime);
                }
            }

            // The mine is pulled toward wherever the relaxed chain left its end mass, scaled by 5;
            // an end mass 4 units along +Y adds 20 to the Y acceleration. Position is then snapped
            // onto that mass.
            m_Acceleration += 5f * (m_Masses[m_Masses.Count - 1].Position - Position);
            Position = m_Masses[m_Masses.Count - 1].Position;


            // Only a live mine reacts. Touching the player destroys it outright; otherwise the
            // first projectile whose collider is in contact deals its damage, so at most one
            // projectile counts per tick.
            if(m_Alive && m_Colliders[0].IsColliding)
            {
                if (m_Colliders[0].LastCollisionGroup == CollisionGroup.PLAYER)
                {
                    Destruct();
                }
                else
                {
                    for (int i = 0; i < m_SceneManager.m_Projectiles.Count; ++i)
                    {
                        if (m_Colliders[0].IsCollidingWith(m_SceneManager.m_Projectiles[i].m_Colliders[0].ColliderID))
                        {
                            Damage(m_SceneManager.m_Projectiles[i].Damage);
                            break;
                        }
                    }
                }
            }

            // Each spring's link and chain sprites turn along the spring, a quarter turn less than
            // the Atan2 angle, and sit at the spring's start mass relative to the mine.
            for (int i = 0; i < m_Springs.Count; ++i)
            {
                Vector2 direction = m_Springs[i].EndNode.Position - m_Springs[i].StartNode.Position;

                direction.Normalize();
                float ang = (float)Math.Atan2(direction.Y, direction.X);


                m_SpriteParts[i + 1].m_Angle = ang - MathHelper.PiOver2;
                m_SpriteParts[i + 1].m_Offset = m_Springs[i].StartNode.Position - Position;
                m_SpriteParts[i + 1 + m_Springs.Count].m_Angle = ang - MathHelper.PiOver2;
                m_SpriteParts[i + 1 + m_Springs.Count].m_Offset = m_Springs[i].StartNode.Position - Position;
                // 35 is the rest segment length, so a spring stretched to 42 gives a chain Y scale
                // of 1.2.
                m_SpriteParts[i + 1 + m_Springs.Count].m_Scale.Y = Vector2.Distance(m_Springs[i].StartNode.Position, m_Springs[i].EndNode.Position) / 35f;
            }

            // The last spring ends on the mass just copied into Position, so this offset is zero;
            // the body faces half a turn away from the last chain sprite.
            m_SpriteParts[0].m_Offset = m_Springs[m_Springs.Count - 1].EndNode.Position - Position;
            m_SpriteParts[0].m_Angle = m_SpriteParts[m_SpriteParts.Count - 1].m_Angle - MathHelper.Pi;

        }
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }
        public override void UpdateColliderPositions()
        {
            // Keeps the circle centered on the mine after the base update.
            base.UpdateColliderPositions();
            ((CircleCollider)m_Colliders[0]).Center = Position;
        }
        public void Damage(float amount)
        {
            // Destruct runs once, when health first reaches zero.
            if (m_Health <= 0)
                return;

            m_Health -= amount;

            // Health 100 hit by 30 four times drops to 70, 40, 10 and -20, destroying the mine on
            // the fourth hit.
            if (m_Health <= 0)
                Destruct();
        }
        public void Destruct()
        {
            // The body is hidden with a fully transparent tint and its collider disabled rather
            // than removed, so the chain keeps simulating.
            m_SpriteParts[0].m_Tint = new Color(0, 0, 0, 0);
            m_Colliders[0].Active = false;
            m_Alive = false;

            SpriteSheet sp = new SpriteSheet("splode", 128, 128, null);
            sp.m_Origin = new Vector2(64);
            sp.m_Angle = Globals.RandFloatRange(0, MathHelper.TwoPi);
            sp.m_Scale = new Vector2(1.25f);
            List<int> frames = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            // Eleven frames, stopped when they finish.
            sp.AddAnimation("explode", frames.ToArray(), 24, OnFinishAnimation.Stop, true);


            PointLight pl = new PointLight();
            pl.Position = Position;
            // The radius scales with the sprite scale vector's length: (1.25, 1.25) has length
            // about 1.77, giving about 212.
            pl.Radius = 120f * sp.m_Scale.Length();
            pl.Color = Color.Yellow;
            pl.Brightness = 0.6f;




            Explosion ex = new Explosion(Position, pl, sp, m_SceneManager, m_CollisionManager, 10);

            m_SceneManager.m_Explosions.Add(ex);
            ex.Trigger();

            // A final random sideways kick of up to 1000 either way plus 250 along +Y, on top of
            // the dead pull applied in Update.
            m_Acceleration += new Vector2(Globals.RandFloatRange(-1000, 1000), 250);
        }
    }
}
