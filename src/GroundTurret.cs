using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace RotorGame
{
    /// <summary>
    /// Enemy ground turrets that can fire at the player
    /// </summary>
    public class GroundTurret : SceneObject
    {
        // The player will be targeted for firing at
        protected PlayerShip m_Target;
        [XmlIgnore]
        public PlayerShip Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }

        // The barrel of the turret tracks itself towards its target
        protected float m_BarrelSpeed;              // How fast in radians/second can the gun turn
        protected float m_GunAngle;                 // The deviation from global forward in radians of the gun

        // The direction of the gun
        protected Vector2 m_GunDirection;
        
        // Variables governing the rate of gunfire
        protected float m_FireSpeed;                // The speed in pixels/second the projectile leaves the barrel
        protected float m_ReloadTime;               // How many seconds between firings of a projectile
        protected float m_ReloadTimer;              // Counter for how long until the turret can fire again

        // How much life the turret has left before its destroyed by the player
        protected float m_Health;

        // Is this turret alive?
        protected bool m_Alive;
        private CollisionManager m_CollisionManager;
        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        public GroundTurret()
            : base() { }

        public override bool Init()
        {
            base.Init();

            m_Active = true;
            m_Alive = true;

            m_Health = 100f;

            SaveSpriteParts = false;

            Immovable = true;

            // Gun positions relative to its start position as built on the level editor
            m_BarrelSpeed = 0.85f;                      // 1/second
            m_GunAngle = MathHelper.Pi * 5.0f / 4.0f;  // Left is 3*PI/4, with 90 degrees either way being object front and rear
            m_GunDirection = new Vector2(0, -1);        // Gun starts pointed straight up

            m_ReloadTime = 0.75f;                       // 3/4 of a second by default
            m_ReloadTimer = 0f;                         // Counter for ticking reload time
            m_FireSpeed = 400f;                         // 400 units/second speed of projectile when firing (on top of any speed the thing is already moving at)

            CircleCollider circle = new CircleCollider();
            circle.Radius = 40;
            circle.Center = Position - new Vector2(0, 46);
            circle.GroupID = CollisionGroup.ENEMY;
            circle.m_Disregard.Add(CollisionGroup.TERRAIN);
            m_Colliders.Add(circle);

            SpriteSheet part = new SpriteSheet("turretBarrel", 25, 36, this);
            part.m_Origin = new Vector2(12.5f, -7);
            part.m_Offset = new Vector2(0, -70);
            part.m_Angle = MathHelper.Pi;
            part.m_LayerAdjust = 0.01f;
            part.m_Scale = new Vector2(1.2f);     
            part.AddAnimation("fire", new int[] { 0, 0, 0, 1, 2, 3, 4 }, 15, OnFinishAnimation.Stop, true);
            part.m_DynamicAngle = true;
            part.PlayAnimation("fire", true);
            m_SpriteParts.Add(part);

            part = new SpriteSheet("smokeEffect", 64, 64, this);
            part.m_Origin = new Vector2(56, 30);
            part.m_Offset = new Vector2(0, -70);
            part.m_Angle = 0;
            part.m_LayerAdjust = 0.016f;
            part.AddAnimation("fire", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 24, OnFinishAnimation.Stop, true);
            part.m_DynamicAngle = false;

            m_SpriteParts.Add(part);

            SpritePart body = new SpritePart("turretBody", this);
            body.m_Origin = new Vector2(40, 91);
            m_SpriteParts.Add(body);

            Emitter emit = new Emitter(new string[] { "smoke" }, false, 32, 32, false, this);
            emit.m_Offset = -70 * new Vector2((float)Math.Cos(m_Angle + Math.PI / 2), (float)Math.Sin(m_Angle + Math.PI / 2));
            emit.NewType("smoke", new int[0], false);
            emit.SetMotion("smoke", MathHelper.Pi * 3.0f / 2.0f, 256f, 5f , 0f, 0.1f, 64f, 0f, 0.05f, false);
            emit.SetAlpha("smoke", 1f, 0f);
            emit.SetColor("smoke", Color.White, Color.White);
            emit.SetScale("smoke", 0.75f, 1.75f);
            emit.m_LayerAdjust = 0.02f;
            m_SpriteParts.Add(emit);

            return true;
        }

        int emitterCounter = 0;

        public override void Update(GameTime gameTime)
        {
            // Objects whose position, parallax included, lies outside the camera view plus a 512
            // margin skip all logic this frame, including reloading, aiming and taking damage.
            if (!(m_SceneManager.Camera.InFrustum(m_Position + m_SpriteParts[0].m_ParallaxOffsetCache, 512)))
                return;

            base.Update(gameTime);
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Only do stuff if the turret is alive
            if (m_Alive)
            {
                // Time in between firings
                if (m_ReloadTimer > 0)
                {
                    m_ReloadTimer -= elapsed;
                    m_ReloadTimer = Math.Max(0, m_ReloadTimer);
                }

                // Unit vector pointing "up" out of the turret body at its placed rotation (angle +
                // 3PI/2); 70 along it reaches the barrel pivot, and a further 42 along the gun
                // direction reaches the muzzle.
                Vector2 gunOffset = new Vector2((float)Math.Cos((3.0f * Math.PI / 2.0f + m_Angle)), (float)Math.Sin((3.0f * Math.PI / 2.0f + m_Angle)));

                // Calculate whether we can shoot at the player with a parabolic arc from the turret's end, at the current speed of the projectile
                float angle = CalculateTrajectory(Position + (gunOffset * 70) + m_GunDirection * 42, m_Target.Position, m_FireSpeed, 230f, false);

                // Zero is the "no solution" sentinel from CalculateTrajectory, so an exact launch
                // angle of zero also falls through to direct aiming.
                if (angle != 0f)
                {
                    // Set the gun's deviation to the turret's absolute deviation
                    angle -= m_Angle;

                    // Normalize to the range for the gun
                    float desiredAngle = Globals.NormalizeAngle(angle);

                    // Clamp between 198 and 342 degrees
                    float minAngle = MathHelper.Pi * 1.1f;
                    float maxAngle = MathHelper.Pi * 1.9f;

                    // Both limits are re-normalized so they are compared in the same range as
                    // desiredAngle; 1.1PI to 1.9PI is 198 to 342 degrees.
                    minAngle = Globals.NormalizeAngle(minAngle);
                    maxAngle = Globals.NormalizeAngle(maxAngle);

                    desiredAngle = Math.Min(desiredAngle, maxAngle);
                    desiredAngle = Math.Max(desiredAngle, minAngle);

                    // The barrel steps a fixed 0.85 rad/s toward the target with no snap, so once
                    // it reaches the target it alternates by one step each frame, e.g. about 0.014
                    // rad at 60 fps.
                    if (desiredAngle < m_GunAngle)
                    {
                        m_GunAngle -= m_BarrelSpeed * elapsed;
                    }

                    else
                    {
                        m_GunAngle += m_BarrelSpeed * elapsed;
                    }

                    m_GunDirection.X = (float)Math.Cos(m_GunAngle + m_Angle);
                    m_GunDirection.Y = (float)Math.Sin(m_GunAngle + m_Angle);

                    // Firing waits only on the reload timer and a 1280 pixel range, not on the
                    // barrel having reached desiredAngle.
                    if (m_ReloadTimer <= 0 && Vector2.Distance(m_Target.Position, m_Position) < 1280)
                    {
                        Fire();
                    }
                }

                // If we can't reach the player, just point the gun straight at them
                else
                {
                    // Find the direct pointing angle
                    Vector2 gunDir = m_Target.Position - (m_Position + (gunOffset * 70) + m_GunDirection * 42);
                    if (gunDir.X != 0 || gunDir.Y != 0)
                    {
                        gunDir.Normalize();
                        // Atan2(x, -y) measures from straight up; subtracting PI/2 converts it to
                        // the same frame as CalculateTrajectory's angle.
                        float targetAngle = (float)(Math.Atan2(gunDir.X, -gunDir.Y) - Math.PI / 2.0f);
                        targetAngle -= m_Angle;

                        // Normalize to the range for the gun
                        float desiredAngle = Globals.NormalizeAngle(targetAngle);

                        // Clamp between 198 and 342 degrees
                        float minAngle = MathHelper.Pi * 1.1f;
                        float maxAngle = MathHelper.Pi * 1.9f;
                        minAngle = Globals.NormalizeAngle(minAngle);
                        maxAngle = Globals.NormalizeAngle(maxAngle);

                        desiredAngle = Math.Min(desiredAngle, maxAngle);
                        desiredAngle = Math.Max(desiredAngle, minAngle);

                        if (desiredAngle < m_GunAngle)
                        {
                            m_GunAngle -= m_BarrelSpeed * elapsed;
                        }

                        else
                        {
                            m_GunAngle += m_BarrelSpeed * elapsed;
                        }

                        m_GunDirection.X = (float)Math.Cos(m_GunAngle + m_Angle);
                        m_GunDirection.Y = (float)Math.Sin(m_GunAngle + m_Angle);
                    }
                }

                // Set the barrel's angle to be the gun's angle
                m_SpriteParts[0].m_Angle = m_GunAngle - MathHelper.PiOver2;
                // The muzzle smoke part follows the barrel tip at 38 along the gun, slightly
                // inside the 42 used for the projectile spawn.
                m_SpriteParts[1].m_Angle = m_GunAngle - MathHelper.Pi;
                m_SpriteParts[1].m_Offset = (70 * gunOffset) + m_GunDirection * 38;
            }

            // Only emit smoke when dead
            else
            {
                emitterCounter++;

                // Dead turrets emit smoke every 7th update, so the rate depends on frame rate
                // rather than on time.
                if (emitterCounter > 6)
                {
                    (m_SpriteParts[3] as Emitter).Emit("smoke", false);
                    (m_SpriteParts[3] as Emitter).SetAvoidPoint("smoke", m_Target.Position);
                    emitterCounter = 0;
                }
            }

            // Damage ourselves
            if (m_Colliders[0].IsColliding == true)
            {
                // Only the first projectile found touching the turret deals damage each frame.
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

        /// <summary>
        /// Calculate the angle that the turret has to launch a projectile to reach the target
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private float CalculateTrajectory(Vector2 start, Vector2 end, float speed, float gravity, bool bUseHighArc)
        {
            double root = 0d;          // The root of the solver
            double angle = 0d;         // The angle to return

            // Difference between the positions
            Vector2 diff = end - start;

            // Make the distance smaller
            float div = 100;
            // Everything is scaled down by 100 so that the v^4 term stays small; the angle comes
            // out the same because the scaling cancels in the ratio.
            float diffX = diff.X/div;
            float diffY = diff.Y/div;
            float vel = speed / div;
            // Gravity is negated because screen Y grows downward.
            float grav = -gravity / div;

            // Solver
            double velToFourth = Math.Pow(vel,4);       // v^4
            double gravXSquared = grav * Math.Pow(diffX, 2);

            // This is the discriminant of the projectile angle formula, v^4 - g(g x^2 + 2 y v^2);
            // if it is negative the target is out of reach at this speed.
            double discriminant = velToFourth - grav * (gravXSquared + 2f * diffY * Math.Pow(vel, 2));
            if (discriminant < 0d)
                return 0f;      // Return the sentinel value for "no angle"

            root = Math.Sqrt(discriminant);

            double divisor = grav * diffX;

            // Don't even try to solve dividing by 0
            if (divisor == 0d)
                return 0f;

            if (bUseHighArc)
            {
                angle = (Math.Pow(vel, 2) + root) / divisor;
            }

            else
            {
                angle = (Math.Pow(vel, 2) - root) / divisor;
            }

            // Atan only gives angles in the -PI/2 to PI/2 range, so PI is added for targets to the
            // left of the muzzle.
            angle = Math.Atan(angle);
            if (diffX < 0)
                angle += MathHelper.Pi;

            return (float)angle;
        }

        /// <summary>
        /// Turret drops a fire projectile
        /// </summary>
        protected void Fire()
        {
            Audio.PlaySound("thump", m_Position);

            // Create a projectile
            Projectile proj = new Projectile(ProjectileType.Shell, m_GunDirection * m_FireSpeed + m_Velocity, true, true);
            proj.Init();

            Vector2 gunOffset = new Vector2((float)Math.Cos((3.0f * Math.PI / 2.0f + m_Angle)), (float)Math.Sin((3.0f * Math.PI / 2.0f + m_Angle)));
            Vector2 offset = (70 * gunOffset) + m_GunDirection * 42;
            proj.Position = Position + offset;

            (m_SpriteParts[1] as SpriteSheet).PlayAnimation("fire", true);

            // Physics and collision layers
            if (m_SceneManager != null)
            {
                m_SceneManager.AddSceneObject(proj);
            }

            if (m_CollisionManager != null)
            {
                m_CollisionManager.AddSceneObject(proj);
            }

            // The reload timer is reset before the projectile is registered, so it is always set
            // once Fire() is called.
            m_ReloadTimer = m_ReloadTime;
            // The projectile must be in m_Projectiles for turrets' damage checks to find it.
            m_SceneManager.m_Projectiles.Add(proj);

            (m_SpriteParts[0] as SpriteSheet).PlayAnimation("fire", true);
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();

            Vector2 gunOffset = new Vector2((float)Math.Cos((Math.PI / 2.0f + m_Angle)), (float)Math.Sin((Math.PI / 2.0f + m_Angle)));
            (m_Colliders[0] as CircleCollider).Center = Position - (46 * gunOffset);
        }

        /// <summary>
        /// Damage the turret with a certain amount of life
        /// </summary>
        /// <param name="amount"></param>
        public void Damage(float amount)
        {
            // The early return keeps Destruct() from running twice once health has reached zero.
            if (m_Health <= 0)
                return;

            m_Health -= amount;

            if (m_Health <= 0)
            {
                Destruct();
            }
        }

        /// <summary>
        /// Die
        /// </summary>
        public void Destruct()
        {
            // A fully transparent tint hides the barrel while keeping the part in the list; Update
            // indexes parts by position.
            m_SpriteParts[0].m_Tint = new Color(0, 0, 0, 0);

            Vector2 gunOffset = new Vector2((float)Math.Cos((Math.PI / 2.0f + m_Angle)), (float)Math.Sin((Math.PI / 2.0f + m_Angle)));

            // Death particles
            for (int i = 0; i < 4; i++)
            {
                SpriteSheet expl = new SpriteSheet("splode", 128, 128, null);
                expl.m_Origin = new Vector2(64);
                expl.m_Offset = new Vector2(Globals.RandFloatRange(-16, 16), Globals.RandFloatRange(-16, 16));
                expl.m_Angle = Globals.RandFloatRange(0, MathHelper.TwoPi);
                expl.m_Scale = new Vector2(Globals.RandFloatRange(0.5f, 1.25f));
                List<int> explosionFrames = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
                // Prepending 0 to 14 copies of frame 0 staggers the start of each of the four
                // explosions at random.
                for (int j = 0, count = Globals.RandIntRange(0, 15); j < count; j++)
                {
                    explosionFrames.Insert(0, 0);
                }
                expl.AddAnimation("explode", explosionFrames.ToArray(), 24, OnFinishAnimation.Stop, true);

                PointLight light = new PointLight();
                light.Position = Position + gunOffset * -64;
                light.Radius = 120 * expl.m_Scale.Length();
                light.Color = Color.Yellow;
                light.Brightness = 0.6f;
                Explosion newExpl = new Explosion(Position + gunOffset * -64, light, expl, m_SceneManager, null, 0);
                m_SceneManager.m_Explosions.Add(newExpl);
                newExpl.Trigger();
            }

            m_Alive = false;
        }
    }
}
