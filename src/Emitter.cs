/*
 * Runs a 2D particle system attached to a scene object. Named particle types hold shared motion,
 * color, alpha and scale settings, and each emitted particle keeps a reference to its type plus
 * its own position, velocity, timer and duration. Types are registered with NewType and tuned with
 * the Set methods, textures are loaded in Load, and Emit spawns particles at the parent's
 * position, optionally with three delayed trail copies. Update advances and expires particles, and
 * Draw renders them with the parent's parallax offset, angle, scale and layer. Particles read
 * their type on every update, so changing a type also changes particles already alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace RotorGame
{
    /// <summary>
    /// Settings shared by reference by every particle of one type. Update reads them each frame, so
    /// edits made through the Emitter setters reach live particles. Each base value paired with a
    /// Range field is varied at emit time by adding the range times a random factor.
    /// </summary>
    public class ParticleType
    {
        public string   name;

        /// <summary>
        /// Direction of travel in radians, as passed to Math.Cos and Math.Sin in Emit.
        /// </summary>
        public float    angle             = 0;
        /// <summary>
        /// Distance covered over the particle's life. Emit divides it by the duration to get speed,
        /// e.g. 100 over 2 seconds gives 50 per second.
        /// </summary>
        public float    distance          = 0;
        /// <summary>
        /// Lifetime in seconds; also the denominator of every over-life interpolation in Update.
        /// </summary>
        public float    duration          = 0;
        public float    angleRange        = 0;
        public float    distanceRange     = 0;
        public float    durationRange     = 0;
        public float    angularVelocity   = 0;
        public float    angularVelocityRange = 0;
        /// <summary>
        /// When true, Update points the particle along its velocity and ignores angular velocity.
        /// </summary>
        public bool     rotateOnVelocity  = false;

        /// <summary>
        /// Added to velocity once per Update, not scaled by elapsed time.
        /// </summary>
        public Vector2  gravity           = Vector2.Zero;
        /// <summary>
        /// Half-extents of the box around the spawn point in which particles start.
        /// </summary>
        public Vector2  startRange        = Vector2.Zero;
        /// <summary>
        /// Point that particles are pushed away from. Vector2.Zero means no avoidance, so the world
        /// origin itself cannot be used as the point.
        /// </summary>
        public Vector2  avoidPoint        = Vector2.Zero;

        /// <summary>
        /// Extra velocity: its length is added to the speed and its direction is blended into the
        /// emit direction.
        /// </summary>
        public Vector2  addVelocity       = Vector2.Zero;

        public float    startAlpha        = 1;
        public float    endAlpha          = 1;

        public float    startScale        = 1;
        public float    endScale          = 1;

        /// <summary>
        /// Only the R, G and B channels are used; alpha comes from startAlpha and endAlpha.
        /// </summary>
        public Color    startColor        = Color.White;
        public Color    endColor          = Color.White;

        public int[]    frames;
    }

    /// <summary>
    /// One live particle. Its scale each update is trailScale times the type's interpolated scale,
    /// so trail copies stay proportionally smaller than the head.
    /// </summary>
    public class Particle
    {
        public ParticleType controller;
        public Vector2  position;
        public float    angle;
        public Color    color;
        public Vector2  velocity;
        public float    angularVelocity;
        public float    scale;
        public float    trailScale = 1;

        public float    timer;
        public float    duration;

        /// <summary>
        /// Index into the emitter's loaded texture list, not into the texture name array.
        /// </summary>
        public int      texture;
        /// <summary>
        /// World Y at emission, truncated to int; acts as the ground level for the bounce.
        /// </summary>
        public int      emitY;
        public bool     hitGround;
        /// <summary>
        /// Seconds left before the particle starts. While positive, the particle neither ages nor
        /// draws.
        /// </summary>
        public float    delay;

        /// <summary>
        /// Count of live particles across all emitters. It is incremented for each particle added
        /// in Emit and decremented when Update removes one.
        /// </summary>
        public static int instanceCounter = 0;
    }

    // Emitter contains a single particle emitter. This version can hold multiple different particles.
    public class Emitter : SpritePart
    {
        // Core
        // List of particle types
        private List<ParticleType>  m_ParticleTypes;

        // List of instances
        public List<Particle>       m_Particles;

        // List of textures
        private List<Texture2D>     m_ParticleTextures;

        // Texture names
        private string[]            m_ParticleTextureNames;

        // Frame sizes
        private int                 m_FrameWidth;
        private int                 m_FrameHeight;

        // Extras
        private bool                m_CollideGround;

        /// <summary>
        /// When set, Emit assigns textures in round-robin order using m_SequenceCounter; otherwise
        /// it picks them at random.
        /// </summary>
        private bool                m_Sequential;
        private int                 m_SequenceCounter;

        /// <summary>
        /// When set, Update flags the parent for removal once no particles remain.
        /// </summary>
        private bool                m_RemoveWhenFinished;

        public bool RemoveWhenFinished
        {
            get
            {
                return m_RemoveWhenFinished;
            }
            set
            {
                m_RemoveWhenFinished = value;
            }
        }

        /// <summary>
        /// Passes an empty name to the base. Textures are only loaded in Load, and Draw indexes the
        /// loaded list with each particle's texture, so particles should be emitted after Load.
        /// </summary>
        public Emitter(string[] textureNames, bool sequential, int frameWidth, int frameHeight, bool collideGround, SceneObject parent)
            : base(string.Empty, parent)
        {
            m_Sequential                = sequential;
            m_SequenceCounter           = 0;

            m_FrameWidth                = frameWidth;
            m_FrameHeight               = frameHeight;

            m_ParticleTypes             = new List<ParticleType>();
            m_Particles                 = new List<Particle>();
            // Pivot at the frame's center, e.g. a 32 by 16 frame gives (16, 8). Draw uses it for
            // every particle, whatever texture that particle has.
            m_Origin                    = new Vector2(frameWidth, frameHeight) * .5f;

            m_ParticleTextureNames      = textureNames;
            m_ParticleTextures          = new List<Texture2D>();

            m_CollideGround             = collideGround;

            m_RemoveWhenFinished        = false;
        }

        /// <summary>
        /// Fields not set here keep their defaults: no texture names, no texture list, and ground
        /// collision off.
        /// </summary>
        public Emitter()
            : base("", null)
        {
            m_FrameWidth = 0;
            m_FrameHeight = 0;
            m_ParticleTypes = new List<ParticleType>();
            m_Particles = new List<Particle>();
            m_Origin = new Vector2(0);

            m_Sequential = false;
            m_SequenceCounter = 0;

            m_RemoveWhenFinished = false;
        }

        public override bool Load(ContentManager contentManager)
        {
            // Empty names are skipped, so texture indices count only the loaded names. For
            // example, three names with an empty middle one give two textures, indices 0 and 1.
            foreach (string texture in m_ParticleTextureNames)
            {
                if (texture != string.Empty)
                {
                    m_ParticleTextures.Add(contentManager.Load<Texture2D>("Textures/" + texture));
                }
            }

            return true;
        }

        /// <summary>
        /// Advances each particle by one frame. It counts down delays, ages the particle,
        /// interpolates color, alpha and scale by timer over duration, applies gravity, avoidance,
        /// rotation and the ground bounce, then removes expired particles in place.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < m_Particles.Count; ++i)
            {
                if (m_Particles[i].delay > 0)
                {
                    // A delay that runs out during this frame falls through, and the particle
                    // takes a full step in the same frame.
                    m_Particles[i].delay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_Particles[i].delay > 0)
                    {
                        continue;
                    }
                }

                ParticleType controller = m_Particles[i].controller;

                m_Particles[i].timer    += (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Channels move linearly from the start color to the end color by the fraction
                // timer / duration. For example, start R 255 and end R 0 at half life gives 127
                // after the byte cast.
                m_Particles[i].color.R   = (byte)MathHelper.Lerp(controller.startColor.R, controller.endColor.R, m_Particles[i].timer / m_Particles[i].duration);
                m_Particles[i].color.G   = (byte)MathHelper.Lerp(controller.startColor.G, controller.endColor.G, m_Particles[i].timer / m_Particles[i].duration);
                m_Particles[i].color.B   = (byte)MathHelper.Lerp(controller.startColor.B, controller.endColor.B, m_Particles[i].timer / m_Particles[i].duration);
                // Alpha is interpolated in 0..1 and scaled to 0..255. For example, start 1 and end
                // 0 at a quarter of the life gives 255 * 0.75, which the cast turns into 191.
                m_Particles[i].color.A   = (byte)(255 * MathHelper.Lerp(controller.startAlpha, controller.endAlpha, m_Particles[i].timer / m_Particles[i].duration));

                // Gravity is added per update, not per second, so its pull depends on the number
                // of updates rather than on elapsed time.
                m_Particles[i].velocity += controller.gravity;

                m_Particles[i].position += m_Particles[i].velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Linear blend of start and end scale, then multiplied by trailScale. For example,
                // scale 1 to 0 at half life on a 0.5 trail copy gives 0.25.
                m_Particles[i].scale     = m_Particles[i].trailScale * (controller.startScale + (controller.endScale - controller.startScale) * (m_Particles[i].timer / m_Particles[i].duration));

                if (controller.avoidPoint != Vector2.Zero)
                {
                    // Avoidance only acts inside a 64-pixel box centered on the point, reaching 32
                    // pixels each way on both axes.
                    if (MathHelper.Distance(m_Particles[i].position.X, controller.avoidPoint.X) < 32
                        && MathHelper.Distance(m_Particles[i].position.Y, controller.avoidPoint.Y) < 32)
                    {
                        Vector2 avoid = m_Particles[i].position - controller.avoidPoint;
                        float len = avoid.Length();
                        avoid /= len;
                        // The push runs along the unit direction away from the point, with
                        // strength 48 / distance per update. For example, a particle 16 pixels
                        // away gains 3 in velocity.
                        m_Particles[i].velocity += avoid * (1.0f / len) * 48;
                    }
                }

                if (!controller.rotateOnVelocity)
                {
                    // Angular velocity is added per update, not scaled by elapsed time.
                    m_Particles[i].angle += m_Particles[i].angularVelocity;
                }
                else
                {
                    Vector2 n = m_Particles[i].velocity;
                    n.Normalize();
                    // The angle follows the heading of the velocity, in radians from Math.Atan2.
                    m_Particles[i].angle = (float)Math.Atan2(n.Y, n.X);
                }

                // Reset each frame so that only this frame's bounce counts.
                m_Particles[i].hitGround = false;
                // Ground is the world Y the particle was emitted at. A falling particle below it
                // bounces once, takes a re-step, and is then set to expire next frame.
                if (m_CollideGround 
                    && m_Particles[i].position.Y > m_Particles[i].emitY
                    && m_Particles[i].velocity.Y > 0)
                {
                    m_Particles[i].velocity.Y *= -1;
                    // The re-step uses the flipped velocity, so the particle moves back toward the
                    // ground line instead of staying further below it.
                    m_Particles[i].position += m_Particles[i].velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    m_Particles[i].hitGround = true;
                }

                if (m_Particles[i].timer >= m_Particles[i].duration)
                {
                    --Particle.instanceCounter;
                    // Stepping i back keeps the loop on the element that slid into this slot after
                    // RemoveAt.
                    m_Particles.RemoveAt(i);
                    --i;
                }
                else if (m_Particles[i].hitGround)
                {
                    m_Particles[i].timer = m_Particles[i].duration;
                }
            }

            // A particle list that has not been emitted into yet is also empty. With
            // RemoveWhenFinished set, the parent is therefore flagged on the first Update that
            // runs before any Emit.
            if (m_Particles.Count == 0
                && m_RemoveWhenFinished
                && m_Parent != null)
            {
                m_Parent.ToBeRemoved = true;
            }
        }

        /// <summary>
        /// Draws particles in world positions shifted by the parent's parallax offset. The parent's
        /// angle and scale are added to each particle's own, and depth comes from the parent's
        /// layer.
        /// </summary>
        public override void Draw(SceneObject parent, SpriteBatch spriteBatch)
        {
            if (m_Tint.A == 0 || !m_Visible || m_Particles.Count == 0)
            {
                return;
            }

            SpriteEffects effect = (m_FlipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | (m_FlipY ? SpriteEffects.FlipVertically : SpriteEffects.None);

            Vector2 offset          = Vector2.Zero;
            float layer             = 0;
            Vector2 parentOffset    = Vector2.Zero;
            float parentAngle       = 0;
            Vector2 parentScale     = Vector2.One;

            if (parent != null)
            {
                if (!parent.NoParallax)
                {
                    // Parallax is only applied to layers below 0 or above 0.1; layers from 0 to
                    // 0.1 draw without an offset.
                    if (parent.Layer < 0 || parent.Layer > 0.1f)
                    {
                        offset = parent.SceneManager.Camera.GetParallaxOffset(parent.Position, parent.Layer);
                    }
                }

                layer               = parent.Layer + m_LayerAdjust;
                if (parent.UseLayerAdjustment)
                    layer += parent.LayerAdjustment;

                // Maps a layer in -1..1 to sprite depth 0..1, e.g. layer 0.2 plus an adjustment of
                // 0 gives 0.6.
                layer = (layer + 1) * 0.5f;

                parentOffset        = offset;
                parentAngle         = parent.Angle + m_Angle;
                // Parent scale and emitter scale multiply componentwise, and the product scales
                // each particle in the draw call.
                parentScale         = parent.Scale * m_Scale;
            }

            // The whole batch is culled by the first particle only, with a 512-pixel margin. With
            // no parent there is no camera to cull by, so everything is drawn.
            if (parent != null && !parent.SceneManager.Camera.InFrustum(m_Particles[0].position + parentOffset, 512))
            {
                return;
            }

            for (int i = 0; i < m_Particles.Count; ++i)
            {
                if (m_Particles[i].delay > 0)
                {
                    continue;
                }

                // The color is premultiplied: RGB is built with full alpha, then all four channels
                // are scaled by alpha / 255. Each later particle gets 0.001 more depth, so with
                // 100 particles the last sits 0.099 above the first.
                spriteBatch.Draw(m_ParticleTextures[m_Particles[i].texture], m_Particles[i].position + parentOffset, null, new Color(m_Particles[i].color.R, m_Particles[i].color.G, m_Particles[i].color.B) * (m_Particles[i].color.A / 255.0f), m_Particles[i].angle + parentAngle, m_Origin, m_Particles[i].scale * parentScale, effect, layer + i * 0.001f);
            }
        }

        /// <summary>
        /// Registers a type with default settings and the given frames. Motion, color and scale
        /// settings must then be applied with the setters. Names are compared exactly.
        /// </summary>
        public void NewType(string name, int[] frames, bool replace)
        {
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    // Replacing removes the old entry and appends a new default one at the end,
                    // dropping every setting of the old type. Particles already alive keep their
                    // reference to the old type.
                    if (replace)
                    {
                        m_ParticleTypes.RemoveAt(i);
                        // and continue to create the new one
                        break;
                    }
                    else
                    {
                        // Without replace, an existing name is left untouched and the new frames
                        // are ignored.
                        return;
                    }
                }
            }

            ParticleType newType = new ParticleType();
            newType.name    = name;
            newType.frames  = frames;

            m_ParticleTypes.Add(newType);
        }

        /// <summary>
        /// Spawns one particle of the named type at the parent's position plus m_Offset. With trail
        /// set, it also spawns three copies that follow it. It reads m_Parent.Position, so the
        /// emitter needs a parent.
        /// </summary>
        public void Emit(string name, bool trail)
        {
            // If no registered type matches the name, the particle uses this unregistered default
            // type.
            ParticleType type = new ParticleType(); // this just makes the compiler happy

            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    type = m_ParticleTypes[i];
                    break;
                }
            }

            Particle p      = new Particle();
            p.controller    = type;
            // The start point is jittered inside the startRange box, with each axis scaled by its
            // own random factor.
            p.position      = m_Parent.Position + m_Offset + new Vector2(Globals.RandFloatRange(-1, 1) * type.startRange.X, Globals.RandFloatRange(-1, 1) * type.startRange.Y);
            // The ground line is the unjittered emit height. A particle started below it through
            // startRange.Y and moving down bounces on its first update.
            p.emitY         = (int)(m_Parent.Position.Y + m_Offset.Y);

            if (m_Sequential)
            {
                // Round-robin assignment: with 3 textures, particles get 0, 1, 2, 0 and so on, and
                // the counter persists across calls.
                p.texture = m_SequenceCounter;
                m_SequenceCounter++;
                if (m_SequenceCounter >= m_ParticleTextures.Count)
                {
                    m_SequenceCounter = 0;
                }
            }
            else
            {
                // An upper bound of Count appears to give an index in 0..Count-1, taking the range
                // as end-exclusive.
                p.texture   = Globals.RandIntRange(0, m_ParticleTextures.Count);
            }

            // Each varied value is its base plus its range times a random factor. For example,
            // duration 1 with range 0.2 lands between 0.8 and 1.2 if the factor spans -1..1.
            p.angularVelocity   = type.angularVelocity + Globals.RandFloatRange(-1, 1) * type.angularVelocityRange;
            p.timer             = 0;
            p.duration          = type.duration + Globals.RandFloatRange(-1, 1) * type.durationRange;

            // The extra velocity is split into a unit direction and a length, which are used
            // separately below.
            Vector2 add = type.addVelocity;
            float addLength = add.Length();
            // Skips the division when no extra velocity is set.
            if (addLength != 0)
            {
                add /= addLength;
            }

            float dist  = type.distance + Globals.RandFloatRange(-1, 1) * type.distanceRange;
            // Speed is distance over duration plus the extra velocity's length. For angle 0,
            // distance 100, duration 2 and addVelocity (0, -50), speed is 100, direction is (1,
            // -1) normalized, and velocity is about (70.7, -70.7).
            float len   = dist / p.duration + addLength;
            float angle = type.angle + Globals.RandFloatRange(-1, 1) * type.angleRange;
            // Unit emit direction plus unit extra direction, so both carry equal weight whatever
            // the extra velocity's length.
            Vector2 n = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) + add;
            n.Normalize();
            p.velocity  = n * len;

            p.scale      = type.startScale;

            m_Particles.Add(p);
            ++Particle.instanceCounter;

            if (trail)
            {
                // Copies i = 1..3 get scale 0.75, 0.5 and 0.25 and delays of 0.065, 0.13 and 0.195
                // seconds, so each runs the head's path later and smaller.
                for (int i = 1; i < 4; ++i)
                {
                    Particle tp     = new Particle();
                    tp.controller   = type;
                    // Trail copies start where the head particle starts.
                    tp.position     = p.position;
                    tp.emitY        = p.emitY;
                    tp.texture      = p.texture;
                    tp.timer        = 0;
                    tp.duration     = p.duration;
                    // Copies share the head's velocity but keep an angular velocity of zero.
                    tp.velocity     = p.velocity;
                    tp.scale        = 1 - (float)i / 4;
                    tp.trailScale   = tp.scale;
                    tp.delay        = 0.065f*i;

                    m_Particles.Add(tp);
                    ++Particle.instanceCounter;
                }
            }
        }

        /// <summary>
        /// Like each setter below, this finds the type by exact name. The name must already be
        /// registered: an unmatched name leaves index at -1, and the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void AddVelocity(string name, Vector2 velocity)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].addVelocity = velocity;
        }

        /// <summary>
        /// Alpha values are in 0..1; Update scales them to 0..255.
        /// </summary>
        public void SetAlpha(string name, float start, float finish)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].startAlpha   = start;
            m_ParticleTypes[index].endAlpha     = finish;
        }

        /// <summary>
        /// The range is a half-extent per axis around the emit point.
        /// </summary>
        public void SetStartRange(string name, Vector2 range)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].startRange = range;
        }

        /// <summary>
        /// Only the RGB channels of these colors are interpolated.
        /// </summary>
        public void SetColor(string name, Color start, Color finish)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].startColor   = start;
            m_ParticleTypes[index].endColor     = finish;
        }

        /// <summary>
        /// Also takes effect on existing particles of this type, since they read gravity on each
        /// update.
        /// </summary>
        public void SetGravity(string name, Vector2 gravity)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].gravity = gravity;
        }

        /// <summary>
        /// Emit uses startScale as the scale before a particle's first update.
        /// </summary>
        public void SetScale(string name, float startScale, float endScale)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].startScale = startScale;
            m_ParticleTypes[index].endScale = endScale;
        }

        /// <summary>
        /// The point is in the same world coordinates as particle positions; Vector2.Zero turns
        /// avoidance off.
        /// </summary>
        public void SetAvoidPoint(string name, Vector2 point)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].avoidPoint = point;
        }

        /// <summary>
        /// Angles are in radians. Each range widens its base value per emitted particle through the
        /// random factor drawn in Emit.
        /// </summary>
        public void SetMotion(string name, float angle, float distance, float duration, float angularVelocity, float angleRange, float distanceRange, float durationRange, float angularVelocityRange, bool rotateOnVelocity)
        {
            int index = -1;
            for (int i = 0; i < m_ParticleTypes.Count; ++i)
            {
                if (m_ParticleTypes[i].name == name)
                {
                    index = i;
                    break;
                }
            }

            m_ParticleTypes[index].angle                = angle;
            m_ParticleTypes[index].distance             = distance;
            m_ParticleTypes[index].duration             = duration;
            m_ParticleTypes[index].angleRange           = angleRange;
            m_ParticleTypes[index].distanceRange        = distanceRange;
            m_ParticleTypes[index].durationRange        = durationRange;
            m_ParticleTypes[index].angularVelocity      = angularVelocity;
            m_ParticleTypes[index].angularVelocityRange = angularVelocityRange;
            m_ParticleTypes[index].rotateOnVelocity     = rotateOnVelocity;
        }

        public override bool Unload()
        {
            return base.Unload();
        }
    }
}
