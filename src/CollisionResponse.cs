/*
 * Holds the outcome of one collision test between two colliders, A and B: whether it hit, its
 * magnitude and direction, and each side's ID, tag and group. Reset puts every field back to the
 * same defaults the constructor sets, so one instance can be reused across tests. Inverse rewrites
 * the response from B's point of view.
 */
namespace RotorGame
{
    public class CollisionResponse
    {
        public bool ValidCollision;
        public float Magnitude;
        public Microsoft.Xna.Framework.Vector2 Direction;
        /// <summary>
        /// -1 is the unset value for both IDs and both tags; the constructor and Reset both write
        /// it.
        /// </summary>
        public int ColliderIDA;
        public int ColliderIDB;
        public CollisionGroup GroupIDA;
        public CollisionGroup GroupIDB;
        public int TagA;
        public int TagB;

        public CollisionResponse()
        {            
            ValidCollision = false;
            Magnitude = 0.0f;
            Direction = Microsoft.Xna.Framework.Vector2.Zero;
            ColliderIDA = -1;
            ColliderIDB = -1;
            TagA = -1;
            TagB = -1;
            GroupIDA = CollisionGroup.ALL;
            GroupIDB = CollisionGroup.ALL;
        }
        public void Reset()
        {
            ValidCollision = false;
            Magnitude = 0.0f;
            // Direction is a struct field, so its components can be zeroed in place without
            // assigning a new vector.
            Direction.X = 0.0f;
            Direction.Y = 0.0f;
            ColliderIDA = -1;
            ColliderIDB = -1;
            TagA = -1;
            TagB = -1;
            GroupIDA = CollisionGroup.ALL;
            GroupIDB = CollisionGroup.ALL;
        }
        public CollisionResponse Inverse()
        {
            // This does not copy the object; it changes this same response in place, with the A
            // and B sides swapped, and returns it.
            CollisionResponse inverseResponse = this;
            // With A and B swapped, the direction is negated so it still points the same way
            // relative to the new A side.
            inverseResponse.Direction *= -1;
            (inverseResponse.TagA, inverseResponse.TagB) = (inverseResponse.TagB, inverseResponse.TagA);
            (inverseResponse.ColliderIDA, inverseResponse.ColliderIDB) = (inverseResponse.ColliderIDB, inverseResponse.ColliderIDA);
            (inverseResponse.GroupIDA, inverseResponse.GroupIDB) = (inverseResponse.GroupIDB, inverseResponse.GroupIDA);
            return inverseResponse;
        }
    }
}
