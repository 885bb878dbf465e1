/*
 * Keeps the scene's list of colliders and, on each Update, drops those flagged ToBeRemoved and
 * then tests pairs for contact. DoCollision copies the list into a reusable array and culls
 * colliders far from the camera. It then skips same-group pairs, pairs excluded by either
 * disregard list, and pairs sharing no broad-phase area, runs Collision.CheckCollision on the
 * rest, and hands the response to both colliders. Until Init runs, Update, Draw and every add or
 * remove call return without effect. Camera must be set before Update, because DoCollision reads
 * its position.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace RotorGame
{
    public class CollisionManager
    {
        #region Broad Phase
        /// <summary>
        /// Static, so it is shared by every manager. When false, DoCollision and CheckBroadPhase
        /// treat every pair as sharing an area.
        /// </summary>
        public static bool BroadPhaseEnabled = true;
        /// <summary>
        /// Used here only to space the debug grid in Draw; DoCollision compares each collider's own
        /// BroadPhaseAreas instead.
        /// </summary>
        public static int BroadPhaseCellSize = 256;
          #endregion

        /// <summary>
        /// Set by Init and Clear. While false, the manager ignores updates, draws and list changes.
        /// </summary>
        private bool m_Initialized;
        private Game m_Game;
        private Camera m_Camera;

        private List<Collider> m_Colliders;

        /// <summary>
        /// Returns the same list object the manager iterates, not a copy.
        /// </summary>
        public List<Collider> Colliders
        {
            get { return m_Colliders; }
        }

        public Camera Camera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public CollisionManager(Game game)
        {
            m_Initialized = false;
            m_Colliders = new List<Collider>();
            m_Game = game;
        }

        public bool Init()
        {
            m_Initialized = true;
            return true;
        }

        public void Update(GameTime gameTime)
        {
            if (!m_Initialized)
                return;

            // Check for colliders to remove and remove them
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                // Stepping i back after RemoveAt revisits the slot the next element shifted into.
                // With flags on indices 2 and 3, removing 2 moves the old 3 into slot 2, which is
                // then checked again.
                if (m_Colliders[i].ToBeRemoved)
                {
                    m_Colliders.RemoveAt(i);
                    i--;
                }
            }

            // Calculate collisions
            DoCollision();
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Camera camera, bool drawNodes)
        {
            if (!m_Initialized)
                return;

            // Render colliders
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend,
                SamplerState.LinearWrap, DepthStencilState.Default,
                RasterizerState.CullCounterClockwise, null, camera.ViewMatrix);
            // One line object serves every collider. Its position and vectors are cleared before
            // each collider draws, so shapes do not chain onto each other.
            PrimitiveLine renderPrimLine = new PrimitiveLine();
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                renderPrimLine.Position = Vector2.Zero;
                renderPrimLine.ClearVectors();
                m_Colliders[i].Draw(spriteBatch, renderPrimLine, drawNodes);
            }

            // Render broad phase indicators
            renderPrimLine.Position = Vector2.Zero;
            renderPrimLine.Colour = Color.White;
            // Vertical lines at x = i × BroadPhaseCellSize for i from -1000 to 999, each spanning
            // ±4096 cells. With 256-unit cells, i = 1 draws x = 256 from y = -1,048,576 to
            // 1,048,576.
            for (int i = -1000; i < 1000; i++)
            {
                renderPrimLine.ClearVectors();
                renderPrimLine.AddVector(new Vector2(i, -4096) * BroadPhaseCellSize);
                renderPrimLine.AddVector(new Vector2(i, 4096) * BroadPhaseCellSize);
                renderPrimLine.Render(spriteBatch);
            }
            // Horizontal counterpart of the loop above.
            for (int i = -1000; i < 1000; i++)
            {
                renderPrimLine.ClearVectors();
                renderPrimLine.AddVector(new Vector2(-4096, i) * BroadPhaseCellSize);
                renderPrimLine.AddVector(new Vector2(4096, i) * BroadPhaseCellSize);
                renderPrimLine.Render(spriteBatch);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Per-frame snapshot of m_Colliders. Culled entries are set to null, so later iterations
        /// skip them. CheckBroadPhase indexes this array rather than the list.
        /// </summary>
        private Collider[] collidersToCheck = new Collider[0];
        /// <summary>
        /// Reset at the start of DoCollision and incremented once per narrow-phase test.
        /// </summary>
        private int checkCount; // used for testing performance
        // test up here as not to create new one every instance of since new ones are created and removed far too much here
        private Collider collider1;
        private Collider collider2;
        /// <summary>
        /// One response object reused for every pair. It is Reset once per frame, and
        /// ValidCollision is cleared before each check.
        /// </summary>
        private CollisionResponse response = new CollisionResponse();
        private CircleCollider testCircle = new CircleCollider();
        private LineCollider testLine = new LineCollider();
        private Vector2 v1;
        private Vector2 v2;
        
        /// <summary>
        /// Tests each unordered pair at most once: i runs over the snapshot and j only over earlier
        /// entries. Because the loops read the copied array, a response call that adds to or
        /// removes from m_Colliders does not change this pass.
        /// </summary>
        public void DoCollision()
        {
            // reset stuff for next frame
            checkCount = 0;
            response.Reset();

            // resize temp collider array and fill it up
            Array.Resize<Collider>(ref collidersToCheck, m_Colliders.Count);
            m_Colliders.CopyTo(collidersToCheck);
            Vector2 cameraPos = Camera.Position;

            // loop through all colliders, checking to see which are on screen and dumping those that are not
            for (int i = 0; i < collidersToCheck.Length; i++)
            {
                if (collidersToCheck[i] != null)
                {
                    collider1 = collidersToCheck[i];

                    // Circles are dropped when the truncated centre plus the camera position
                    // exceeds 1280 in X or 720 in Y, in absolute value. Example: camera X = -1000
                    // and centre X = 2300 give |2300 - 1000| = 1300 > 1280, so the circle is
                    // culled.
                    if ((testCircle = collider1 as CircleCollider) != null)
                    {
                        if ((Math.Abs((int)testCircle.Center.X + (int)cameraPos.X) > 1280) ||
                            (Math.Abs((int)testCircle.Center.Y + (int)cameraPos.Y) > 720))
                        {
                            collidersToCheck[i] = null;
                            continue;
                        }
                    }
                    else
                    {           
                        // Any collider that is not a CircleCollider is treated as a LineCollider
                        // here.
                        testLine = collider1 as LineCollider;
                        v1 = testLine.V1;
                        v2 = testLine.V2;
                        // A line is dropped only when both endpoints lie beyond 960 on the same
                        // axis. Example with camera (0,0): V1 = (1000,0) and V2 = (500,0) is kept,
                        // because V2's X of 500 is within 960.
                        if ((Math.Abs((int)v1.X + (int)cameraPos.X) > 960 && Math.Abs((int)v2.X + (int)cameraPos.X) > 960) ||
                            (Math.Abs((int)v1.Y + (int)cameraPos.Y) > 960 && Math.Abs((int)v2.Y + (int)cameraPos.Y) > 960))
                        {
                            collidersToCheck[i] = null;
                            continue;
                        }
                    }
                    // Entries before i have already been culled or kept by their own outer pass,
                    // and culling here nulls entries the same way.
                    for (int j = 0; j < i; j++)
                    {
                        if (collidersToCheck[j] != null)
                        {
                            collider2 = collidersToCheck[j];

                            if ((testCircle = collider2 as CircleCollider) != null)
                            {
                                if ((Math.Abs((int)testCircle.Center.X + (int)cameraPos.X) > 1280) ||
                                    (Math.Abs((int)testCircle.Center.Y + (int)cameraPos.Y) > 720))
                                {
                                    collidersToCheck[j] = null;
                                    continue;
                                }
                            }
                            else
                            {
                                testLine = collider2 as LineCollider;
                                v1 = testLine.V1;
                                v2 = testLine.V2;
                                if ((Math.Abs((int)v1.X + (int)cameraPos.X) > 960 && Math.Abs((int)v2.X + (int)cameraPos.X) > 960) ||
                                    (Math.Abs((int)v1.Y + (int)cameraPos.Y) > 960 && Math.Abs((int)v2.Y + (int)cameraPos.Y) > 960))
                                {
                                    collidersToCheck[j] = null;
                                    continue;
                                }
                            }

                            // Same-group pairs are skipped unless the group is TERRAIN or SENSOR.
                            CollisionGroup groupA = collider1.GroupID;
                            CollisionGroup groupB = collider2.GroupID;

                            // group sanity checks
                            if (groupB != groupA // (if the groups are the same, no collision can happen -- with the exceptions below, of course...)
                                || groupB == CollisionGroup.TERRAIN // (special case, Terrain colliders *always* "collide")
                                || groupB == CollisionGroup.SENSOR) // (special case, Sensor colliders *always* "collide")
                            {
                                // GROUP_DISREGARD HANDLING CONDITIONS
                                bool disregard = false;
                                // Either side listing the other's group in m_Disregard cancels the
                                // pair. Collider1's list is checked first.
                                for (int dis = 0; dis < collider1.m_Disregard.Count; dis++)
                                {
                                    if (collider1.m_Disregard[dis] == groupB)
                                    {
                                        disregard = true;
                                        break;
                                    }
                                }

                                // check the second collider to make sure it doesnt disregard the first object group
                                if (!disregard)
                                {
                                    disregard = false;
                                    for (int dis = 0; dis < collider2.m_Disregard.Count; dis++)
                                    {
                                        if (collider2.m_Disregard[dis] == groupA)
                                        {
                                            disregard = true;
                                            break;
                                        }
                                    }
                                    
                                    // do the collision test if we are not disregarding
                                    if (!disregard)
                                    {
                                        // broad phase condition checks; with the broad phase off
                                        // every pair is tested
                                        disregard = BroadPhaseEnabled;
                                        // With the broad phase on, the pair starts disregarded and
                                        // is cleared by the first shared area. Areas {3,4} and
                                        // {4,9} match on 4, so the pair is tested, while {3} and
                                        // {9} skip it. A collider with no areas never shares one.
                                        // With the broad phase off, disregard starts false and
                                        // these loops never set it.
                                        int area = 0;
                                        for (int k = 0; k < collider1.BroadPhaseAreas.Count; k++)
                                        {
                                            area = collider1.BroadPhaseAreas[k];
                                            for (int h = 0; h < collider2.BroadPhaseAreas.Count; h++)
                                            {
                                                // if we are in the same broad phase cell, don't disregard the collision test
                                                if (area == collider2.BroadPhaseAreas[h])
                                                {
                                                    disregard = false;
                                                    break;
                                                }

                                                if (!disregard)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        
                                        if (!disregard)
                                        {
                                            // The actual collider check
                                            // reset response data first
                                            response.ValidCollision = false;

                                            // Only a valid contact marks both colliders as
                                            // colliding. Collider1 (index i) receives the response
                                            // as it is, and collider2 receives response.Inverse().
                                            Collision.CheckCollision(collider1, collider2, ref response);
                                            checkCount++;

                                            if (response.ValidCollision)
                                            {
                                                collidersToCheck[i].IsColliding = true;
                                                collidersToCheck[j].IsColliding = true;
                                                collidersToCheck[i].ApplyCollision(response);
                                                collidersToCheck[j].ApplyCollision(response.Inverse());
                                            }
                                        }
                                    }
                                }
                            }              
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs Init after emptying the list, so a manager that was never initialized ends up
        /// initialized.
        /// </summary>
        public void Clear()
        {
            m_Colliders.Clear();
            Init();
        }

        /// <summary>
        /// Unlike Clear, does nothing before Init and leaves m_Initialized unchanged.
        /// </summary>
        public void Destroy()
        {
            if (!m_Initialized)
                return;
            m_Colliders.Clear();
        }

        #region Adding and Removing
        /// <summary>
        /// Sets the object's back-reference and registers the colliders the object holds at this
        /// moment. Colliders added to obj.m_Colliders later need a separate AddCollider call.
        /// </summary>
        public void AddSceneObject(SceneObject obj)
        {
            if (!m_Initialized)
                return;

            obj.m_CollisionManager = this;
            for (int i = 0; i < obj.m_Colliders.Count; i++)
            {
                AddCollider(obj.m_Colliders[i]);
            }
        }

        /// <summary>
        /// There is no duplicate check: a collider added twice appears twice in the snapshot and
        /// the pair tests.
        /// </summary>
        public void AddCollider(Collider collider)
        {
            if (!m_Initialized)
                return;
            m_Colliders.Add(collider);
        }

        /// <summary>
        /// List.Remove drops only the first occurrence of each collider, and colliders not in the
        /// list are ignored.
        /// </summary>
        public void RemoveSceneObject(SceneObject obj)
        {
            if (!m_Initialized)
                return;

            for (int i = 0; i < obj.m_Colliders.Count; i++) 
            {
                m_Colliders.Remove(obj.m_Colliders[i]);
            }
        }

        public void RemoveCollider(Collider collider)
        {
            if (!m_Initialized)
                return;
            m_Colliders.Remove(collider);
        }

        /// <summary>
        /// Out-of-range indices, negative ones included, are ignored rather than throwing.
        /// </summary>
        public void RemoveCollider(int index)
        {
            if (!m_Initialized)
                return;

            if (index > -1 && index < m_Colliders.Count)
                m_Colliders.RemoveAt(index);
        }

        /// <summary>
        /// Apply a force to all colliders
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="force"></param>
        public void ApplyGlobalForce(Vector2 origin, float force)
        {
            // A local response, separate from the shared field DoCollision uses. Magnitude is the
            // same for every collider regardless of distance; only Direction changes.
            CollisionResponse response = new CollisionResponse();
            response.Magnitude = force;
            response.ValidCollision = true;
            for (int i = 0; i < m_Colliders.Count; i++)
            {
                if (m_Colliders[i].Type == ColliderType.LINE)
                {
                    // Direction runs from the collider toward origin, using a line's midpoint or a
                    // circle's centre. A circle at (3,4) with origin (0,0) gives (-3,-4),
                    // normalized to (-0.6,-0.8).
                    response.Direction = origin - ((m_Colliders[i] as LineCollider).V1 + (m_Colliders[i] as LineCollider).V2) * 0.5f;
                }
                else if (m_Colliders[i].Type == ColliderType.CIRCLE)
                {
                    response.Direction = origin - (m_Colliders[i] as CircleCollider).Center;
                }
                // A collider sitting exactly on origin gives a zero vector, which is left as it is
                // since normalizing it produces NaN components.
                if (response.Direction != Vector2.Zero)
                    response.Direction.Normalize();
                m_Colliders[i].ApplyCollision(response);
            }
        }
        #endregion

        /// <summary>
        /// The indices refer to the collidersToCheck snapshot from the latest DoCollision, not to
        /// Colliders, and both entries must be non-null. Returns true when the broad phase is off
        /// or the two colliders share any area.
        /// </summary>
        public bool CheckBroadPhase(int colliderIndexA, int colliderIndexB)
        {
            if (!BroadPhaseEnabled)
                return true;
            for (int i = 0; i < collidersToCheck[colliderIndexA].BroadPhaseAreas.Count; i++)
            {
                for (int j = 0; j < collidersToCheck[colliderIndexB].BroadPhaseAreas.Count; j++)
                {
                    if (collidersToCheck[colliderIndexA].BroadPhaseAreas[i] == collidersToCheck[colliderIndexB].BroadPhaseAreas[j])
                        return true;
                }
            }
            return false;
        }
    }
}
