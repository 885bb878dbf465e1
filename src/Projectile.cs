/*
 * A projectile that flies on its own velocity, optionally pulled down by gravity, turns its sprite
 * to face its direction of travel, and ends on its first collision. On that collision it stops
 * colliding and spawns impact effects: a burst of dirt particles, then either a scorch decal plus
 * an oriented explosion when terrain was hit, or a randomly turned and scaled explosion otherwise.
 * Emitters and decals come from static pools that the first Load builds once and that every
 * projectile then shares round-robin. Init must run before Load and Update, because both read the
 * collider that Init adds at index 0.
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
    public class Projectile : SceneObject
    {
        /// <summary>
        /// Static pool state shared by every projectile; EndProjectile hands out emitters in turn,
        /// so a 33rd live impact takes over the first emitter.
        /// </summary>
        static int emitterPoolCount = 32;
        static int emitterPoolIterator = 0;
        public static List<Emitter> emitterPool;

        /// <summary>
        /// Decal pool handed out in turn over 64 slots, the same way as the emitter pool.
        /// </summary>
        static int decalPoolCount = 64;
        static int decalPoolIterator = 0;
        public static List<TimeoutDecal> decalPool;

        Vector2 m_Direction;
        /// <summary>
        /// Last velocity used for m_Angle, so the atan2 in Update is only recomputed when the
        /// velocity has changed.
        /// </summary>
        Vector2 m_cachedDirection;
        /// <summary>
        /// When set, Update adds 230 to m_Acceleration.Y each frame.
        /// </summary>
        bool m_Gravity;
        float m_Damage;
        public float Damage
        {
            get { return this.m_Damage; }
            set { this.m_Damage = value; }
        }
        ProjectileType m_Type;
        bool m_Enemy;

        /// <summary>
        /// Cleared by EndProjectile; after that Update still moves the object through the base
        /// class but skips collision checks and facing.
        /// </summary>
        bool m_Alive;

        /// <summary>
        /// velocity sets both m_Velocity and m_Direction; a zero one gives a NaN direction after Normalize.
        /// </summary>
        public Projectile(ProjectileType type, Vector2 velocity, bool gravity, bool enemy)
            : base()
        {
            this.m_Velocity = velocity;
            this.m_Direction = velocity;
            this.m_Direction.Normalize();
            this.m_Gravity = gravity;
            this.m_Damage = 1.0f;
            this.m_Type = type;
            this.m_Enemy = enemy;
            this.m_Alive = true;
            // The base constructor leaves objects inactive, and the base Update skips inactive
            // objects, so without this the projectile would not move.
            this.m_Active = true;
        }

        public override bool Init()
        {
            // base.Init creates a fresh collider list, so it has to run before the collider below
            // is added.
            base.Init();

            // Update and EndProjectile read m_Colliders[0], so each projectile type needs a case
            // here that adds a collider.
            switch (this.m_Type)
            {
                case ProjectileType.Bullet:
                    SpritePart part = new SpritePart("fireball", this);
                    part.m_Origin = new Vector2(13f, 8f);
                    this.m_SpriteParts.Add(part);

                    CircleCollider circle = new CircleCollider();
                    circle.Radius = 12f;
                    circle.Center = Position;
                    // Enemy shots join ENEMY_BULLET and disregard enemies and player bullets;
                    // player shots mirror this, so neither side is hit by its own shots.
                    if (m_Enemy)
                    {
                        circle.GroupID = CollisionGroup.ENEMY_BULLET;
                        circle.m_Disregard.Add(CollisionGroup.ENEMY);
                        circle.m_Disregard.Add(CollisionGroup.PLAYER_BULLET);
                    }
                    else
                    {
                        circle.GroupID = CollisionGroup.PLAYER_BULLET;
                        circle.m_Disregard.Add(CollisionGroup.PLAYER);
                        circle.m_Disregard.Add(CollisionGroup.ENEMY_BULLET);
                    }
                    this.m_Colliders.Add(circle);

                    // Replaces the 1.0 default set in the constructor; a Shell gets 35.
                    this.Damage = 25.0f;
                    break;

                case ProjectileType.Shell:
                    SpriteSheet sheet = new SpriteSheet("shell", 32, 32, this);
                    sheet.AddAnimation("spin", new int[] { 0, 1 }, 24, OnFinishAnimation.Loop, true);
                    sheet.m_Origin = new Vector2(16f);
                    this.m_SpriteParts.Add(sheet);
                    sheet.PlayAnimation("spin", true);

                    this.Damage = 35.0f;

                    CircleCollider c = new CircleCollider();
                    c.Radius = 12f;
                    c.Center = Position;
                    if (m_Enemy)
                    {
                        c.GroupID = CollisionGroup.ENEMY_BULLET;
                        c.m_Disregard.Add(CollisionGroup.ENEMY);
                        c.m_Disregard.Add(CollisionGroup.PLAYER_BULLET);
                    }
                    else
                    {
                        c.GroupID = CollisionGroup.PLAYER_BULLET;
                        c.m_Disregard.Add(CollisionGroup.PLAYER);
                        c.m_Disregard.Add(CollisionGroup.ENEMY_BULLET);
                    }
                    this.m_Colliders.Add(c);
                    break;
            }

            // Draw layer for the projectile; decals from the pool use -0.5.
            m_Layer = 0.01f;

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            // The base Update integrates motion and then zeroes m_Acceleration, so the gravity
            // added at the end of this method takes effect in the next frame's integration.
            base.Update(gameTime);

            if (!m_Alive)
                return;

            // EndProjectile clears m_Alive, but the rest of this call still runs once for the
            // frame of impact.
            if (m_Colliders[0].IsColliding)
                EndProjectile();

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            (this.m_Colliders[0] as CircleCollider).Center = this.Position;
            m_Direction = m_Velocity;
            if (m_Direction != m_cachedDirection)
            {
                m_cachedDirection = m_Direction;

                // Angle from the velocity, with screen Y pointing down; a velocity of (0, 100)
                // gives π/2, so the sprite points downward.
                m_Angle = (float)Math.Atan2(m_Direction.Y, m_Direction.X);
            }

            if (this.m_Gravity)
                this.m_Acceleration.Y += 230f;
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        void EndProjectile()
        {
            // Runs once per projectile: m_Alive gates the call in Update, and the colliders are
            // switched off so no further hits are reported.
            m_Alive = false;

            for (int i = 0; i < m_Colliders.Count; ++i)
                m_Colliders[i].Active = false;

            Audio.PlaySound("dirt_hit", m_Position);

            // Angle of the reversed collision normal; a normal of (0, 1) gives atan2(-1, -0) =
            // -π/2. Both the particle burst and the terrain decal use this angle.
            float angle = (float)Math.Atan2(-m_Colliders[0].LastCollisionNormal.Y, -m_Colliders[0].LastCollisionNormal.X);

            // Removes the projectile's own sprite, so from here on only the pooled emitter added
            // below is drawn and updated through this object.
            m_SpriteParts.Clear();
            // Takes the current slot and then advances with wraparound; slot 31 is used, then the
            // iterator returns to 0.
            int particleIterator = emitterPoolIterator;
            emitterPoolIterator++;
            if (emitterPoolIterator >= emitterPoolCount)
                emitterPoolIterator = 0;

            emitterPool[particleIterator].SetMotion("dirt", angle, 256f, 1f, 0f, MathHelper.PiOver2, 64f, 0.0f, 0f, true);
            m_SpriteParts.Add(emitterPool[particleIterator]);
            // The shared emitter now belongs to this projectile until another impact reclaims the
            // same slot.
            emitterPool[particleIterator].m_Parent = this;

            // Five dirt particles per impact, each using the motion set just above.
            for (int i = 0; i < 5; ++i)
            {
                emitterPool[particleIterator].Emit("dirt", false);
            }

            // The decal slot advances on every impact, including non-terrain hits that place no
            // decal.
            int decalIterator = decalPoolIterator;
            decalPoolIterator++;
            if (decalPoolIterator >= decalPoolCount)
                decalPoolIterator = 0;

            switch (this.m_Type)
            {
                case ProjectileType.Bullet:
                    // Terrain hits get a scorch decal pushed 24 units along the normal and an
                    // explosion turned by angle + π. Other hits get only a smaller explosion at a
                    // random angle.
                    if (m_Colliders[0].LastCollisionGroup == CollisionGroup.TERRAIN)
                    {
                        decalPool[decalIterator].Position = Position + m_Colliders[0].LastCollisionNormal * 24f;
                        decalPool[decalIterator].Angle = angle;
                        decalPool[decalIterator].m_ActiveDecal = true;
                        decalPool[decalIterator].m_Alpha = 1f;
                        // Gives the decal a 5 second countdown before it times out.
                        decalPool[decalIterator].m_CountdownTimer = 5f;
                        // A pooled decal joins each new scene the first time it is used there;
                        // later uses just reset it.
                        if (decalPool[decalIterator].SceneManager != this.m_SceneManager)
                        {
                            decalPool[decalIterator].Destroyed = false;
                            this.m_SceneManager.AddSceneObject(decalPool[decalIterator]);
                        }

                        SpriteSheet sheetExp = new SpriteSheet("explosion", 128, 128, null);
                        sheetExp.m_Origin = new Vector2(64f);
                        sheetExp.m_Offset = new Vector2(0f);
                        // angle + π points back along the collision normal.
                        sheetExp.m_Angle = angle + MathHelper.Pi;
                        sheetExp.m_Scale = new Vector2(0.75f);
                        sheetExp.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);
                        PointLight light = new PointLight();
                        light.Position = Position;
                        // The light radius scales with the length of the scale vector: (0.75,
                        // 0.75) has length about 1.06, which gives a radius of about 84.9.
                        light.Radius = 80f * sheetExp.m_Scale.Length();
                        light.Color = Color.Yellow;
                        light.Brightness = 0.6f;
                        light.CastShadows = false;
                        Explosion e = new Explosion(Position, light, sheetExp, m_SceneManager, null, 0f);
                        m_SceneManager.m_Explosions.Add(e);
                        e.Trigger();
                    }
                    else
                    {
                        SpriteSheet sheetExp = new SpriteSheet("splode", 128, 128, null);
                        sheetExp.m_Origin = new Vector2(64f);
                        sheetExp.m_Offset = new Vector2(0f);
                        sheetExp.m_Angle = Globals.RandFloatRange(0f, MathHelper.TwoPi);
                        // A uniform scale from 0.15 to 0.55, so the light radius below ranges from
                        // about 17 to 62.
                        sheetExp.m_Scale = new Vector2(Globals.RandFloatRange(0.15f, 0.55f));
                        sheetExp.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);

                        PointLight light = new PointLight();
                        light.Position = Position;
                        light.Radius = 80f * sheetExp.m_Scale.Length();
                        light.Color = Color.Yellow;
                        light.Brightness = 0.6f;
                        light.CastShadows = false;
                        Explosion e = new Explosion(Position, light, sheetExp, m_SceneManager, null, 0f);
                        m_SceneManager.m_Explosions.Add(e);
                        e.Trigger();
                    }
                    break;

                case ProjectileType.Shell:
                    if (m_Colliders[0].LastCollisionGroup == CollisionGroup.TERRAIN)
                    {
                        decalPool[decalIterator].Position = Position + m_Colliders[0].LastCollisionNormal * 24f;
                        decalPool[decalIterator].Angle = angle;
                        decalPool[decalIterator].m_ActiveDecal = true;
                        // Shell scorches start slightly transparent, at 0.8, where bullet scorches
                        // start at 1.
                        decalPool[decalIterator].m_Alpha = 0.8f;
                        decalPool[decalIterator].m_CountdownTimer = 5f;
                        if (decalPool[decalIterator].SceneManager != this.m_SceneManager)
                        {
                            decalPool[decalIterator].Destroyed = false;
                            this.m_SceneManager.AddSceneObject(decalPool[decalIterator]);
                        }

                        SpriteSheet sheetExp = new SpriteSheet("explosion", 128, 128, null);
                        sheetExp.m_Origin = new Vector2(64f);
                        sheetExp.m_Offset = new Vector2(0f);
                        sheetExp.m_Angle = angle + MathHelper.Pi;
                        sheetExp.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);
                        PointLight light = new PointLight();
                        light.Position = Position;
                        // Shells use a factor of 70, and this branch keeps whatever scale the
                        // sheet starts with.
                        light.Radius = 70f * sheetExp.m_Scale.Length();
                        light.Color = Color.Yellow;
                        light.Brightness = 0.6f;
                        light.CastShadows = false;
                        Explosion e = new Explosion(Position, light, sheetExp, m_SceneManager, null, 0f);
                        m_SceneManager.m_Explosions.Add(e);
                        e.Trigger();
                    }
                    else
                    {
                        SpriteSheet sheetExp = new SpriteSheet("splode", 128, 128, null);
                        sheetExp.m_Origin = new Vector2(64f);
                        sheetExp.m_Offset = new Vector2(0f);
                        sheetExp.m_Angle = Globals.RandFloatRange(0f, MathHelper.TwoPi);
                        // The scale range 0.45 to 0.85 gives a light radius of about 44.5 to 84.1
                        // with the factor of 70.
                        sheetExp.m_Scale = new Vector2(Globals.RandFloatRange(0.45f, 0.85f));
                        sheetExp.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);

                        PointLight light = new PointLight();
                        light.Position = Position;
                        light.Radius = 70f * sheetExp.m_Scale.Length(); 
                        light.Color = Color.Yellow;
                        light.Brightness = 0.6f;
                        light.CastShadows = false;
                        Explosion e = new Explosion(Position, light, sheetExp, m_SceneManager, null, 0f);
                        m_SceneManager.m_Explosions.Add(e);
                        e.Trigger();
                    }

                    break;
            }
        }

        public override void Load(ContentManager contentManager)
        {
            base.Load(contentManager);

            // The pools are static, so only the first projectile to load builds them; every later
            // projectile and every later scene reuses them.
            if (emitterPool == null)
            {
                emitterPool = new List<Emitter>();

                for (int i = 0; i < emitterPoolCount; ++i)
                {
                    // Each emitter starts parented to the projectile that built the pool, until
                    // EndProjectile reparents it.
                    Emitter emitter = new Emitter(new string[] { "particle" }, false, 16, 16, false, this);
                    emitter.NewType("dirt", new int[] { }, false);
                    emitter.SetMotion("dirt", 0f, 256f, 1f, 0f, MathHelper.PiOver2, 64f, 0.0f, 0f, true);
                    // Particles fade from fully opaque to invisible over their lifetime.
                    emitter.SetAlpha("dirt", 1f, 0f);
                    emitter.SetGravity("dirt", new Vector2(0f, 300f * 0.05f));
                    // Lets a finished emitter be removed from whatever is holding it; the next use
                    // re-adds it in EndProjectile.
                    emitter.RemoveWhenFinished = true;

                    emitter.Load(SceneManager.Content);

                    emitterPool.Add(emitter);
                }

                decalPool = new List<TimeoutDecal>();

                for (int i = 0; i < decalPoolCount; ++i)
                {
                    TimeoutDecal decal = new TimeoutDecal("scorch", 5f, true, false);
                    // A placeholder position; EndProjectile sets the real one each time the decal
                    // is used.
                    decal.Position = this.Position + m_Colliders[0].LastCollisionNormal * 24f;
                    decal.Angle = 0;
                    decal.NoParallax = true;
                    decal.Layer = -0.5f;
                    // The decal is initialized before loading, the same order the rest of the
                    // scene objects need.
                    decal.Init();

                    decal.Load(SceneManager.Content);

                    decalPool.Add(decal);
                }
            }
        }
    }
}
