using Microsoft.Xna.Framework;

namespace RotorGame
{
    public class Mass
    {
        //Private Data

        //mass
        private float m_Mass;

        //vector position and previous vector position
        private Vector2 m_Position;
        private Vector2 m_PrevPosition;

        //forces on the mass
        public Vector2 m_Forces;

        //Flag to decide whether the mass is affected by forces and movable
        private bool m_Anchor;

        //Energy lost through time interval 1-m_EnergyLoss*TimeInterval
        private float m_EnergyLoss;

        //Re-Mapping Position for Collision Detection
        public Vector2 Position
        {
            get { return m_Position; }
            // Setting the position also resets the previous position, so the mass is placed with
            // zero implied velocity.
            set { m_Position = value; m_PrevPosition = m_Position; }
        }

        //getter and setter for the anchor flag
        public bool IsAnchor
        {
            get { return m_Anchor; }
            set { m_Anchor = value; }
        }

        public Mass()
        {
            //Initlialise mass with default values
            m_Mass = 1.0f;
            // A value of 2 gives undamped Verlet (2x - prev). Smaller values damp the motion. For
            // example, 1.9 gives x + 0.9 * (x - prev).
            m_EnergyLoss = 2.0f;
        }

        //Mass update for verlet integration
        Vector2 m_PreStepPosition = new Vector2();
        public void Update(GameTime gameTime)
        {
            //If True Mass wont move (button for example)
            if (m_Anchor)
            {
                // Anchored masses discard any forces applied this step, so they cannot build up.
                m_Forces = Vector2.Zero;
                return;
            }

            // Holds the pre-step position so that it becomes the previous position after the step.
            m_PreStepPosition = m_Position;

            //verlet integration scheme
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_Position = m_Position * m_EnergyLoss - m_PrevPosition * (m_EnergyLoss - 1.0f) + m_Forces / m_Mass * delta * delta;
            
            m_PrevPosition = m_PreStepPosition;

            //clear the forces for the next step
            m_Forces = Vector2.Zero;

        }

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
        }

        //Apply Force to the mass
        public void ApplyForce(Vector2 f)
        {
            m_Forces += f;
        }

    }
}
