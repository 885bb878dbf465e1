/*
 * Keeps a boundary made of nodes stored relative to the limiter's position, draws them as a yellow
 * polyline, and pushes the player away when it is on the wrong side of the line. CheckPlayer moves
 * the ship into local space and picks the two nodes closest to it in X. It interpolates the line's
 * height at the ship's X and, if that height exceeds the ship's Y, adds acceleration toward larger
 * Y and makes the ship sputter. AddNode and both RemoveNode overloads edit the node list, and
 * HandleIntersects turns a screen point into a node index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class HeightLimiter
    {
        Vector2 m_Position;
        List<Vector2> m_NodeList;
        bool m_Selected;

        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        /// <summary>
        /// Returns the live list, so callers that add or move entries change the limiter directly;
        /// node coordinates are offsets from Position.
        /// </summary>
        public List<Vector2> NodeList
        {
            get { return m_NodeList; }
        }

        /// <summary>
        /// Selection is runtime state only and is not written when the limiter is serialized to
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        /// <summary>
        /// Initializes defaults
        /// </summary>
        public HeightLimiter() 
        {
            m_NodeList = new List<Vector2>();
        }

        /// <summary>
        /// Draws object
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="line"></param>
        public void Draw(SpriteBatch spriteBatch, PrimitiveLine line)
        {
            // The PrimitiveLine is passed in and may still hold points from an earlier draw, so it
            // is emptied before this limiter's nodes are added in list order.
            line.ClearVectors();
            line.Position = Position;
     
            // Draw a line connecting the nodes
            line.Colour = Color.Yellow;

            for (int i = 0; i < m_NodeList.Count; i++)
            {
                line.AddVector(m_NodeList[i]);
            }

            line.Render(spriteBatch);
            
        }

        /// <summary>
        /// Does the player crash into the limiter
        /// </summary>
        /// <param name="player"></param>
        public void CheckPlayer(PlayerShip player)
        {
            // The player is compared in the limiter's own space, where the nodes are.
            Vector2 playerPosition = player.Position - m_Position;

            // A limiter with no nodes has no line yet.
            if (m_NodeList.Count == 0)
                return;

            // If the ship is not colliding with us return
            if (playerPosition.X > m_NodeList[m_NodeList.Count - 1].X)
                return;
            // With the previous check, only ships between the first and last node in X are tested,
            // so nodes are expected in increasing X order.
            if (playerPosition.X < m_NodeList[0].X)
                return;

            // Get the 2 closest nodes to the object
            int closeNode1 = -1;
            int closeNode2 = -1;
            float distance1 = 9999;
            float distance2 = 9999;

            for (int i = 0; i < m_NodeList.Count; i++)
            {
                float distance = MathHelper.Distance(m_NodeList[i].X, playerPosition.X);

                if (distance < distance1)
                {
                    // Shift nodes over a spot
                    distance2 = distance1;
                    closeNode2 = closeNode1;

                    closeNode1 = i;
                    distance1 = distance;
                }
                else if (distance < distance2)
                {
                    closeNode2 = i;
                    distance2 = distance;
                }
            }

            // With a single node no second node is ever found, so the test ends here.
            if (closeNode1 == -1 || closeNode2 == -1)
                return;
            
            // Interpolate between the two points, by their horizontal gap
            distance1 = MathHelper.Distance(m_NodeList[closeNode1].X, m_NodeList[closeNode2].X);

           float lineHeight = 0;

           // Example: nodes (0,100) and (100,200), ship at local X 25. Node 0 is nearest,
           // distance1 becomes 100, t is 0.25 and lineHeight is 125, so a ship with Y 110 is
           // pushed.
           if (m_NodeList[closeNode1].X < m_NodeList[closeNode2].X)
           {
            lineHeight = MathHelper.Lerp(m_NodeList[closeNode1].Y,
                m_NodeList[closeNode2].Y,
                (playerPosition.X - m_NodeList[closeNode1].X) / distance1);
           }
           else
           {
            lineHeight = MathHelper.Lerp(m_NodeList[closeNode2].Y,
                m_NodeList[closeNode1].Y,
                (playerPosition.X - m_NodeList[closeNode2].X) / distance1);
           }

            if (lineHeight > playerPosition.Y)
            {
                player.Acceleration += new Vector2(0, 1600);
                player.Sputter();
            }
        }

        public bool AddNode(Vector2 node)
        {
            m_NodeList.Add(node);
            return true;
        }

        public bool RemoveNode(Vector2 node)
        {
            return m_NodeList.Remove(node);
        }

        public bool RemoveNode(int index)
        {
            // Out-of-range indices, including the -1 that HandleIntersects returns on a miss,
            // leave the list unchanged and return false.
            if (index > -1 && index < m_NodeList.Count)
            {
                m_NodeList.RemoveAt(index);
                return true;
            }
            return false;
        }

        public int HandleIntersects(Vector2 p, Camera camera)
        {
            // The inverse view matrix takes the screen point into world space, and each node is
            // offset by Position before the distance test.
            Vector2 worldPoint = Vector2.Transform(p, Matrix.Invert(camera.ViewMatrix));

            for (int i = 0; i < m_NodeList.Count; i++)
            {
                // The first node within 4 world units wins, so overlapping nodes resolve to the
                // lower index.
                if (Vector2.Distance(worldPoint, Position + m_NodeList[i]) <= 4)
                    return i;
            }

            return -1;
        }
    }
}
