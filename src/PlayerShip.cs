/*
 * Drives the player's ship. Init sets movement speeds, drag, a 32-radius circle collider in the
 * player group and a square shadow caster. Each Update feeds position and velocity to the audio
 * listener, steers the camera tilt, runs base Ship logic, and reads input while the ship is
 * player-controlled. It then reacts to collider contacts with terrain shake and rumble, smash
 * damage, projectile knockback with a short drag boost, and destruction on death tiles.
 * UpdateColliderPositions keeps the collider and shadow square on the ship, and Restore respawns
 * it at the last checkpoint through a Spawner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    public class PlayerShip : Ship
    {
        private List<ShadowCaster> m_ShadowCasters;

        private bool m_UnderPlayerControl;

        /// <summary>
        /// m_TempDrag and m_TempDragTimer hold a short drag boost after a projectile hit;
        /// m_StandardDrag keeps the drag to restore when the timer runs out.
        /// </summary>
        private float m_TempDrag;
        private float m_TempDragTimer;
        private Vector2 m_StandardDrag;

        [XmlIgnore]
        public CameraOffset m_CameraOffsetType;

        [XmlIgnore]
        public bool m_FinishedDemo;

        [XmlIgnore]
        public List<ShadowCaster> ShadowCasters
        {
            get { return m_ShadowCasters; }
        }

        [XmlIgnore]
        public bool UnderPlayerControl
        {
            get { return m_UnderPlayerControl; }
            set { m_UnderPlayerControl = value; }
        }

        public PlayerShip(PlayerIndex player) : base(player)
        {
            m_GunDirection = new Vector2(0, 1);
            // The gun starts along +Y at an angle of pi/2, which is what HandleInput produces for
            // a zero aim offset with the ship unrotated.
            m_GunAngle = MathHelper.PiOver2;
        }

        public override bool Init()
        {
            base.Init();

            m_Active = true;
            m_xSpeed = 1450f;
            m_ySpeed = 1450f;
            m_Drag = new Vector2(5);
            m_AngleVelocityFactor = 0.001f;

            CircleCollider playerCollider = new CircleCollider();
            playerCollider.Radius = 32;
            playerCollider.Center = Position;
            playerCollider.GroupID = CollisionGroup.PLAYER;
            playerCollider.Mass = 10;
            m_Colliders.Add(playerCollider);

            // Shadow casters
            m_ShadowCasters = new List<ShadowCaster>();
            ShadowCaster shadowCaster = new ShadowCaster();
            shadowCaster.Init();
            shadowCaster.AddNode(new Vector2(-20, -20));
            shadowCaster.AddNode(new Vector2(-20, 20));
            shadowCaster.AddNode(new Vector2(20, 20));
            shadowCaster.AddNode(new Vector2(20, -20));
            m_ShadowCasters.Add(shadowCaster);

            return true;
        }

        /// <summary>
        /// Scratch vectors that hand the 2D position and velocity, with Z left at zero, to the 3D
        /// audio listener.
        /// </summary>
        private Vector3 posThree = new Vector3();
		private Vector3 velThree = new Vector3();
		
        public override void Update(GameTime gameTime)
        {

			posThree.X = Position.X;
			posThree.Y = Position.Y;
			
			Audio.Listener.Position = posThree;
			
			velThree.X = Velocity.X;
			velThree.Y = Velocity.Y;
			Audio.Listener.Velocity = velThree;
			
            // With no horizontal acceleration the camera tilts against the ship angle at 7.5
            // percent, so an angle of 0.4 gives a target rotation of -0.03; otherwise it levels
            // out to 0.
            if (m_Acceleration.X == 0)
            {
                m_SceneManager.Camera.SetTargetRotation(-m_Angle * 0.075f);
            }
            else
            {
                m_SceneManager.Camera.SetTargetRotation(0);
            }

            // Counts down the drag boost set on a projectile hit and restores the saved drag when
            // it expires.
            if (m_TempDragTimer > 0)
            {
                m_TempDragTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_TempDragTimer <= 0)
                    m_Drag = m_StandardDrag;
            }

            base.Update(gameTime);

            // The collider is enabled only while the ship is player-controlled and alive, so a
            // ship not under player control takes no collisions.
            if (UnderPlayerControl)
            {
                if(m_Alive)
                    m_Colliders[0].Active = true;
                HandleInput(gameTime);
            }
            else
            {
                m_Colliders[0].Active = false;
            }

            if (m_Colliders[0].IsColliding)
            {
                if (m_Colliders[0].LastCollisionGroup == CollisionGroup.TERRAIN)
                {
                    // Shake strength and rumble both scale with the magnitude of the accumulated
                    // collision response, so harder impacts shake more.
                    m_SceneManager.Camera.Shake(0.25f, 2.0f * m_Colliders[0].ResponseAccumulator.Magnitude);
                    RumbleManager.AddRumbleEvent("terrain_crash", new RumbleEvent(m_Colliders[0].ResponseAccumulator.Magnitude * 0.35f, 0.0f, 0.0f, 0.0f, 0.1f, PlayerIndex));
                }

                // Smash
                if (m_Smashable)
                {
                    Damage(100);
                }

                for (int i = 0; i < m_SceneManager.m_Projectiles.Count; i++)
                {
                    if (m_Colliders[0].IsCollidingWith(m_SceneManager.m_Projectiles[i].m_Colliders[0].ColliderID))
                    {
                        // Pushes the ship opposite the response direction and applies the
                        // projectile's damage; the loop stops at the first matching projectile, so
                        // one hit is applied per frame.
                        m_Acceleration -= m_Colliders[0].ResponseAccumulator.Direction * 25000;

                        Damage(m_SceneManager.m_Projectiles[i].Damage);

                        // Saves the current drag only when no boost is running; otherwise the
                        // boosted value 15 would be stored as the standard drag and never undone.
                        if (m_TempDragTimer <= 0)
                        {
                            m_TempDrag = 15;
                            m_TempDragTimer = 0.25f;

                            m_StandardDrag = m_Drag;
                            m_Drag = new Vector2(m_TempDrag);
                        }
                        break;
                    }
                }
            }

            // Touch a death tile
            if (m_Alive && m_Colliders[0].IsColliding && m_Colliders[0].LastCollisionTag == 99)
            {
                // Clearing the tag stops the same contact from triggering Destruct again on a
                // later frame.
                m_Colliders[0].LastCollisionTag = -1;
                Destruct();
            }
        }

        private void HandleInput(GameTime gameTime)
        {
            float timeSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            PlayerIndex playerIndex;

            // While dead, input only waits for A or a left click to respawn.
            if (!Alive)
            {
                if (InputHandler.IsNewButtonPress(Buttons.A, PlayerIndex, out playerIndex) ||
                        InputHandler.IsLeftClick())
                    Restore();
                return;
            }

            m_Acceleration.X += m_xSpeed * GamePad.GetState(controllingPlayer).ThumbSticks.Left.X;
            // Stick up reads as positive Y, so it is negated to accelerate toward negative Y, the
            // same direction the W key uses.
            m_Acceleration.Y += m_ySpeed * -(GamePad.GetState(controllingPlayer).ThumbSticks.Left.Y);

            Vector2 thumb = GamePad.GetState(controllingPlayer).ThumbSticks.Right;
            if (Globals.PC_CONTROLS)
            {
                if (InputHandler.IsKeyDown(Keys.A))
                    m_Acceleration.X -= m_xSpeed;
                if (InputHandler.IsKeyDown(Keys.D))
                    m_Acceleration.X += m_xSpeed;
                if (InputHandler.IsKeyDown(Keys.W))
                    m_Acceleration.Y -= m_ySpeed;
                if (InputHandler.IsKeyDown(Keys.S))
                    m_Acceleration.Y += m_ySpeed;

                // Mouse aim is the vector from the gun point (sprite part 2's offset plus 16 units
                // along the gun direction) to the mouse in world space, with Y flipped to match
                // the stick convention.
                thumb = m_SceneManager.Camera.ScreenToWorld(InputHandler.MousePosition()) - (Position + (m_SpriteParts[2].m_Offset + 16f * m_GunDirection));
                thumb.Y *= -1;
            }

            // Set the gun direction
            if (thumb.X != 0 || thumb.Y != 0)
            {
                thumb.Normalize();
                // The offset is measured from straight down in stick terms. Thumb (0,-1) gives 0,
                // so with m_Angle 0 the gun points along (0,1). Thumb (1,0) gives -pi/2, which is
                // clamped to -72 degrees, about -1.257 rad.
                float crossOffset = (float)Math.Atan2(-thumb.X, -thumb.Y);
                float maxOffset = 72f / 360 * 2 * MathHelper.Pi;
                crossOffset = Math.Max(crossOffset, -maxOffset);
                crossOffset = Math.Min(crossOffset, maxOffset);
                m_GunDirection.X = (float)Math.Cos(crossOffset + m_Angle + MathHelper.PiOver2);
                m_GunDirection.Y = (float)Math.Sin(crossOffset + m_Angle + MathHelper.PiOver2);
                m_GunAngle = crossOffset;
            }

            if (m_ReloadTimer <= 0)
            {
                // The gamepad fires when the right stick is pushed past 0.2, and the PC fires
                // while the left button is held; both wait for the reload timer to reach zero.
                if ((!Globals.PC_CONTROLS && GamePad.GetState(controllingPlayer).ThumbSticks.Right.Length() > 0.2f) || (Globals.PC_CONTROLS && InputHandler.IsLeftDown()))
                    Fire();
            }
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();
            if (m_Alive)
            {
            (m_Colliders[0] as CircleCollider).Center = Position;
            m_ShadowCasters[0].Position = Position;
            // Rotates the shadow square's corners with the ship. Radius 28.28 is the corner
            // distance of a square with 20-unit half-size, so at angle 0 and scale 1, node 0 at
            // 225 degrees lands at about (-20,-20).
            m_ShadowCasters[0].Nodes[0] = 28.28f * new Vector2((float)Math.Cos(225f / 360 * 2 * Math.PI + m_Angle), (float)Math.Sin(225f / 360 * 2 * Math.PI + m_Angle)) * m_Scale;
            m_ShadowCasters[0].Nodes[1] = 28.28f * new Vector2((float)Math.Cos(315f / 360 * 2 * Math.PI + m_Angle), (float)Math.Sin(315f / 360 * 2 * Math.PI + m_Angle)) * m_Scale;
            m_ShadowCasters[0].Nodes[2] = 28.28f * new Vector2((float)Math.Cos(45f / 360 * 2 * Math.PI + m_Angle), (float)Math.Sin(45f / 360 * 2 * Math.PI + m_Angle)) * m_Scale;
            m_ShadowCasters[0].Nodes[3] = 28.28f * new Vector2((float)Math.Cos(135f / 360 * 2 * Math.PI + m_Angle), (float)Math.Sin(135f / 360 * 2 * Math.PI + m_Angle)) * m_Scale;
        }
        }

        public override void Destruct()
        {
            base.Destruct();

            for (int i = 0; i < m_ShadowCasters.Count; i++)
            {
                m_ShadowCasters[i].Active = false;
            }
        }

        public override void Restore()
        {
            base.Restore();

            // Instantly spawn the player back at their checkpoint
            Spawner spawner = new Spawner(false, false);
            spawner.Position = LastCheckpoint;
            spawner.playerShip = this;
            spawner.Init();
            m_SceneManager.AddSceneObject(spawner);
        }
    }
}
