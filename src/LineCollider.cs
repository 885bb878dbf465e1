/*
 * A collider shaped as a line segment from V1 to V2. Its direction vector, length and center are
 * computed lazily and cached behind dirty flags. Update compares the end points with the values it
 * last saw and marks all three caches dirty when either end point moved. Unless the collider is
 * broad-phase static, it then rebuilds the list of grid cells the segment crosses.
 * CalculateBroadPhaseAreas walks that grid cell by cell from V1 to V2 and stores one integer ID
 * per cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    public class LineCollider : Collider
    {
        public Vector2 V1;
        public Vector2 V2;

        /// <summary>
        /// These hold the end points as of the last Update that saw them change. All dirty flags
        /// start true, so the first reads compute values even before any movement is detected.
        /// </summary>
        private Vector2 prevV1;
        private Vector2 prevV2;

        private float m_Length;
        private bool m_DirtyLength = true;

        private Vector2 m_Center;
        private bool m_DirtyCenter = true;

        private Vector2 m_LineVector;
        private bool m_DirtyLineVector = true;
        /// <summary>
        /// V1 and V2 are public fields, so changing them does not invalidate this cache, Length or
        /// Center until the next Update runs.
        /// </summary>
        public Vector2 LineVector
        {
            get
            {
                if (m_DirtyLineVector)
                {
                m_LineVector = V2 - V1;
                m_DirtyLineVector = false;
                }
                return m_LineVector;
            }
        }

        public LineCollider()
        {
            this.V1 = Vector2.Zero;
            this.V2 = Vector2.Zero;
            this.m_Type = ColliderType.LINE;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (V1.X != prevV1.X || V2.X != prevV2.X || V1.Y != prevV1.Y || V2.Y != prevV2.Y)
            {
                m_DirtyCenter = true;
                m_DirtyLength = true;
                m_DirtyLineVector = true;
                prevV1 = V1;
                prevV2 = V2;
            }

            // Static colliders keep the cells they already have; moving one does not update its
            // broad-phase areas here.
            if (!BroadPhaseStatic)
            {
                if (m_DirtyCenter || m_DirtyLength || m_DirtyLineVector)
                {
                    CalculateBroadPhaseAreas();
                }
            }
        }
        public override void Draw(SpriteBatch spriteBatch, PrimitiveLine line, bool drawNodes)
        {
            // The colour is only ever set to red here, so a non-colliding line keeps whatever
            // colour the caller left on it.
            if (m_IsColliding)
            {
                line.Colour = Color.Red;
            }
            line.AddVector(V1);
            line.AddVector(V2);
            line.Render(spriteBatch);
            if (drawNodes)
            {
                // Only the V2 end gets a marker, an 8x8 square centred on it.
                spriteBatch.Draw(PrimitiveLine.pixel, new Rectangle((int)(V2.X - 4), (int)(V2.Y - 4), 8, 8), Color.Red);
            }
        }

        /// <summary>
        /// The screen point is mapped to world space with the inverse view matrix. The method
        /// returns 0 within 4 units of V1, 1 within 4 units of V2, otherwise -1. V1 wins when both
        /// are in range.
        /// </summary>
        public override int HandleIntersects(Vector2 p, Camera camera)
        {
            Vector2 worldPoint = Vector2.Transform(p, Matrix.Invert(camera.ViewMatrix));
            if (Vector2.Distance(worldPoint, V1) <= 4.0f)
            {
                return 0;
            }
            else if (Vector2.Distance(worldPoint, V2) <= 4.0f)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        public float Length()
        {
            if (m_DirtyLength)
            {
                m_Length = LineVector.Length();
                m_DirtyLength = false;
            }
            return m_Length;
        }
        public Vector2 Center()
        {
            if (m_DirtyCenter)
            {
                m_Center = (V1 + V2) * 0.5f;
                m_DirtyCenter = false;
            }
            return m_Center;
        }

        //Supercover (Bresenham) Grid Walk Algorithm
        public override void CalculateBroadPhaseAreas()
        {
            if (!CollisionManager.BroadPhaseEnabled)
                return;

            BroadPhaseAreas.Clear();

            // Cell IDs are row-major: cellX + cellY * (worldWidth / CellSize). For example, with a
            // cell size of 100 there are 360 columns, so cell (3, 2) gets 3 + 2*360 = 723.
            int worldWidth = 36000;
            float CellSize = CollisionManager.BroadPhaseCellSize;

            float x0 = V1.X;
            float y0 = V1.Y;
            float x1 = V2.X;
            float y1 = V2.Y;

            int cellX = (int)Math.Floor(x0 / CellSize);
            int cellY = (int)Math.Floor(y0 / CellSize);
            int lastCellX = (int)Math.Floor(x1 / CellSize);
            int lastCellY = (int)Math.Floor(y1 / CellSize);

            // A step of 0 means the segment doesn't move along that axis.
            int stepX = x0 < x1 ? 1 : (x0 > x1 ? -1 : 0);
            int stepY = y0 < y1 ? 1 : (y0 > y1 ? -1 : 0);

            float cellLeft = CellSize * cellX;
            float cellRight = cellLeft + CellSize;
            // tMaxX is the fraction of the segment, from 0 to 1, at which the line first crosses a
            // vertical cell edge. For example, with a cell size of 100, x0=50 and x1=250, it is
            // (100-50)/200 = 0.25. If x0 equals x1, the float division gives infinity, so X never
            // advances.
            float tMaxX = ((x0 > x1 ? x0 - cellLeft : cellRight - x0) / Math.Abs(x1 - x0));

            float cellUp = CellSize * cellY;
            float cellDown = cellUp + CellSize;
            float tMaxY = ((y0 > y1 ? y0 - cellUp : cellDown - y0) / Math.Abs(y1 - y0));

            // tDelta is the fraction of the segment needed to cross one whole cell; in the example
            // above it is 100/200 = 0.5.
            float tDeltaX = CellSize / Math.Abs(x1 - x0);
            float tDeltaY = CellSize / Math.Abs(y1 - y0);
            bool done = false;
            do
            {
                int cellId = (int)(cellX + (cellY * (worldWidth / CellSize)));
                BroadPhaseAreas.Add(cellId);
                // The walk advances along whichever axis hits its next cell edge first, with ties
                // going to X. It stops the first time the chosen axis is already at its last cell.
                // A zero-length line records just its one cell.
                if (tMaxX <= tMaxY)
                {
                    if (cellX == lastCellX)
                    {
                        return;
                    }
                    else
                    {
                        tMaxX += tDeltaX;
                        cellX += stepX;
                    }
                }
                else
                {
                    if (cellY == lastCellY)
                    {
                        return;
                    }
                    else
                    {
                        tMaxY += tDeltaY;
                        cellY += stepY;
                    }
                }
            } while (!done);
        }
    }
}
