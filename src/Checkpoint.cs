/*
 * Turns an area around this object into a checkpoint for the player. While the player's truncated
 * position is inside the rectangle, each Update records this object's position as the player's
 * last checkpoint, applies offsetType to the player's camera, and writes checkpointIndex into the
 * current save. In trial builds, reaching checkpoint 6 also flags the demo as finished. Draw
 * re-centres the rectangle on Position, so only its Width and Height persist from outside. Player
 * must be assigned before Update runs, because its position is read unconditionally.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class Checkpoint : SceneObject
    {
        #region Fields

        /// <summary>
        /// Draw overwrites X and Y every frame, so values set through Area only keep their size.
        /// </summary>
        private Rectangle m_Area;
        private PlayerShip m_Player;
        public CameraOffset offsetType;
        public int checkpointIndex;

        #endregion
        #region Properties

        public Rectangle Area
        {
            get { return m_Area; }
            set { m_Area = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public PlayerShip Player
        {
            get { return m_Player; }
            set { m_Player = value; }
        }

        #endregion
        #region Constructor

        public Checkpoint()
            : base()
        {
        }

        #endregion
        #region Public Methods

        public override bool Init()
        {
            base.Init();

            m_Active = true;
            SaveSpriteParts = false;
            Immovable = true;

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // XNA's Rectangle.Contains includes the left and top edges and excludes the right and
            // bottom ones. The test repeats on every frame the player stays inside.
            if (m_Area.Contains((int)m_Player.Position.X, (int)m_Player.Position.Y))
            {
                Player.LastCheckpoint = m_Position;
                Player.m_CameraOffsetType = offsetType;
                Globals.CurrentSave.checkpoint = checkpointIndex;

                if (Globals.TRIAL && checkpointIndex == 6)
                {
                    Player.m_FinishedDemo = true;
                }
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);

            // Example: Position (500,300) with a 200×100 area gives X=400 and Y=250, centring the
            // rectangle on the object.
            m_Area.X = (int)(Position.X - m_Area.Width * 0.5f);
            m_Area.Y = (int)(Position.Y - m_Area.Height * 0.5f);
        }

        public override void UpdateColliderPositions()
        {
        }

        #endregion
    }
}
