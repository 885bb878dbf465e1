/*
 * Casts 2D shadows from a polygon outline for a point light, and draws and edits that outline.
 * Nodes are stored relative to Position; CastShadow finds the run of outline edges facing the
 * light, extrudes those nodes far from the light into a black triangle strip and softens both ends
 * with transparent fringes. The strip is drawn with a static BasicEffect that InitEffect must
 * create before the first CastShadow. The node editing methods refresh m_Center after each change,
 * and HandleIntersects maps a mouse point to a node index.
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
    public class ShadowCaster
    {
        /*-----
        Members
        -----*/
        private SceneManager m_SceneManager;         // references so shadow caster can access camera position and zoom

        private List<Vector2> m_Nodes;             // points that form the shadow outline

        private Vector2 m_Center;            // approximate center of shadow drawing area
        private Vector2 m_Position;          // position of the shadow in world space

        static Texture2D fin;

        private bool m_Selected;
        private bool m_Active;

        /// <summary>
        /// Created once by InitEffect and shared by all casters.
        /// </summary>
        protected static BasicEffect m_Effect = null;
        /// <summary>
        /// Rebuilt by every CastShadow call that finds a silhouette.
        /// </summary>
        private VertexPositionColor[] m_Geometry;




        /*----------
        Properties
        ----------*/
        [XmlIgnore]
        public SceneManager SceneManager
        {
            get { return m_SceneManager; }
            set { m_SceneManager = value; }
        }

        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public bool Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }
        public List<Vector2> Nodes
        {
            get { return m_Nodes; }
            set { m_Nodes = value; }
        }
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }




        /*------------
        Memebr Methods
        ------------*/
        public ShadowCaster()
        {
            m_Nodes = new List<Vector2>();
            m_Center = Vector2.Zero;
            m_Position = Vector2.Zero;

            m_Active = true;
        }

        public void Init()
        {
        }

        // figures out where the center of the shadow object is from node positions
        private void RecalculateCenter()
        {
            m_Center = Vector2.Zero;
            for (int i = 0; i < m_Nodes.Count; ++i)
            {
                m_Center += m_Nodes[i];
            }
            // With no nodes this divides zero by zero, so m_Center becomes NaN.
            m_Center /= m_Nodes.Count;

            m_Center += m_Position;
        }

        public static void InitEffect(GraphicsDevice graphics)
        {
            if (m_Effect == null)
            {
                m_Effect = new BasicEffect(graphics);

                m_Effect.VertexColorEnabled = true;

                m_Effect.World = Matrix.Identity;
                m_Effect.View = Matrix.Identity;
                // Orthographic pixels: x from 0 to SCREEN_WIDTH, y from 0 at the top to
                // SCREEN_HEIGHT at the bottom, depth 0 to 1.
                m_Effect.Projection = Matrix.CreateOrthographicOffCenter(
                    0, Globals.SCREEN_WIDTH,
                    Globals.SCREEN_HEIGHT, 0,
                    0, 1);
            }
        }

        // draws a representation of the shadow object
        public void Draw(SpriteBatch spriteBatch, bool drawNodes)
        {
            PrimitiveLine line = new PrimitiveLine();
            
            line.Colour = Color.Purple;
            
            // Nodes are offsets from Position, so each is shifted into world space for the
            // outline.
            for (int node = 0; node < m_Nodes.Count; ++node)
            {
                line.AddVector(Position + m_Nodes[node]);
            }
            line.Render(spriteBatch);

            if (drawNodes)
            {
                // Only the caster's Position gets a marker, an 8 by 8 square centered on it.
                spriteBatch.Draw(PrimitiveLine.pixel, new Rectangle((int)(m_Position.X - 4), (int)(m_Position.Y - 4), 8, 8), Color.Purple);
            }
        }

        /// <summary>
        /// Scratch vectors reused by CastShadow; lightPosition holds the light in the caster's node
        /// space, relative to Position.
        /// </summary>
        Vector2 lightPosition = new Vector2();
        Vector2 edgeNormal = new Vector2();
        Vector2 lightToCaster = new Vector2();
        public void CastShadow(PointLight light, GraphicsDevice graphics)
        {
            int silhouetteStart = -1;
            int silhouetteEnd = -1;

            lightPosition = light.Position - Position;

            bool curSideFacing = true;
            // Edge i runs between node i and the next node, wrapping from the last back to node 0.
            // curSideFacing is true when the previous edge did not face the light, so
            // silhouetteStart records the first edge of a facing run and silhouetteEnd the first
            // edge after it. If every edge faces the light, or none does, one index stays -1 and
            // nothing is drawn.
            for (int i = 0; i < m_Nodes.Count; ++i)
            {
                int pointIndex = 0;
                if (i != m_Nodes.Count - 1)
                {
                    pointIndex = i + 1;
                }

                Vector2 edge = m_Nodes[i] - m_Nodes[pointIndex];

                // The edge is rotated a quarter turn to get its normal; a positive dot with the
                // direction from the light to the edge midpoint counts as facing.
                edgeNormal = new Vector2(-edge.Y, edge.X);
                edgeNormal.Normalize();

                lightToCaster = (m_Nodes[i] + m_Nodes[pointIndex]) * .5f - lightPosition;
                lightToCaster.Normalize();

                float dot = Vector2.Dot(edgeNormal, lightToCaster);
                if (dot > 0) // facing light
                {
                    if (curSideFacing)
                    {
                        silhouetteStart = i;
                    }
                    curSideFacing = false;
                }
                else        // not facing the light
                {
                    if (!curSideFacing || i == 0)
                    {
                        silhouetteEnd = i;
                    }
                    curSideFacing = true;
                }
            }

            // silhouette found properly, cast the shadow
            if (silhouetteStart != -1 && silhouetteEnd != -1)
            {
                // Counts the nodes from silhouetteStart to silhouetteEnd inclusive, wrapping past
                // the last node. With 4 nodes, start 1 and end 3 give 3 (nodes 1, 2, 3); start 3
                // and end 1 also give 3 (nodes 3, 0, 1), because the wrap pass resets x to -1 and
                // its decrement cancels that pass's increment.
                int lineCount = 1;
                for (int x = silhouetteStart; x != silhouetteEnd; x++)
                {
                    if (x >= m_Nodes.Count)
                    {
                        x = -1;
                        lineCount--;
                    }
                    lineCount++;
                }

                // Two vertices per silhouette node plus an extra pair at each end for the soft
                // fringe; lineCount 3 gives 10 vertices and 8 strip triangles.
                int vertexCount = lineCount * 2 + 4;

                m_Geometry = new VertexPositionColor[vertexCount];

                int filledCount = 0;
                // The inner pairs hold the silhouette nodes in order from silhouetteStart: each
                // node itself, then a copy pushed 2048 units straight away from the light, forming
                // the long sides of the shadow. Pair 0 and the last pair are left for the fringes.
                for (int i = 0; i < vertexCount; i += 2)
                {
                    if (i != 0 && i != vertexCount - 2)
                    {
                        int index = (silhouetteStart + filledCount / 2) % m_Nodes.Count;

                        m_Geometry[i] = new VertexPositionColor(new Vector3(m_Nodes[index], 0),
                            Color.Black);

                        Vector2 lightToNode = m_Nodes[index] - lightPosition;
                        lightToNode.Normalize();
                        m_Geometry[i + 1] = new VertexPositionColor(
                        new Vector3(m_Nodes[index] + lightToNode * 2048, 0), Color.Black);

                        filledCount += 2;
                    }
                }

                // softening the edges
                Vector3 lineDir = m_Geometry[2].Position - m_Geometry[3].Position;
                // The first shadow side runs from its far point to its node; a quarter turn gives
                // the sideways direction. The outer pair goes 8 units one way and the original
                // pair moves 8 the other, making a 16-unit band.
                lineDir = new Vector3(-lineDir.Y, lineDir.X, 0);
                lineDir.Normalize();

                // outer edge
                m_Geometry[0] = new VertexPositionColor(m_Geometry[2].Position + lineDir * 8, Color.Black);
                m_Geometry[1] = new VertexPositionColor(m_Geometry[3].Position + lineDir * 8, Color.Black);
                // inner edge
                m_Geometry[2].Position += lineDir * -8;
                m_Geometry[3].Position += lineDir * -8;

                // other end also
                lineDir = m_Geometry[m_Geometry.Length - 3].Position - m_Geometry[m_Geometry.Length - 4].Position;
                // Here the difference is far point minus node, the reverse of the first end, which
                // flips the sideways direction so both fringes lean the same way relative to the
                // shadow's interior.
                lineDir = new Vector3(-lineDir.Y, lineDir.X, 0);
                lineDir.Normalize();

                // outer edge
                m_Geometry[m_Geometry.Length - 2] = new VertexPositionColor(
                    m_Geometry[m_Geometry.Length - 4].Position + lineDir * 8, Color.Black);
                m_Geometry[m_Geometry.Length- 1] = new VertexPositionColor(
                    m_Geometry[m_Geometry.Length - 3].Position + lineDir * 8, Color.Black);
                // inner edge
                m_Geometry[m_Geometry.Length - 3].Position += lineDir * -8;
                m_Geometry[m_Geometry.Length - 4].Position += lineDir * -8;


                // Only the outer fringe vertices get zero alpha, so with AlphaBlend each fringe
                // fades from black at the inner pair to transparent at the outer pair.
                m_Geometry[0].Color.A = 0;
                m_Geometry[1].Color.A = 0;
                m_Geometry[m_Geometry.Length - 2].Color.A = 0;
                m_Geometry[m_Geometry.Length - 1].Color.A = 0;

                m_Effect.VertexColorEnabled = true;
                m_Effect.TextureEnabled = false;
                // Nodes are local, so World moves them by Position and View applies the camera
                // before the projection set in InitEffect.
                m_Effect.View = SceneManager.Camera.ViewMatrix;
                m_Effect.World = Matrix.CreateTranslation(new Vector3(Position, 0));

                m_Effect.CurrentTechnique.Passes[0].Apply();

                graphics.BlendState = BlendState.AlphaBlend;
                // A strip of N vertices has N - 2 triangles.
                graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_Geometry, 0, m_Geometry.Length - 2);
            }
        }

        public void AddNode(Vector2 v)
        {
            // Appends, because InsertNode treats an index at or past the end as an append.
            InsertNode(v, m_Nodes.Count);
            RecalculateCenter();
        }
        public void InsertNode(Vector2 v, int index)
        {
            // An index at or past the end appends; a negative index reaches List.Insert, which
            // throws ArgumentOutOfRangeException.
            if (index >= m_Nodes.Count)
            {
                m_Nodes.Add(v);
            }
            else
            {
                m_Nodes.Insert(index, v);
            }
            RecalculateCenter();
        }
        public void RemoveNode(Vector2 v)
        {
            // Removes only the first node equal to v and does nothing if none matches; the center
            // is recalculated either way.
            m_Nodes.Remove(v);
            RecalculateCenter();
        }
        public void RemoveNode(int index)
        {
            // An out-of-range index is ignored.
            if (index > -1 && index < m_Nodes.Count)
            {
                m_Nodes.RemoveAt(index);
            }
            RecalculateCenter();
        }

        // mouse selection test for handles
        public int HandleIntersects(Vector2 p)
        {
            Vector2 point = p;
            // The mouse point is mapped from screen to world space before it is compared with node
            // positions.
            point = Vector2.Transform(point, Matrix.Invert(SceneManager.Camera.ViewMatrix));

            // Returns the lowest-index node within 4 world units, or -1 if none is that close.
            for (int i = 0; i < m_Nodes.Count; ++i)
            {
                if(Vector2.Distance(point, Position + m_Nodes[i]) <= 4)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
