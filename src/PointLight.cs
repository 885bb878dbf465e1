/*
 * Draws a radial light as a fan of triangles with a white center and a transparent rim, and
 * supports mouse picking around the light's position. The unit-radius fan is built once into a
 * static array that every point light shares; each Draw scales it by the light's radius, moves it
 * to the light's position and tints it by color times brightness through the base class's shared
 * effect. InvalidateGeometry forces the next Draw to rebuild the fan, for example after NUM_SIDES
 * changes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace RotorGame
{
    public class PointLight : Light
    {
        //members
        private Vector2 m_Position;

        private float m_Radius;

        /// <summary>
        /// Shared by all instances: NUM_SIDES triangles of three vertices each, at unit radius.
        /// </summary>
        private static VertexPositionColor[] m_Geometry;

        public static int NUM_SIDES = 12;

        private static Texture2D m_Icon;

        private static bool m_HasValidGeometry = false;



        //properties
        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
        public float Radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }



        //methods
        public PointLight()
        {
            m_Position = Vector2.Zero;
            m_Radius = 128f;
        }

        public override void Init()
        {
            base.Init();
        }
        public override void Load(ContentManager content)
        {
            // The icon texture is static, so only the first light whose Load runs actually loads
            // it.
            if (m_Icon == null)
            {
                m_Icon = content.Load<Texture2D>("Textures/lightIcon");
            }

        }
        public override void Draw(GraphicsDevice graphics)
        {
            if (!m_HasValidGeometry)
            {
                GenerateGeometry();
            }

            Light.m_Effect.View = SceneManager.Camera.ViewMatrix;
            
            
            // The fan has radius 1, so scaling by m_Radius makes it reach that many world units
            // from center to rim; the default 128 gives a 128-unit light.
            Light.m_Effect.World = Matrix.CreateScale(m_Radius)
                * Matrix.CreateTranslation(m_Position.X, m_Position.Y, 0);


            // Brightness scales the color: Yellow at 0.6 gives a diffuse of (0.6, 0.6, 0).
            Light.m_Effect.DiffuseColor = m_Color.ToVector3() * m_Brightness;
            Light.m_Effect.AmbientLightColor = Vector3.Zero;
            Light.m_Effect.EmissiveColor = Vector3.Zero;


            Light.m_Effect.LightingEnabled = false;
            Light.m_Effect.FogEnabled = false;
            Light.m_Effect.TextureEnabled = false;

            Light.m_Effect.CurrentTechnique.Passes[0].Apply();

            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, m_Geometry, 0, NUM_SIDES);
        }
        public override void DrawIcon(SpriteBatch spriteBatch)
        {
            if (m_Icon == null) { return; }
            // Drawn at the light's position in the light's own color; nothing is drawn until Load
            // has run.
            spriteBatch.Draw(m_Icon, m_Position, null,
                m_Color, 0f, new Vector2(32), 1f, SpriteEffects.None, 0f);
        }

        public void GenerateGeometry()
        {
            m_Geometry = new VertexPositionColor[NUM_SIDES * 3];

            int vertex = 0;
            // Each triangle uses the center and two rim points at consecutive angles; with 12
            // sides they are 30 degrees apart, so triangle k spans k*30 to (k+1)*30 degrees and
            // the last closes back at 360.
            for (int i = 0; i < NUM_SIDES * 3; i += 3)
            {
                // The white center and transparent rim make the light fade toward its edge.
                m_Geometry[i] = new VertexPositionColor(Vector3.Zero, Color.White);

                float rotation;

                rotation = vertex * (MathHelper.TwoPi / (float)NUM_SIDES);

                Vector2 currentPoint = new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation));
                currentPoint *= 1f;
                m_Geometry[i + 1] = new VertexPositionColor(new Vector3(currentPoint, 0), Color.Transparent);


                rotation = (vertex + 1) * (MathHelper.TwoPi / (float)NUM_SIDES);

                currentPoint = new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation));
                currentPoint *= 1f;
                m_Geometry[i + 2] = new VertexPositionColor(new Vector3(currentPoint, 0), Color.Transparent);

                vertex++;
            }

            m_HasValidGeometry = true;
        }
        public void InvalidateGeometry()
        {
            m_HasValidGeometry = false;
        }

        // mouse selection test for handles
        public override bool HandleIntersects(Vector2 p)
        {
            // The mouse point goes from screen to world space through the inverted camera view
            // before the test.
            Vector2 worldPoint = Vector2.Transform(p, Matrix.Invert(SceneManager.Camera.ViewMatrix));

            // A 48 by 64 box centered on the light: at (100, 100) it covers x 76 to 124 and y 68
            // to 132.
            Rectangle rec = new Rectangle((int)(m_Position.X - 24), (int)(m_Position.Y - 32), 48, 64);
            if (rec.Contains((int)worldPoint.X, (int)worldPoint.Y))
            {
                return true;
            }
            return false;
        }
    }
}
