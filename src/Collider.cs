/*
 * Defines the state shared by every collider, plus a circle-shaped collider. Each instance takes a
 * unique ID from a static counter when it is constructed. Update clears the list of touching IDs.
 * ApplyCollision records the other collider's ID for each valid response and sums push directions
 * and magnitudes into the response accumulator, which ClearResponseAccumulator resets.
 * CircleCollider also works out which broad-phase grid cells its bounding square covers,
 * recomputing them only when its centre has moved.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    public abstract class Collider
    {
        /// <summary>
        /// Shared by all subclasses and never decremented, so IDs stay unique for the life of the
        /// process and are not reused after a collider is removed.
        /// </summary>
        protected static int m_IDCOUNTER;

        protected float m_Mass;
        public float Mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        protected ColliderType m_Type;
        public ColliderType Type
        {
            get { return m_Type; }
        }

        protected CollisionGroup m_GroupID;
        public CollisionGroup GroupID
        {
            get { return m_GroupID; }
            set { m_GroupID = value; }
        }

        protected int m_Tag;
        public int Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        protected bool m_IsColliding;
        public bool IsColliding
        {
            get { return m_IsColliding; }
            set { m_IsColliding = value; }
        }

        protected CollisionResponse m_ResponseAccumulator = new CollisionResponse();
        public CollisionResponse ResponseAccumulator
        {
            get { return m_ResponseAccumulator; }
        }

        protected Vector2 m_LastCollisionNormal;
        public Vector2 LastCollisionNormal
        {
            get { return m_LastCollisionNormal; }
            set { m_LastCollisionNormal = value; }
        }

        protected CollisionGroup m_LastCollisionGroup;
        public CollisionGroup LastCollisionGroup
        {
            get { return m_LastCollisionGroup; }
            set { m_LastCollisionGroup = value; }
        }

        protected int m_LastCollisionTag;
        public int LastCollisionTag
        {
            get { return m_LastCollisionTag; }
            set { m_LastCollisionTag = value; }
        }

        public List<CollisionGroup> m_Disregard = new List<CollisionGroup>();

        protected List<int> m_CollidingIDs;

        protected int m_ColliderID;
        public int ColliderID
        {
            get { return m_ColliderID; }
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

        /// <summary>
        /// When true, Update leaves BroadPhaseAreas as last computed even if the centre moves, so a
        /// static collider only needs its areas worked out once.
        /// </summary>
        public bool BroadPhaseStatic = false;
        public List<int> BroadPhaseAreas = new List<int>();

        /// <summary>
        /// Defaults: active, mass 1, and tag -1, the value ApplyCollision treats as meaning no tag
        /// has been recorded yet.
        /// </summary>
        public Collider()
        {
            m_ColliderID = m_IDCOUNTER;
            m_IDCOUNTER++;
            m_CollidingIDs = new List<int>();
            m_Active = true;
            m_Mass = 1.0f;
            m_Tag = -1;
            m_LastCollisionTag = -1;
        }

        /// <summary>
        /// Resets the per-frame contact record; overrides must call this base method, or
        /// IsCollidingWith keeps reporting contacts from earlier frames.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            m_IsColliding = false;
            m_CollidingIDs.Clear();
        }

        public void ClearResponseAccumulator()
        {
            m_ResponseAccumulator.Reset();
        }

        /// <summary>
        /// Ignores invalid responses and inactive colliders. The other collider's ID is whichever
        /// of A and B is not this one. A sensor on either side still marks the accumulator valid
        /// and records the contact, but it adds no push and leaves the last normal, group and tag
        /// unchanged.
        /// </summary>
        public void ApplyCollision(CollisionResponse response)
        {
            if (response.ValidCollision && m_Active)
            {
                m_CollidingIDs.Add(response.ColliderIDA == m_ColliderID ? response.ColliderIDB : response.ColliderIDA);
                m_ResponseAccumulator.ValidCollision = true;
                if (response.GroupIDA != CollisionGroup.SENSOR && response.GroupIDB != CollisionGroup.SENSOR)
                {
                    // Directions are summed and then renormalised while magnitudes simply add, so
                    // contacts pushing along (1, 0) and (0, 1) give about (0.707, 0.707).
                    m_ResponseAccumulator.Direction += response.Direction;           
                    m_ResponseAccumulator.Magnitude += response.Magnitude;
                    // Opposite directions that add up to zero are left at zero, since normalising a
                    // zero vector gives NaN.
                    if (m_ResponseAccumulator.Direction != Vector2.Zero)
                        m_ResponseAccumulator.Direction.Normalize();
                    m_LastCollisionNormal = m_ResponseAccumulator.Direction;
                    m_LastCollisionGroup = response.ColliderIDA == m_ColliderID ? response.GroupIDB : response.GroupIDA;

                    // Keeps the other collider's first tag seen until it is reset to -1; it is not
                    // cleared in this class.
                    if (m_LastCollisionTag == -1)
                    {
                        m_LastCollisionTag = response.ColliderIDA == m_ColliderID ? response.TagB : response.TagA;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search of the IDs recorded since the last Update.
        /// </summary>
        public bool IsCollidingWith(int id)
        {
            for (int i = 0; i < m_CollidingIDs.Count; i++)
            {
                if (m_CollidingIDs[i] == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the accumulator with its direction renormalised, skipping the zero vector for
        /// the same reason ApplyCollision does.
        /// </summary>
        private CollisionResponse QueryResponseAccumulator()
        {
            if (m_ResponseAccumulator.ValidCollision)
            {
                if (m_ResponseAccumulator.Direction.X != 0.0f || m_ResponseAccumulator.Direction.Y != 0.0f)
                {
                    m_ResponseAccumulator.Direction.Normalize();
                }
            }
            return m_ResponseAccumulator;
        }

        public abstract void Draw(SpriteBatch spriteBatch, PrimitiveLine line, bool drawNodes);
        public abstract int HandleIntersects(Vector2 p, Camera camera);
        public abstract void CalculateBroadPhaseAreas();
    }

    public class CircleCollider : Collider
    {
        private Vector2 m_Offset;
        public Vector2 Offset
        {
            get { return this.m_Offset; }
            set { this.m_Offset = value; }
        }

        private Vector2 m_Center;
        public Vector2 Center
        {
            get { return this.m_Center; }
            set { this.m_Center = value; }
        }

        private float m_Radius;
        public float Radius
        {
            get { return this.m_Radius; }
            set { this.m_Radius = value; }
        }

        private Vector2 m_PrevCenter;

        public CircleCollider()
        {
            m_Offset = Vector2.Zero;
            m_Center = Vector2.Zero;
            m_Radius = 1.0f;
            m_Type = ColliderType.CIRCLE;
        }

        /// <summary>
        /// Recomputes broad-phase cells only when the centre has changed since the last Update.
        /// m_PrevCenter starts at the origin, so a circle still centred there is not recomputed by
        /// this path.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (m_PrevCenter.X != m_Center.X || m_PrevCenter.Y != m_Center.Y)
            {
                if (!BroadPhaseStatic)
                {
                    BroadPhaseAreas.Clear();
                    CalculateBroadPhaseAreas();
                }
                m_PrevCenter = m_Center;
            }
        }
        /// <summary>
        /// Sets the line colour to red only while colliding; otherwise the circle is drawn, as 16
        /// segments, in whatever colour the shared line already has.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, PrimitiveLine line, bool drawNodes)
        {
            if (m_IsColliding)
                line.Colour = Color.Red;

            line.Position = m_Center;
            line.CreateCircle(m_Radius, 16);
            line.Render(spriteBatch);
        }

        public override int HandleIntersects(Vector2 p, Camera camera)
        {
            return -1;
        }

        /// <summary>
        /// Lists every grid cell touched by the circle's bounding square, not only the cells the
        /// circle itself overlaps. If broad phase is disabled it returns and leaves the list
        /// unchanged.
        /// </summary>
        public override void CalculateBroadPhaseAreas()
        {
            if (!CollisionManager.BroadPhaseEnabled)
                return;

            BroadPhaseAreas.Clear();
            {
                float levelWidth = 36000.0f;
                float cellSize = CollisionManager.BroadPhaseCellSize;

                #region Fast

                // Floor rather than truncation keeps negative coordinates in the cell to their
                // left, so -0.5 cells maps to -1, not 0.
                int xs = (int)System.Math.Floor((m_Center.X - m_Radius) / cellSize);
                int xe = (int)System.Math.Floor((m_Center.X + m_Radius) / cellSize);
                int ys = (int)System.Math.Floor((m_Center.Y - m_Radius) / cellSize);
                int ye = (int)System.Math.Floor((m_Center.Y + m_Radius) / cellSize);

                for (int x = xs; x <= xe; x++)
                {
                    for (int y = ys; y <= ye; y++)
                    {
                        // Row-major index with levelWidth / cellSize cells per row. With a cell
                        // size of 1000 there are 36 cells per row, and a circle at (1500, 2500)
                        // with radius 100 covers only x 1 and y 2, giving the single index 1 + 2 ×
                        // 36 = 73.
                        int cellIndex = (int)(x + (y * (levelWidth / cellSize)));
                        BroadPhaseAreas.Add(cellIndex);
                    }
                }

                #endregion
            }
        }
    }
}
