/*
 * An editable polyline whose nodes are stored as offsets from a shared Position, so changing
 * Position moves the whole chain. Draw and HandleIntersects both add Position back to each node.
 * Draw renders the nodes as connected red segments, and HandleIntersects finds a node near a
 * screen point. Selected is marked XmlIgnore.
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
    public class NodeChain
    {
        private Vector2 m_Position;
        public Vector2 Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        /// <summary>
        /// NodeList hands out this same list, so changes callers make to it change the chain.
        /// </summary>
        private List<Vector2> m_NodeList;
        public List<Vector2> NodeList
        {
            get
            {
                return m_NodeList;
            }
        }

        private bool m_Selected;
        [XmlIgnore]
        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                m_Selected = value;
            }
        }
        public NodeChain()
        {
            this.m_NodeList = new List<Vector2>();
        }
        public void Draw(SpriteBatch spriteBatch, PrimitiveLine line)
        {
            // The PrimitiveLine is passed in, so it is cleared first; otherwise points left on it
            // from earlier drawing would be drawn again.
            line.ClearVectors();
            line.Position = this.Position;
            line.Colour = Color.Red;
            for (int i = 0; i < this.m_NodeList.Count; i++)
            {
                line.AddVector(this.m_NodeList[i]);
            }
            line.Render(spriteBatch);
        }
        public bool AddNode(Vector2 node)
        {
            this.m_NodeList.Add(node);
            return true;
        }
        public bool RemoveNode(Vector2 node)
        {
            // Removes only the first node equal to the given value and returns false if none
            // matches.
            return this.m_NodeList.Remove(node);
        }
        public bool RemoveNode(int index)
        {
            // An out-of-range index returns false instead of throwing.
            if (index > -1 && index < m_NodeList.Count)
            {
                this.m_NodeList.RemoveAt(index);
                return true;   
            }
            return false;
        }
        public int HandleIntersects(Vector2 p, Camera camera)
        {
            Vector2 worldPoint = Vector2.Transform(p, Matrix.Invert(camera.ViewMatrix));
            
            // Returns the first node within 4 world units, so overlapping nodes resolve to the
            // lowest index.
            for (int i = 0; i < m_NodeList.Count; i++)
            {
                if (Vector2.Distance(worldPoint, this.Position + m_NodeList[i]) <= 4.0f)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
