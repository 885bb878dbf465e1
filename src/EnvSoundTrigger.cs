/*
 * Sets the audio environment state while the player's position lies inside a rectangle centred on
 * this object. Update tests m_Area against the player every frame and calls Audio.SetEnvState on
 * each frame the player is inside. Draw re-centres the rectangle on Position, so Update uses the
 * area placed by the last Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace RotorGame
{
    public class EnvSoundTrigger :SceneObject
    {
        Rectangle m_Area;

        EnvState m_State;

        PlayerShip m_Player;

        public EnvState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public Rectangle Area
        {
            get { return m_Area; }
            set { m_Area = value; }
        }

        [XmlIgnore]
        public PlayerShip Player
        {
            get { return m_Player; }
            set
            {
                m_Player = value;
            }
        }

        public EnvSoundTrigger()
            : base()
        {
        }

        public override bool Init()
        {
            base.Init();
            m_Active = true;

            SaveSpriteParts = false;

            m_Drag = Vector2.Zero;
            m_Immovable = true;

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Player must be assigned before the first Update; its position is truncated to
            // integers for the test.
            if (m_Area.Contains((int)m_Player.Position.X, (int)m_Player.Position.Y))
            {
                Audio.SetEnvState(m_State);
            }

        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);

            m_Area.X = (int)(Position.X - m_Area.Width * 0.5f);
            m_Area.Y = (int)(Position.Y - m_Area.Height * 0.5f);
        }
    }
}
