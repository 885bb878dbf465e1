/*
 * A player-controlled helicopter scene object. Init builds its sprite parts in a fixed order (body
 * 0, rotor 1, gun barrel 2, smoke emitter 3), and Update, Fire and Destruct reach them by those
 * indices, so the order must be kept. Each frame Update keeps the rotor sound looping, counts down
 * the reload timer, and either animates and heals the living ship or drives its falling wreckage.
 * Damage lowers health and calls Destruct at zero, which hides the ship and flings three debris
 * objects until Restore puts it back at the last checkpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RotorGame
{
    public class Ship : SceneObject
    {
        // Properties
        public PlayerIndex PlayerIndex
        {
            // The controlling player is also passed to every rumble event this ship raises.
            get { return controllingPlayer; }
            set { controllingPlayer = value; }
        }
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }
        public bool Alive
        {
            get { return m_Alive; }
        }
        public bool Smashable
        {
            get { return m_Smashable; }
            set { m_Smashable = value; }
        }
        /// <summary>
        /// Kept out of XML serialization; Restore moves the ship to this position.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Vector2 LastCheckpoint
        {
            get { return m_LastCheckpoint; }
            set { m_LastCheckpoint = value; }
        }

        // Fields
        protected float m_xSpeed;
        protected float m_ySpeed;
        protected float m_AngleVelocityFactor;
        protected float m_GunAngle;
        protected float m_RotorSpeed;
        protected bool m_RotorDirectionToggle;
        protected Vector2 m_GunDirection;
        protected float m_ReloadTime;
        protected float m_ReloadTimer;
        protected float m_FireSpeed;
        protected float m_Health;
        protected float m_HealRate;
        /// <summary>
        /// Counts frames, not seconds: it paces smoke puffs while healing and while wrecked.
        /// </summary>
        protected int emitterCounter;
        protected bool m_Alive;
        protected bool m_Smashable;
        protected CollisionManager m_CollisionManager;
        protected List<SceneObject> m_DestructionParts;
        public Cue m_RotorCue;
        protected Cue m_GunCue;
        protected Vector2 m_LastCheckpoint;
        /// <summary>
        /// Multiplier on the rotor's flip speed; Sputter drops it to 0.5 and Update eases it back
        /// toward 1.
        /// </summary>
        protected float m_RotorSpeedMod;
        protected PlayerIndex controllingPlayer;

        public Ship(PlayerIndex controllingPlayer)
        {
            this.controllingPlayer = controllingPlayer;
        }
        public override bool Init()
        {
            // Initialize the ship's SOB variables
            m_Active = true;
            m_RotorSpeedMod = 1.0f;
            m_Alive = true;
            m_FireSpeed = 420.0f;
            m_xSpeed = 1.0f;
            m_ySpeed = 1.0f;
            m_Drag = new Vector2(0.95f);
            m_AngleVelocityFactor = 1.0f;
            m_RotorSpeed = 18.0f;
            m_RotorDirectionToggle = false;
            m_ReloadTime = 0.25f;
            m_ReloadTimer = 0.0f;
            m_Bouncy = true;
            m_Smashable = false;
            m_DestructionParts = new List<SceneObject>();
            m_NoParallax = true;

            // Create sprite parts for each sprite we had in-game.
            var sp = new SpritePart("tempship", this);
            sp.m_Origin = new Vector2(40);

            m_SpriteParts.Add(sp);

            sp = new SpritePart("rotor", this);
            sp.m_Origin = new Vector2(45, 15);
            sp.m_Offset = new Vector2(0, -31);
            sp.m_DynamicAngle = true;
            m_SpriteParts.Add(sp);
           
            // Barrel sheet; the last frame is selected right after starting "fire" so the ship
            // spawns showing the barrel at rest instead of mid-shot.
            var shootSheet = new SpriteSheet("shipBarrel", 11, 16, this);
            shootSheet.m_Origin = new Vector2(5.5f, -13);
            shootSheet.m_Offset = new Vector2(0, 17);
            shootSheet.m_Angle = MathHelper.Pi;
            shootSheet.m_LayerAdjust = 0.01f;
            shootSheet.m_DynamicAngle = true;
            shootSheet.AddAnimation("fire", new int[] { 0, 1, 2, 3, 4 }, 15, OnFinishAnimation.Stop, true);
            shootSheet.PlayAnimation("fire", true);
            shootSheet.CurrentAnimation.CurrentFrameIndex = 4;
            m_SpriteParts.Add(shootSheet);

            // Index 3 in m_SpriteParts; Update casts that slot to Emitter for damage smoke.
            var emitter = new Emitter(new string[] { "smoke" }, false, 32, 32, false, this);
            emitter.m_Offset = Vector2.Zero;
            emitter.NewType("smoke", new int[0], false);
            emitter.SetMotion("smoke", MathHelper.Pi * 1.5f, 128.0f, 3.0f, 0.0f, 0.1f, 32.0f, 0.0f, 0.05f, false);
            emitter.SetAlpha("smoke", 1.0f, 0.0f);
            emitter.SetColor("smoke", Color.White, Color.White);
            emitter.SetScale("smoke", 0.5f, 1.5f);
            emitter.m_LayerAdjust = 0.04f;
            m_SpriteParts.Add(emitter);

            // The ship's health
            m_Health = 100.0f;
            m_HealRate = 5.0f;

            return base.Init();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The rotor loop is restarted whenever it has finished, but not once the ship is
            // marked for removal.
            if (m_RotorCue == null || (!m_RotorCue.IsPlaying && !ToBeRemoved))
            {
                m_RotorCue = Audio.PlaySound("rotor", Vector2.Zero);
            }

            // Pitch grows with horizontal speed: a velocity of 440 gives 0.01 * 100 = 1.0.
            m_RotorCue.SetVariable("EnginePitch", (0.01f * Math.Abs(m_Velocity.X/4.4f)));

            var time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The timer is clamped so it rests at exactly zero, not below.
            if (m_ReloadTimer > 0.0f)
            {
                m_ReloadTimer -= time;
                m_ReloadTimer = Math.Max(0.0f, m_ReloadTimer);
            }

            // Keeps 95% of the distance from 1 each frame: from 0.5 it goes to 0.525, then about
            // 0.549.
            m_RotorSpeedMod = MathHelper.Lerp(1.0f, m_RotorSpeedMod, 0.95f);

            if (m_Alive)
            {
                // The body tilts in proportion to horizontal velocity.
                m_Angle = m_AngleVelocityFactor * m_Velocity.X;
                m_SpriteParts[2].m_Angle = m_GunAngle;
                // The rotor "spins" by sweeping its X scale between 0 and 1 and reversing at each
                // bound; at speed 18 one sweep takes about 1/18 s, or twice that after Sputter.
                m_SpriteParts[1].m_Scale.X += time * (m_RotorDirectionToggle ? m_RotorSpeed : -m_RotorSpeed) * m_RotorSpeedMod;
                if ((m_RotorDirectionToggle && m_SpriteParts[1].m_Scale.X >= 1.0f) ||
                    (!m_RotorDirectionToggle && m_SpriteParts[1].m_Scale.X <= 0.0f))
                {
                    m_RotorDirectionToggle = !m_RotorDirectionToggle;
                }

                // Ship heal damage
                if (m_Health < 100.0f)
                {
                    m_Health += m_HealRate * time;
                    m_Health = Math.Min(100.0f, m_Health);

                    // A puff comes when the frame count passes current health, so lower health
                    // smokes more often: at 40 health, every 41 frames. No smoke is shown at 90 or
                    // above.
                    emitterCounter++;
                    if (emitterCounter > m_Health)
                    {
                        emitterCounter = 0;
                        if (m_Health < 90.0f)
                        {
                            // Above 10 units on either axis the smoke inherits half the ship's
                            // velocity so it trails the ship.
                            if (Math.Abs(m_Velocity.X) > 10.0f || Math.Abs(m_Velocity.Y) > 10.0f)
                            {
                                (m_SpriteParts[3] as Emitter).AddVelocity("smoke", m_Velocity * 0.5f);
                            }
                            else
                            {
                                (m_SpriteParts[3] as Emitter).AddVelocity("smoke", Vector2.Zero);
                            }
                            for (int i = 0; i < 3; i++)
                                (m_SpriteParts[3] as Emitter).Emit("smoke", false);
                        }
                    }
                }
            }
            else
            {
                // Wrecked: each debris part gains 550 of downward acceleration every frame and,
                // every third frame, emits smoke from its own emitter at index 1.
                emitterCounter++;
                for (int i = 0; i < m_DestructionParts.Count; i++)
                {
                    m_DestructionParts[i].Acceleration += new Vector2(0, 550.0f);
                    if (emitterCounter > 2)
                    {
                        (m_DestructionParts[i].m_SpriteParts[1] as Emitter).AddVelocity("smoke", m_DestructionParts[i].Velocity * 0.25f);
                        (m_DestructionParts[i].m_SpriteParts[1] as Emitter).Emit("smoke", false);
                    }
                }
                if (emitterCounter > 2)
                {
                    emitterCounter = 0;
                }
            }
        }

        /// <summary>
        /// Does nothing once the ship is destroyed; the reload timer is set here but not checked.
        /// </summary>
        protected void Fire()
        {
            if (!m_Alive)
                return;

            // Add the ship's x velocity to the projectile when it fires
            Vector2 extraPush = new Vector2(0.0f, 0.0f);
            // Ship speed is added only when the ship moves horizontally in the direction the gun
            // points, so firing backwards does not slow the bullet.
            if (((m_Velocity.X > 0.0f) && (m_GunDirection.X > 0.0f)) ||
                ((m_Velocity.X < 0.0f) && (m_GunDirection.X < 0.0f)))
            {
                extraPush.X += m_Velocity.X;
            }

            // Shoot in the direction we're pointing.
            var projectile = new Projectile(ProjectileType.Bullet, (m_GunDirection * m_FireSpeed) + extraPush, false, false);
            // The bullet leaves 16 units along the gun direction past the barrel offset.
            projectile.Init();
            projectile.Position = Position + m_SpriteParts[2].m_Offset + (m_GunDirection * 16.0f);

            if (m_SceneManager != null)
            {
                m_SceneManager.AddSceneObject(projectile);
            }
            if (m_CollisionManager != null)
            {
                m_CollisionManager.AddSceneObject(projectile);
            }

            // Reload restarts at 0.25 s after every shot.
            m_ReloadTimer = m_ReloadTime;

            // Add it to the list so it can be updated
            m_SceneManager.m_Projectiles.Add(projectile);

            // Play the shoot animation on the barrel.
            (m_SpriteParts[2] as SpriteSheet).PlayAnimation("fire", true);
            // A still-playing shot sound is cut off so rapid fire does not stack cues.
            if ((m_GunCue != null) && (m_GunCue.IsPlaying))
            {
                m_GunCue.Stop(AudioStopOptions.Immediate);
            }
            m_GunCue = Audio.PlaySound("gunfire", Vector2.Zero);

            RumbleManager.AddRumbleEvent("player_fire",
				new RumbleEvent(0.0f, 0.1f, 0.0f, 0.0f, 0.1f, player: controllingPlayer)
			);
        }

        /// <summary>
        /// Health may go below zero; further damage is ignored until Restore resets it, so Destruct
        /// is reached only once.
        /// </summary>
        public void Damage(float amount)
        {
            if (m_Health <= 0.0f) return;

            m_Health -= amount;
            RumbleManager.AddRumbleEvent("player_damage", new RumbleEvent(0.5f, 0, 0, 0, 0.1f, player: controllingPlayer));

            if (m_Health <= 0.0f)
            {
                Destruct();
            }
        }

        /// <summary>
        /// Guarded by m_Alive, so a second call plays no second explosion.
        /// </summary>
        public virtual void Destruct()
        {
            if (!m_Alive) return;
            Audio.PlaySound("ship_smash", Vector2.Zero);
            RumbleManager.AddRumbleEvent("player_explode", new RumbleEvent(1.0f, 0, 0, 0, 0.25f, player: controllingPlayer));

            m_Alive = false;
            // A 128-pixel explosion sheet centred on its middle, placed up to 16 units off the
            // ship at a random rotation.
            var splode = new SpriteSheet("splode", 128, 128, null);
            splode.m_Origin = new Vector2(64);
            splode.m_Offset = new Vector2(Globals.RandFloatRange(-16.0f, 16.0f),
                Globals.RandFloatRange(-16.0f, 16.0f));
            splode.m_Angle = Globals.RandFloatRange(0.0f, MathHelper.TwoPi);

            // Eleven frames, 0 to 10, played at 24 a second.
            List<int> defaultFrames = new List<int>();
            defaultFrames.Add(0);
            defaultFrames.Add(1);
            defaultFrames.Add(2);
            defaultFrames.Add(3);
            defaultFrames.Add(4);
            defaultFrames.Add(5);
            defaultFrames.Add(6);
            defaultFrames.Add(7);
            defaultFrames.Add(8);
            defaultFrames.Add(9);
            defaultFrames.Add(10);
            splode.AddAnimation("explode", defaultFrames.ToArray(), 24, OnFinishAnimation.Stop, true);
            var light = new PointLight();
            light.Position = Position;
            light.Radius = 120.0f * splode.m_Scale.Length();
            light.Color = Color.Yellow;
            light.Brightness = 0.6f;
            var explosion = new Explosion(Position, light, splode, m_SceneManager, null, 0.0f);
            m_SceneManager.m_Explosions.Add(explosion);
            explosion.Trigger();
            // The first collider is switched off so the wreck no longer collides.
            m_Colliders[0].Active = false;
            // Debris 0, 1 and 2 copy the body, rotor and barrel, and the matching ship parts are
            // hidden; the smoke emitter at index 3 stays visible.
            for (int i = 0; i < 3; i++)
            {
                var so = new SceneObject();
                so.Init();
                so.Active = true;
                SpritePart sp = new SpritePart();
                switch (i)
                {
                    case (0):
                        sp = new SpritePart("tempship", this);
                        sp.m_Origin = new Vector2(40);
                        break;
                    case (1):
                        sp = new SpritePart("rotor", this);
                        sp.m_Origin = new Vector2(40, 10);
                        break;
                    case (2):
                        sp = new SpriteSheet("gunBarrel", 11, 16, this);
                        break;
                }
                so.m_SpriteParts.Add(sp);
                so.m_SpriteParts[0].m_Offset = Vector2.Zero;
                so.Position = Position;
                // Each debris object gets its own emitter at index 1, which Update uses for wreck
                // smoke.
                var emitter = new Emitter(new string[] { "smoke" }, false, 32, 32, false, so);
                emitter.NewType("smoke", new int[0], false);
                emitter.SetMotion("smoke", MathHelper.Pi * 1.5f, 128.0f, 1.0f, 0.0f, 0.1f, 32.0f, 0.0f, 0.05f, false);
                emitter.SetAlpha("smoke", 1.0f, 0.0f);
                emitter.SetColor("smoke", Color.White, Color.White);
                emitter.SetScale("smoke", 0.5f, 1.5f);
                emitter.m_LayerAdjust = 0.04f;
                so.m_SpriteParts.Add(emitter);
                so.m_Cull = false;
                m_SceneManager.AddSceneObject(so);
                // A large random kick, 7500 to 15000 sideways and -13000 to -19500 vertically,
                // plus a small spin of 0.05 to 0.2.
                so.Acceleration += new Vector2(Globals.RandFloatRange(7500.0f, 15000.0f),
                    Globals.RandFloatRange(-13000.0f, -19500.0f));
                so.AngularVelocity = Globals.RandFloatRange(0.5f, 2.0f) * 0.1f;

                // The sideways push and the spin direction are each flipped when RandIntRange(0,
                // 10) returns below 5.
                if (Globals.RandIntRange(0, 10) < 5)
                    so.Acceleration *= new Vector2(-1, 1);
                if (Globals.RandIntRange(0, 10) < 5)
                    so.AngularVelocity *= -1;

                m_DestructionParts.Add(so);

                m_SpriteParts[i].m_Visible = false;
            }

            // Shakes the camera to go with the explosion.
            m_SceneManager.Camera.Shake(0.5f, 32.0f);
        }

        /// <summary>
        /// Marks all debris for removal before clearing the list, then revives the ship at
        /// LastCheckpoint with full health, its collider on and every part visible.
        /// </summary>
        public virtual void Restore()
        {
            for (int i = 0; i < m_DestructionParts.Count; i++)
            {
                m_DestructionParts[i].ToBeRemoved = true;
            }
            m_Health = 100.0f;
            m_DestructionParts.Clear();
            m_Alive = true;
            m_Colliders[0].Active = true;
            Position = LastCheckpoint;
            for (int i = 0; i < m_SpriteParts.Count; i++)
            {
                m_SpriteParts[i].m_Visible = true;
            }
        }

        /// <summary>
        /// Needs a rotor cue, so it only works after the first Update; Update overwrites the pitch
        /// next frame, while the halved rotor speed eases back over many frames.
        /// </summary>
        public void Sputter()
        {
            m_RotorCue.SetVariable("EnginePitch", 0.0f);
            m_RotorSpeedMod = 0.5f;
        }
    }

}
