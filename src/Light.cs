/*
 * Defines the state shared by scene lights, serialisable to XML, plus a directional light subtype.
 * Colour, brightness and visibility flags are public read-write properties, so the XML serialiser
 * writes them, while the owning SceneManager is excluded. Drawing uses one static BasicEffect
 * shared by all lights, which InitEffect creates once. DirectionalLight only holds a direction,
 * which it sets in Init.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;

namespace RotorGame
{
    /// <summary>
    /// Lets XmlSerializer read and write PointLight objects wherever a Light is declared.
    /// </summary>
    [XmlInclude(typeof(PointLight))]
    public abstract class Light
    {
        protected SceneManager m_SceneManager;
        /// <summary>
        /// Excluded from XML, so a loaded light has no scene manager until one is assigned.
        /// </summary>
        [XmlIgnore]
        public SceneManager SceneManager
        {
            get { return m_SceneManager; }
            set { m_SceneManager = value; }
        }

        protected Color m_Color;
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        protected float m_Brightness;
        public float Brightness
        {
            get 
            { 
                return m_Brightness; 
            }
            set 
            { 
                m_Brightness = value; 
            }
        }

        protected bool m_Visible;
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        protected bool m_Active;
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        protected bool m_ToBeRemoved;
        public bool ToBeRemoved
        {
            get { return m_ToBeRemoved; }
            set { m_ToBeRemoved = value; }
        }

        protected bool m_Selected;
        public bool Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        protected bool m_CastShadows;
        public bool CastShadows
        {
            get { return m_CastShadows; }
            set { m_CastShadows = value; }
        }

        /// <summary>
        /// New lights start white, at full brightness, visible, active and shadow-casting.
        /// </summary>
        public Light()
        {
            m_Color = Color.White;
            m_Brightness = 1.0f;
            m_Visible = true;
            m_Active = true;
            m_ToBeRemoved = false;
            m_Selected = false;
            m_CastShadows = true;
        }

        public virtual void Init()
        {

        }

        public abstract void Load(ContentManager content);
        public abstract void Draw(GraphicsDevice graphics);
        public abstract void DrawIcon(SpriteBatch spriteBatch);

        protected static BasicEffect m_Effect = null;
        /// <summary>
        /// Creates the effect only on the first call; later calls keep that effect, even if they
        /// pass another device. The projection maps screen pixels with the origin at the top left
        /// and Y growing downward, so vertices can be given in screen coordinates.
        /// </summary>
        public static void InitEffect(GraphicsDevice graphics)
        {
            if (m_Effect == null)
            {
                m_Effect = new BasicEffect(graphics);
                m_Effect.VertexColorEnabled = true;
                m_Effect.World = Matrix.Identity;
                m_Effect.View = Matrix.Identity;
                m_Effect.Projection = Matrix.CreateOrthographicOffCenter(0, Globals.SCREEN_WIDTH, Globals.SCREEN_HEIGHT, 0, 0.0f, 1.0f);
            }
        }

        public void Update(GameTime gameTime)
        {

        }
        public abstract bool HandleIntersects(Vector2 p);
    }

    public class DirectionalLight : Light
    {
        private Vector2 m_Direction;

        public DirectionalLight()
        {

        }

        /// <summary>
        /// The direction stays zero from construction until Init sets it to the +X axis.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_Direction = Vector2.UnitX;
        }

        public override void Load(ContentManager content)
        {

        }

        public override void Draw(GraphicsDevice graphics)
        {

        }

        public override void DrawIcon(SpriteBatch spriteBatch)
        {

        }

        /// <summary>
        /// Always reports no hit, whatever the point.
        /// </summary>
        public override bool HandleIntersects(Vector2 p)
        {
            return false;
        }
    }
}
