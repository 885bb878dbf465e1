/*
 * Finds whether two colliders overlap and, if they do, fills a CollisionResponse with a unit push
 * direction, a penetration depth and both colliders' IDs, group IDs and tags. CheckCollision first
 * rejects inactive pairs and pairs whose groups are on either disregard list. It then routes by
 * shape type to a circle–circle, line–circle or line–line test. The tests share static working
 * vectors, which each call assigns before reading. A pair involving a NULL type, or a test that
 * finds no contact, may leave the response unchanged, so its earlier contents can remain.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class Collision
    {
        /// <summary>
        /// Static working vectors shared by all the tests; every method that uses one assigns it
        /// first, so no value carries from one call to the next.
        /// </summary>
        static Vector2 overlapAxis = new Vector2();
        static Vector2 axis = new Vector2();
        static Vector2 vert = new Vector2();
        static Vector2 n = new Vector2();
        static Vector2 p = new Vector2();
        static Vector2 V1 = new Vector2();    // Working vectors for later faster calculations
        static Vector2 C = new Vector2();
        static Vector2 v = new Vector2();
        static Vector2 w = new Vector2();
        /// <summary>
        /// Fills response only through the shape test it dispatches to, or by marking the pair
        /// invalid in the early filters; for a NULL-typed collider it writes nothing at all.
        /// </summary>
        public static void CheckCollision(Collider c1, Collider c2, ref CollisionResponse response)
        {
            if (!c1.Active || !c2.Active) { response.ValidCollision = false; return; }

            // Make sure this collision pair isn't in the disregard list for A
            for (int i = 0; i < c1.m_Disregard.Count; i++)
            {
                // Disregard lists hold group IDs, so either collider alone can opt its whole group
                // out of contact with the other's group.
                if (c1.m_Disregard[i] == c2.GroupID)
                {
                    response.ValidCollision = false;
                    return;
                }
            }

            // Make sure this collision pair isn't in the disregard list for B
            for (int i = 0; i < c2.m_Disregard.Count; i++)
            {
                if (c2.m_Disregard[i] == c1.GroupID)
                {
                    response.ValidCollision = false;
                    return;
                }
            }

            // Whatever the argument order, a mixed pair is passed with the line first, so in a
            // line–circle response the A fields always describe the line.
            switch (c1.Type)
            {
                case ColliderType.NULL:
                    break;
                case ColliderType.CIRCLE:
                    switch (c2.Type)
                    {
                        case ColliderType.CIRCLE:
                            CheckCircleCircle(ref c1, ref c2, ref response);
                            break;
                        case ColliderType.LINE:
                            CheckLineCircle(ref c2, ref c1, ref response);
                            break;
                        case ColliderType.NULL:
                            break;
                    }
                    break;
                case ColliderType.LINE:
                    switch (c2.Type)
                    {
                        case ColliderType.CIRCLE:
                            CheckLineCircle(ref c1, ref c2, ref response);
                            break;
                        case ColliderType.LINE:
                            CheckLineLine(ref c1, ref c2, ref response);
                            break;
                        case ColliderType.NULL:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Separating-axis test for two segments, using the normal of each segment as the candidate
        /// axes. Any axis with a positive gap between the projections ends the test with no
        /// collision. Otherwise the axis with the smallest penetration becomes the push direction,
        /// pointing from c1 toward c2.
        /// </summary>
        private static void CheckLineLine(ref Collider c1, ref Collider c2, ref CollisionResponse response)
        {
            //eliminate collisions between same position lines, which would otherwise yield 0,0 overlaps, and in cases like between webbing and enemies the collision will flicker on and off rapidly
            if (((c1 as LineCollider).V1 == (c1 as LineCollider).V2) || ((c2 as LineCollider).V1 == (c2 as LineCollider).V2))
            {
                response.ValidCollision = false;
                return;
            }

            
            float minA = float.MaxValue;
            float minB = float.MaxValue;
            float maxA = float.MinValue;
            float maxB = float.MinValue;
            // Holds the gap on the best axis so far; a negative value means the projections
            // overlap by that much.
            float overlap = float.MaxValue;
            overlapAxis = Vector2.Zero;

            for (int shape = 0; shape < 2; ++shape)
            {
                axis = Vector2.Zero;
                minA = float.MaxValue;
                minB = float.MaxValue;
                maxA = float.MinValue;
                maxB = float.MinValue;
                if (shape == 0)
                {
                    // (-dy, dx) is a perpendicular to the segment, which is then normalized to
                    // unit length.
                    axis.X = -((c1 as LineCollider).V2.Y - (c1 as LineCollider).V1.Y);
                    axis.Y = (c1 as LineCollider).V2.X - (c1 as LineCollider).V1.X;
                }
                else
                {
                    axis.X = -((c2 as LineCollider).V2.Y - (c2 as LineCollider).V1.Y);
                    axis.Y = (c2 as LineCollider).V2.X - (c2 as LineCollider).V1.X;
                }
                axis.Normalize();

                // Both ends of a segment project to the same value on that segment's own normal,
                // so one endpoint is enough for the shape that owns the axis.
                for (int vert = 0; vert < (shape == 0 ? 1 : 2); ++vert)
                {
                    Vector2 vert1 = Vector2.Zero;
                    switch (vert)
                    {
                        case 0:
                            vert1 = (c1 as LineCollider).V1;
                            break;
                        case 1:
                            vert1 = (c1 as LineCollider).V2;
                            break;
                    }
                    maxA = Math.Max(Vector2.Dot(vert1, axis), maxA);
                    minA = Math.Min(Vector2.Dot(vert1, axis), minA);
                }

                for (int vert = 0; vert < (shape == 1 ? 1 : 2); ++vert)
                { 
                    Vector2 vert2 = Vector2.Zero;
                    switch (vert)
                    {
                        case 0:
                            vert2 = (c2 as LineCollider).V1;
                            break;
                        case 1:
                            vert2 = (c2 as LineCollider).V2;
                            break;
                    }
                    maxB = Math.Max(Vector2.Dot(vert2, axis), maxB);
                    minB = Math.Min(Vector2.Dot(vert2, axis), minB);
                }
                // The axis is flipped in the else branch so that overlapAxis always points from
                // A's side toward B's side.
                if (minA < minB)
                {
                    // The first axis seeds overlap unconditionally, so the second axis is compared
                    // against a real value.
                    if (shape == 0)
                    {
                        overlap = minB - maxA;
                        overlapAxis.X = axis.X;
                        overlapAxis.Y = axis.Y;
                    }
                    //currently overlap fails on positions equal (as now prevented above). does not fail on any collisions in game, but might in the future
                    if ((minB - maxA) > 0f)
                    {
                        response.ValidCollision = false;
                        return;
                    }
                    else
                    {
                        // Keeping the larger, least negative gap selects the axis of minimum
                        // penetration.
                        if ((minB - maxA) > overlap)
                        {
                            overlap = minB - maxA;
                            overlapAxis.X = axis.X;
                            overlapAxis.Y = axis.Y;
                        }
                    }
                }
                else
                {
                    if (shape == 0)
                    {
                        overlap = minA - maxB;
                        overlapAxis.X = -axis.X;
                        overlapAxis.Y = -axis.Y;
                    }
                    if ((minA - maxB) > 0f)
                    {
                        response.ValidCollision = false;
                        return;
                    }
                    else
                    {
                        if ((minA - maxB) > overlap)
                        {
                            overlap = minA - maxB;
                            overlapAxis.X = -axis.X;
                            overlapAxis.Y = -axis.Y;
                        }
                    }
                }
            }

            // Example: c1 from (0,0) to (2,0) and c2 from (1,-1) to (1,1) give a gap of -1 on both
            // axes, so the result is Direction (0,-1) and Magnitude 1.
            response.ValidCollision = true;
            response.Direction = overlapAxis;
            response.Magnitude = -overlap;
            response.ColliderIDA = c1.ColliderID;
            response.ColliderIDB = c2.ColliderID;
            response.GroupIDA = c1.GroupID;
            response.GroupIDB = c2.GroupID;
            response.TagA = c1.Tag;
            response.TagB = c2.Tag;
        }

        /// <summary>
        /// Circles collide when the distance between centers is below the sum of the radii;
        /// Direction is the unit vector from c1's center to c2's.
        /// </summary>
        private static void CheckCircleCircle(ref Collider c1, ref Collider c2, ref CollisionResponse response)
        {
            float dist = Vector2.Distance((c1 as CircleCollider).Center, (c2 as CircleCollider).Center);
            float RAB = (c1 as CircleCollider).Radius + (c2 as CircleCollider).Radius;

            // Exact touching (dist == RAB) counts as no collision, and in that case nothing in
            // response is written. Example: centers (0,0) and (3,0) with radii 2 and 2 give
            // Magnitude 1 and Direction (1,0).
            if (dist < RAB)
            {
                n = (c2 as CircleCollider).Center - (c1 as CircleCollider).Center;
                response.ValidCollision = true;
                response.Magnitude = RAB - dist;
                response.Direction = n;
                // Coincident centers give no usable direction, so the pair is reported invalid
                // even though the circles overlap.
                if (n.X != 0 || n.Y != 0)
                {
                    response.Direction.Normalize();

                    response.ColliderIDA = c1.ColliderID;
                    response.ColliderIDB = c2.ColliderID;
                    response.GroupIDA = c1.GroupID;
                    response.GroupIDB = c2.GroupID;
                    response.TagA = c1.Tag;
                    response.TagB = c2.Tag;
                }
                else
                {
                    response.ValidCollision = false;
                }
            }
        }

        /// <summary>
        /// Projects the circle center onto the segment, clamps the result to the segment's ends,
        /// and tests the distance from that closest point against the radius.
        /// </summary>
        private static void CheckLineCircle(ref Collider c1, ref Collider c2, ref CollisionResponse response)
        {
            C = (c2 as CircleCollider).Center;
            V1 = (c1 as LineCollider).V1;
            // Cheap early reject: only when the center is farther than half the length plus the
            // radius from both endpoints can it not touch the segment.
            if (Vector2.Distance(C, V1) > (c1 as LineCollider).Length() * 0.5f + (c2 as CircleCollider).Radius
            && Vector2.Distance(C, (c1 as LineCollider).V2) > (c1 as LineCollider).Length() * 0.5f + (c2 as CircleCollider).Radius)
            {
                response.ValidCollision = false;
                return;
            }

            v = (c1 as LineCollider).LineVector;
            w = C - V1;

            float c1f = 0;
            float c2f = 0;
            Vector2.Dot(ref w, ref v, out c1f);
            Vector2.Dot(ref v, ref v, out c2f);
            // c2f becomes the fraction along the segment of the center's projection. Example:
            // segment (0,0)–(10,0) with center (4,1) gives 40/100 = 0.4.
            c2f = c1f / c2f;
                                    
            // Clamping keeps the closest point on the segment itself, so a projection past either
            // end snaps to that endpoint.
            c2f = Math.Min(Math.Max(c2f, 0f), 1f);

            p = V1 + v * c2f;
            // p is now the vector from the circle center to the closest point. In the example it
            // is (4,0) - (4,1) = (0,-1), giving Direction (0,-1) and Magnitude 2 - 1 = 1.
            p = p - C;

            float r = (c2 as CircleCollider).Radius;

            // Squared lengths avoid a square root here; unlike the circle test, exact touching
            // counts as a hit.
            if (Vector2.Dot(p, p) <= r * r)
            {
                response.Direction = p;
                float mag = p.Length();
                // A center lying exactly on the segment gives a zero vector with no direction, so
                // the pair is reported invalid.
                if (p.X != 0 || p.Y != 0)
                {
                    response.Direction = response.Direction / mag;
                }
                else
                {
                    response.ValidCollision = false;
                    return;
                }

                response.ValidCollision = true;
                response.Magnitude = r - mag;
                response.ColliderIDA = c1.ColliderID;
                response.ColliderIDB = c2.ColliderID;
                response.GroupIDA = c1.GroupID;
                response.GroupIDB = c2.GroupID;
                response.TagA = c1.Tag;
                response.TagB = c2.Tag;
            }
        }

        /// <summary>
        /// Uses the same clamped projection as CheckLineCircle and returns the closest point on
        /// segment a–b to x; it overwrites the shared v and w.
        /// </summary>
        private static void ClosestPointOnLineSegment(Vector2 x, Vector2 a, Vector2 b, out Vector2 p)
        {
            v = b - a;
            w = x - a;
            float c1 = Vector2.Dot(w, v);
            float c2 = c1 / Vector2.Dot(v, v);
            if (c2 > 1.0f)
                c2 = 1.0f;
            else if (c2 < 0.0f)
                c2 = 0.0f;
            p = a + v * c2;
        }
    }
}
