/*
 * Runs a fixed enemy gun whose barrel pivots at a point 115 units along the body's up axis. Init
 * builds one circle collider there and adds sprite parts in order: barrel, muzzle smoke, body,
 * smoke emitter. Update, Fire and Destruct index m_SpriteParts by that order. While the turret is
 * near the camera and alive, Update counts down the reload and fires when the target is within 768
 * units and inside the barrel's arc. It also swings the barrel toward Target. Projectile hits pass
 * through Damage, and Destruct then spawns explosions and flips m_Alive. After that, Update only
 * puffs smoke.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RotorGame
{
    public class GunTurret : SceneObject
    {
        #region Fields

        /// <summary>
        /// Turn rate of the barrel in radians per second.
        /// </summary>
        protected float m_BarrelSpeed;
        /// <summary>
        /// Barrel angle relative to the body; Init starts it at π.
        /// </summary>
        protected float m_GunAngle;
        /// <summary>
        /// Unit firing direction in world space, derived from m_GunAngle plus the body angle.
        /// </summary>
        protected Vector2 m_GunDirection;
        protected float m_ReloadTime;
        protected float m_ReloadTimer;
        protected Vector2 m_Target;
        protected float m_FireSpeed;
        protected float m_Health;
        protected bool m_Alive;
        /// <summary>
        /// Set while the clamped aim differs from the true aim. Fire is suppressed while it is set.
        /// </summary>
        protected bool m_OutOfRange;

        /// <summary>
        /// Counts Update calls rather than seconds, so the dead turret's smoke rate follows the
        /// frame rate.
        /// </summary>
        private int emitterCounter = 0;

        private CollisionManager m_CollisionManager;
        private Cue m_GunCue;

        /// <summary>
        /// World-space unit vector pointing from the body toward the barrel pivot.
        /// </summary>
        private Vector2 m_UpAxis;

        #endregion

        #region Properties

        public Vector2 Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        #endregion
        #region Constructor

        public GunTurret()
            :base()
        {
        }

        #endregion
        #region Public Methods

        public override bool Init()
        {
            base.Init();
            m_Active = true;
            m_Alive = true;
            m_Health = 100;
            SaveSpriteParts = false;
            Immovable = true;
            m_BarrelSpeed = 1.25f;
            m_GunAngle = MathHelper.Pi;
            m_GunDirection = new Vector2(0, -1);
            m_ReloadTime = 0.5f;
            m_ReloadTimer = 0;
            m_FireSpeed = 420f;

            CircleCollider c = new CircleCollider();
            c.Radius = 20;
            // Uses Position minus (0,115), the pivot for an unrotated body.
            // UpdateColliderPositions later recomputes it with the body angle.
            c.Center = Position - new Vector2(0,115f);
            c.GroupID = CollisionGroup.ENEMY;
            c.m_Disregard.Add(CollisionGroup.TERRAIN);

            m_Colliders.Add(c);

            SpriteSheet gunBarrel = new SpriteSheet("gunBarrel", 11, 16, this);
            gunBarrel.m_Origin = new Vector2(5.5f, -13f);
            // Places the barrel at the pivot using the body angle at Init time. For angle 0 this
            // is (0,-115).
            gunBarrel.m_Offset = -115 * new Vector2((float)Math.Cos(m_Angle + Math.PI * 0.5f), (float)Math.Sin(m_Angle + Math.PI * 0.5f));
            gunBarrel.m_DynamicAngle = false;
            gunBarrel.m_Angle = MathHelper.Pi;
            gunBarrel.m_LayerAdjust = 0.01f;
            gunBarrel.AddAnimation("fire", new int[]{
                0,1,2,3,4
            }, 15, OnFinishAnimation.Stop, true);
            gunBarrel.PlayAnimation("fire", true);
            // Starting on the last frame of the non-looping animation makes the barrel rest in its
            // idle pose until Fire replays it.
            gunBarrel.CurrentAnimation.CurrentFrameIndex = 4;
            m_SpriteParts.Add(gunBarrel);

            SpriteSheet smoke = new SpriteSheet("smokeEffect", 64, 64, this);
            smoke.m_Origin = new Vector2(56, 30f);
            smoke.m_Offset = new Vector2(0, -70f);
            smoke.m_Angle = 0;
            smoke.m_LayerAdjust = 0.032f/2f;
            smoke.AddAnimation("fire", new int[]{0,1,2,3,4,5,6,7,8}, 24, OnFinishAnimation.Stop, true);
            smoke.m_DynamicAngle = false;
            smoke.m_Scale = new Vector2(0.75f);
            m_SpriteParts.Add(smoke);

            SpritePart p = new SpritePart("gunBody", this);
            p.m_Origin = new Vector2(30, 138);
            p.m_Offset = Vector2.Zero;
            m_SpriteParts.Add(p);

            Emitter e = new Emitter(new string[]{"smoke"}, false, 32, 32, false, this);
            e.m_Offset = -115 * new Vector2((float)Math.Cos(m_Angle + Math.PI * 0.5f), (float)Math.Sin(m_Angle + Math.PI * 0.5f));
            e.NewType("smoke", new int[0], false);
            e.SetMotion("smoke", MathHelper.Pi * 1.5f, 128f, 3, 0f, 0.1f, 32f, 0f, 0.05f, false);
            e.SetAlpha("smoke", 1f, 0f);
            e.SetColor("smoke", Color.White, Color.White);
            e.SetScale("smoke", 0.5f, 1.5f);
            e.m_LayerAdjust = 0.04f;
            m_SpriteParts.Add(e);

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Off-screen turrets skip everything below, including reload countdown, aiming and
            // projectile damage.
            if (!m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 512))
            {
                return;
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (m_Alive)
            {
                // A frame that decrements the timer never fires, so shots are at least 0.5 s plus
                // one frame apart.
                if (m_ReloadTimer > 0)
                {
                    m_ReloadTimer -= elapsed;
                    m_ReloadTimer = Math.Max(0, m_ReloadTimer);
                }
                else if (Vector2.Distance(m_Target, m_Position) < 768)
                {
                    // m_OutOfRange is recomputed further down, so this uses the previous frame's
                    // aim test.
                    if (!m_OutOfRange)
                    {
                        Fire();
                    }
                }

                // Adding 3π/2 to the body angle gives (0,-1) at angle 0. This is screen-up with Y
                // pointing down.
                m_UpAxis.X = (float)Math.Cos(MathHelper.PiOver2 * 3f + m_Angle);
                m_UpAxis.Y = (float)Math.Sin(MathHelper.PiOver2 * 3f + m_Angle);

                Vector2 diff = Target - (m_Position + m_UpAxis * 115f);

                if (diff.X != 0 || diff.Y != 0)
                {
                    diff.Normalize();
                    // Because m_GunDirection is (-sin(g+a), cos(g+a)), which points at angle
                    // g+a+π/2, subtracting π/2 and the body angle gives the barrel angle g that
                    // would point along diff.
                    float aimAngle = (float)Math.Atan2(diff.Y, diff.X) - MathHelper.PiOver2;
                    aimAngle -= m_Angle;

                    aimAngle = Globals.NormalizeAngle(aimAngle);

                    // The allowed arc is 0.4π (72°) either side of π, the straight-up barrel angle
                    // set by Init. Both limits pass through the same normalization as aimAngle so
                    // all three are compared in one range.
                    float minAngle = MathHelper.Pi * 0.6f;
                    float maxAngle = MathHelper.Pi * 1.4f;

                    minAngle = Globals.NormalizeAngle(minAngle);
                    maxAngle = Globals.NormalizeAngle(maxAngle);

                    m_OutOfRange = true;

                    if (aimAngle > minAngle && aimAngle < maxAngle)
                    {
                        m_OutOfRange = false;
                    }

                    // Only the target is clamped; m_GunAngle itself is never clamped. When it
                    // matches the target exactly, the else branch still steps it.
                    aimAngle = Math.Min(aimAngle, maxAngle);
                    aimAngle = Math.Max(aimAngle, minAngle);


                    // The barrel always moves a full step of 1.25 × elapsed. At 60 fps that is
                    // about 0.021 rad, so it settles by alternating one step either side of the
                    // aim.
                    if (aimAngle < m_GunAngle)
                    {
                        m_GunAngle -= m_BarrelSpeed * elapsed;
                    }
                    else
                    {
                        m_GunAngle += m_BarrelSpeed * elapsed;
                    }

                    m_GunDirection.X = -(float)Math.Sin(m_GunAngle + m_Angle);
                    m_GunDirection.Y = (float)Math.Cos(m_GunAngle + m_Angle);
                }

                m_SpriteParts[0].m_Angle = m_GunAngle;
                // The smoke sprite is turned a quarter turn from the barrel. It sits 24 units past
                // the pivot along the firing direction, ahead of the 16-unit muzzle used by Fire.
                m_SpriteParts[1].m_Angle = m_GunAngle - MathHelper.PiOver2;
                m_SpriteParts[1].m_Offset = 115 * m_UpAxis + m_GunDirection * 24;
            }
            else
            {
                emitterCounter++;

                // The emitter fires on every 13th Update call. Each puff is told to steer around
                // the current target.
                if (emitterCounter > 12)
                {
                    (m_SpriteParts[3] as Emitter).Emit("smoke", false);
                    (m_SpriteParts[3] as Emitter).SetAvoidPoint("smoke", m_Target);
                    emitterCounter = 0;
                }
            }

            // This check runs even when the turret is dead; Damage then returns early. The break
            // applies at most one projectile's damage per frame.
            if (m_Colliders[0].IsColliding)
            {
                for (int i = 0; i < m_SceneManager.m_Projectiles.Count; i++)
                {
                    if (m_Colliders[0].IsCollidingWith(m_SceneManager.m_Projectiles[i].m_Colliders[0].ColliderID))
                    {
                        Damage(m_SceneManager.m_Projectiles[i].Damage);
                        break;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        protected void Fire()
        {
            // The bullet's velocity is 420 units/s along the barrel plus the turret's own
            // velocity.
            Projectile p = new Projectile(ProjectileType.Bullet, m_GunDirection * m_FireSpeed + m_Velocity,false,true);
            p.Init();

            Vector2 UpAxis = new Vector2((float)Math.Cos(1.5f * MathHelper.Pi + m_Angle), (float)Math.Sin(1.5f * MathHelper.Pi + m_Angle));

            // The muzzle sits at the pivot plus 16 units along the barrel. This is the same pivot
            // Update builds from the 3π/2 up axis.
            Vector2 offset = 115f * UpAxis + m_GunDirection * 16;

            p.Position = Position + offset;
            (m_SpriteParts[1] as SpriteSheet).PlayAnimation("fire", true);

            if (m_SceneManager != null)
            {
                m_SceneManager.AddSceneObject(p);
            }

            if (m_CollisionManager != null)
            {
                m_CollisionManager.AddSceneObject(p);
            }

            // Starts the 0.5 s countdown that Update drains before the next shot.
            m_ReloadTimer = m_ReloadTime;

            m_SceneManager.m_Projectiles.Add(p);
            (m_SpriteParts[0] as SpriteSheet).PlayAnimation("fire", true);

            // Any previous gunfire cue still playing is cut off, so rapid shots don't stack
            // sounds.
            if (m_GunCue != null)
            {
                if (m_GunCue.IsPlaying)
                {
                    m_GunCue.Stop(AudioStopOptions.Immediate);
                }
            }
            m_GunCue = Audio.PlaySound("gunfire", m_Position);
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();
            // This axis points opposite m_UpAxis, so subtracting 115 of it lands on the same
            // barrel pivot.
            Vector2 UpAxis = new Vector2((float)Math.Cos(MathHelper.PiOver2 + m_Angle), (float)Math.Sin(MathHelper.PiOver2 + m_Angle));
            (m_Colliders[0] as CircleCollider).Center = Position - 115f * UpAxis;
        }

        /// <summary>
        /// Example: with 100 health and hits of 30, health drops to 70, 40, 10 and then -20, and
        /// the fourth hit calls Destruct once. Later calls return early.
        /// </summary>
        public void Damage(float amount)
        {
            if (m_Health <= 0)
            {
                return;
            }

            m_Health -= amount;

            if (m_Health <= 0)
            {
                Destruct();
            }
        }

        public void Destruct()
        {
            // Fully transparent tint hides the barrel sprite.
            m_SpriteParts[0].m_Tint = new Color(0, 0, 0, 0);

            Vector2 UpAxis = new Vector2((float)Math.Cos(MathHelper.PiOver2 + m_Angle), (float)Math.Sin(MathHelper.PiOver2 + m_Angle));

            for (int i = 0; i < 4; i++)
            {
                SpriteSheet sheet = new SpriteSheet("splode", 128, 128, null);
                sheet.m_Origin = new Vector2(64);
                sheet.m_Offset = new Vector2(Globals.RandFloatRange(-16,16), Globals.RandFloatRange(-16,16));
                sheet.m_Angle = Globals.RandFloatRange(0, MathHelper.TwoPi);
                sheet.m_Scale = new Vector2(Globals.RandFloatRange(0.5f, 1.25f));
                    
                List<int> frames = new List<int>();
                frames.Add(0);
                frames.Add(1);
                frames.Add(2);
                frames.Add(3);
                frames.Add(4);
                frames.Add(5);
                frames.Add(6);
                frames.Add(7);
                frames.Add(8);
                frames.Add(9);
                frames.Add(10);

                // Prepends a random number of extra frame-0 copies. At 24 fps each copy delays
                // that explosion's visible frames by about 0.04 s, so the four blasts start out of
                // step.
                for (int j = 0, count = Globals.RandIntRange(0, 15); j < count; j++)
                {
                    frames.Insert(0, 0);
                }

                sheet.AddAnimation("explode", frames.ToArray(), 24, OnFinishAnimation.Stop, true);

                PointLight light = new PointLight();
                // UpAxis here points away from the barrel, so -64 places each blast 64 units from
                // Position toward the pivot.
                light.Position = Position + UpAxis * -64f;
                // The scale is uniform s, so its length is s√2. Scale 1 gives a radius of about
                // 170.
                light.Radius = 120 * sheet.m_Scale.Length();
                light.Color = Color.Yellow;
                light.Brightness = 0.6f;

                Explosion e = new Explosion(Position + UpAxis * -64f, light, sheet,m_SceneManager,null,0);
                m_SceneManager.m_Explosions.Add(e);
                e.Trigger();
            }
            m_Alive = false;
        }

        #endregion
    }
}
