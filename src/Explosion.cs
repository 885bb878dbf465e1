using Microsoft.Xna.Framework;

namespace RotorGame
{
    /// <summary>
    /// A one-off blast: its own sprite sheet, playing "explode", and its own light. The caller
    /// adds it to SceneManager.m_Explosions and then calls Trigger.
    /// </summary>
    public class Explosion
    {
        private Vector2 m_Position;
        private PointLight m_Light;
        private SpriteSheet m_Sheet;
        private SceneObject m_Host;
        private SceneManager m_SceneManager;
        private CollisionManager m_CollisionManager;
        private float m_Force;
        private bool m_ToBeRemoved;

        public bool ToBeRemoved { get { return m_ToBeRemoved; } }

        public Explosion(Vector2 position, PointLight light, SpriteSheet sheet, SceneManager sceneManager, CollisionManager collisionManager, float force)
        {
            m_Position = position;
            m_Light = light;
            m_Sheet = sheet;
            m_SceneManager = sceneManager;
            m_CollisionManager = collisionManager;
            m_Force = force;
        }

        /// <summary>
        /// Puts the sheet into the scene on a host object (which also advances it each frame),
        /// adds the light and, where a collision manager was given, pushes colliders by the force.
        /// </summary>
        public void Trigger()
        {
            m_Host = new SceneObject();
            m_Host.Init();
            m_Host.Position = m_Position;
            m_Host.Active = true;
            m_Sheet.m_Parent = m_Host;
            m_Host.m_SpriteParts.Add(m_Sheet);
            m_SceneManager.AddSceneObject(m_Host);
            m_SceneManager.AddLight(m_Light);
            m_Sheet.PlayAnimation("explode", true);

            if (m_CollisionManager != null)
                m_CollisionManager.ApplyGlobalForce(m_Position, m_Force);
        }

        public void Update(GameTime gameTime)
        {
            if (m_Sheet.CurrentState != AnimationState.Stopped)
                return;

            m_ToBeRemoved = true;
            m_Host.ToBeRemoved = true;
            m_Light.ToBeRemoved = true;
        }
    }
}
