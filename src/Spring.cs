/*
 * Keeps two Mass nodes at a rest distance by moving their positions directly on each update, not
 * by applying forces. Update measures the gap and splits the error between two free nodes. If one
 * node is an anchor, the free node takes all of the error, and if both are anchors neither moves.
 * Draw shows the link as a black line.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class Spring
    {
        private Mass m_StartNode;
        private Mass m_EndNode;
        private float m_RestLength;
        private float m_MinLength;
        private float m_MaxLength;
        private float m_K;

        public Mass StartNode
        {
            get
            {
                return m_StartNode;
            }
            set
            {
                m_StartNode = value;
            }
        }

        public Mass EndNode
        {
            get
            {
                return m_EndNode;
            }
            set
            {
                m_EndNode = value;
            }
        }

        public float RestLength
        {
            get
            {
                return m_RestLength;
            }
            set
            {
                m_RestLength = value;
            }
        }

        public float MinLength
        {
            get
            {
                return m_MinLength;
            }
            set
            {
                m_MinLength = value;
            }
        }

        public float MaxLength
        {
            get
            {
                return m_MaxLength;
            }
            set
            {
                m_MaxLength = value;
            }
        }

        public float K
        {
            get
            {
                return m_K;
            }
            set
            {
                m_K = value;
            }
        }

        private Vector2 normal = new Vector2();
        private Vector2 correction = new Vector2();

        public Spring(float restLength, float minLength, float maxLength, float K)
        {
            m_RestLength    = restLength;
            m_MinLength     = minLength;
            m_MaxLength     = maxLength;
            m_K             = K;
        }

        public void Update(GameTime gameTime)
        {
            float length = Vector2.Distance(m_StartNode.Position, m_EndNode.Position);
            // Positive when the spring is stretched, negative when it is compressed.
            float x = length - RestLength;

            normal = m_StartNode.Position - m_EndNode.Position;
            // With the two nodes at the same spot there is no direction, so nothing is moved.
            if (normal != Vector2.Zero)
                normal.Normalize();

            // Half the error along the end-to-start direction, e.g. a rest length of 10 and a
            // length of 14 give a correction of length 2.
            correction = normal * 0.5f * x;

            // With one anchor, the free node takes the whole error by doubling the half
            // correction; in the example it moves 4 toward the other node.
            if (m_StartNode.IsAnchor)
            {
                if (!m_EndNode.IsAnchor)
                    m_EndNode.Position += correction * 2;
            }
            else if (m_EndNode.IsAnchor)
            {
                m_StartNode.Position += correction * -2;
            }
            else
            {
                // With both nodes free, each moves 2 toward the other in the example, restoring
                // the length of 10.
                m_StartNode.Position += correction * -1;
                m_EndNode.Position += correction;
            }
        }

        public void Draw(SpriteBatch spriteBatch, PrimitiveLine line)
        {
            line.Colour = Color.Black;
            // Cleared first so the line holds only this spring's two points.
            line.ClearVectors();
            line.AddVector(StartNode.Position);
            line.AddVector(EndNode.Position);
            line.Render(spriteBatch);
        }
    }
}
