/*
 * Shows a one-sprite decal for a set time. Update counts the timeout down, then fades alpha at one
 * unit per second if fading is on. Once faded, or when not fading, it optionally flags the object
 * for removal and stops updating. A static counter goes up on each Load and down once when a decal
 * finishes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class TimeoutDecal : SceneObject
    {
        public float m_CountdownTimer;
        protected string m_TextureName;
        protected bool m_Fade;
        public float m_Alpha;
        protected bool m_Kill;
        public bool m_ActiveDecal;

        public float CountdownTimer { get { return m_CountdownTimer; } set { m_CountdownTimer = value; } }

        public static int instanceCounter = 0;

        public TimeoutDecal(string textureName, float timeout, bool fade, bool kill)
        {
            m_CountdownTimer = timeout;
            m_TextureName = textureName;
            m_Fade = fade;
            m_Kill = kill;
            m_ActiveDecal = true;
        }

        public override bool Init()
        {
            base.Init();

            m_Active = true;

            // A starting alpha of 0.8 gives a tint alpha of 204, and a fade from here lasts 0.8
            // seconds.
            m_Alpha = 0.8f;

            SpritePart timeoutClip = new SpritePart(m_TextureName, this);
            m_SpriteParts.Add(timeoutClip);

            
            return true;
        }

        public override void Load(Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            base.Load(contentManager);

            instanceCounter++;

            // Center the origin on the texture
            m_SpriteParts[0].m_Origin = new Vector2(m_SpriteParts[0].m_Texture.Width , m_SpriteParts[0].m_Texture.Height ) * 0.5f;
        
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (!m_ActiveDecal)
                return;

            m_CountdownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            m_SpriteParts[0].m_Tint.A = (byte)(255.0f * MathHelper.Max(m_Alpha, 0.0f));

            if (m_CountdownTimer <= 0)
            {
            
                if (m_Fade && m_Alpha > 0.0f)
                {
                    m_Alpha -= 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    m_SpriteParts[0].m_Tint.A = (byte)(255.0f * MathHelper.Max(m_Alpha, 0.0f));      
                }
                else
                {
                    if (m_Kill)
                        ToBeRemoved = true;
                    // Runs once per decal, because clearing m_ActiveDecal makes later updates
                    // return early.
                    instanceCounter--;
                    m_ActiveDecal = false;
                }
                
                
            }
        }
    }
}
