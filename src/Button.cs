/*
 * Drives a button that opens or closes every Door sharing its m_DoorID. Init builds two sprite
 * parts and a line collider. Update animates the top part between its rest and pressed offsets,
 * and calls Switch whenever the collider reports contact with the player group. Switch asks each
 * matching Door to Open or Close, and starts the animation only if no door refuses.
 * UpdateColliderPositions keeps the line collider level with the top part's current offset, so the
 * contact line sinks with the animation.
 */
#region Using Statements
using System;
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
    public class Button : SceneObject
    {
        #region Fields
        /// <summary>
        /// Cycles Off, SwitchingOn, On, SwitchingOff and back to Off. Switch only acts from On or
        /// Off, and Update only animates in the two Switching states.
        /// </summary>
        private SwitchState m_CurrentState;
        /// <summary>
        /// Pressed offset of the top part in unscaled units. Update multiplies it by m_Scale, and
        /// UpdateColliderPositions divides the current offset by m_Scale to return to these units.
        /// </summary>
        private Vector2 m_ButtonOffset;

        /// <summary>
        /// Matched against Door.m_DoorID in Switch. If no door matches, the button still toggles.
        /// The value 99999 also sets Globals.BIG_BUTTON_HIT.
        /// </summary>
        public int m_DoorID;
        #endregion

        #region Constructor
        public Button() { }
        #endregion

        /// <summary>
        /// Must run before Update, UpdateColliderPositions or Switch, since they index
        /// m_SpriteParts[0] and m_Colliders[0], which are created here.
        /// </summary>
        public override bool Init()
        {
            // Call the base class
            base.Init();

            // Set active
            m_Active = true;

            // Set sprite part cache
            SaveSpriteParts = false;

            // Set drag
            m_Drag = Vector2.Zero;

            // Set immovable
            m_Immovable = true;

            // Set the current state to off
            m_CurrentState = SwitchState.Off;

            // Create button top
            SpritePart spritePart = new SpritePart("button_top", this);
            // Added first, so this part is m_SpriteParts[0], the one Update moves and
            // UpdateColliderPositions reads.
            spritePart.m_Origin = new Vector2(35, 24);
            spritePart.m_DynamicAngle = true;
            spritePart.m_Angle = 0;
            // Slightly larger than the base part's 0.01, so the two parts get distinct layer
            // values.
            spritePart.m_LayerAdjust = 0.015f;
            m_ButtonOffset = new Vector2(0, 8);
            m_SpriteParts.Add(spritePart);

            // Create button base
            spritePart = new SpritePart("button_base", this);
            spritePart.m_Origin = new Vector2(45, 17);
            spritePart.m_DynamicAngle = true;
            spritePart.m_Angle = 0;
            spritePart.m_LayerAdjust = 0.01f;
            m_SpriteParts.Add(spritePart);

            // Create the button collider
            Vector2 dir = new Vector2((float)Math.Cos(m_Angle), (float)Math.Sin(m_Angle));
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            LineCollider collider = new LineCollider();
            collider.V1 = Position - perp * 19 + dir * -30;
            collider.V2 = Position - perp * 19 + dir * 30;
            // CollisionManager skips this collider's pairs with terrain, enemy and enemy-bullet
            // colliders. Of the remaining contacts, Update acts only on the player group.
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            collider.m_Disregard.Add(CollisionGroup.ENEMY);
            collider.m_Disregard.Add(CollisionGroup.ENEMY_BULLET);
            collider.m_Disregard.Add(CollisionGroup.ENEMY_BULLET);
            m_Colliders.Add(collider);
            return(true);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            switch (m_CurrentState)
            {
                case SwitchState.SwitchingOn:
                    // lerp the offset
                    m_SpriteParts[0].m_Offset.X = MathHelper.Lerp(m_SpriteParts[0].m_Offset.X, m_ButtonOffset.X * m_Scale.X, 0.1f);
                    m_SpriteParts[0].m_Offset.Y = MathHelper.Lerp(m_SpriteParts[0].m_Offset.Y, m_ButtonOffset.Y * m_Scale.Y, 0.1f);

                    // if the offset is very close to the want, snap and turn switch on
                    if (Vector2.Distance(m_SpriteParts[0].m_Offset, m_ButtonOffset * m_Scale) < 0.1f)
                    {
                        m_CurrentState = SwitchState.On;
                    }
                    break;
                case SwitchState.SwitchingOff:
                    // lerp the offset
                    m_SpriteParts[0].m_Offset.X = MathHelper.Lerp(m_SpriteParts[0].m_Offset.X, 0, 0.1f);
                    m_SpriteParts[0].m_Offset.Y = MathHelper.Lerp(m_SpriteParts[0].m_Offset.Y, 0, 0.1f);

                    // if the offset is very close to the want, snap and turn switch off
                    if (Vector2.Distance(m_SpriteParts[0].m_Offset, Vector2.Zero) < 0.1f)
                    {
                        m_CurrentState = SwitchState.Off;
                    }
                    break;
            }

            // Detect if colliding with player
            if (m_Colliders[0].IsColliding && m_Colliders[0].LastCollisionGroup == CollisionGroup.PLAYER)
            {
                Switch();
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();
            Vector2 dir = new Vector2((float)Math.Cos(m_Angle), (float)Math.Sin(m_Angle));
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            (m_Colliders[0] as LineCollider).V1 = Position - (perp * (19 - m_SpriteParts[0].m_Offset.Y / m_Scale.Y) + dir * 30) * m_Scale;
            (m_Colliders[0] as LineCollider).V2 = Position - (perp * (19 - m_SpriteParts[0].m_Offset.Y / m_Scale.Y) + dir * -30) * m_Scale;
        }

        /// <summary>
        /// Toggles the linked doors and starts the animation toward the opposite state. Calls made
        /// while SwitchingOn or SwitchingOff do nothing beyond the flag check.
        /// </summary>
        public void Switch()
        {
            // Tested before the state check, so the flag is set on any call, even mid-animation.
            if (m_DoorID == 99999)
            {
                Globals.BIG_BUTTON_HIT = true;
            }

            if (m_CurrentState == SwitchState.On)
            {
                // Find door to close
                for (int i = 0; i < m_SceneManager.SceneObjects.Count; i++)
                {
                    if (m_SceneManager.SceneObjects[i] is Door && (m_SceneManager.SceneObjects[i] as Door).m_DoorID == m_DoorID)
                    {
                        // Close the door
                        if (!(m_SceneManager.SceneObjects[i] as Door).Close())
                        {
                            // A refusing door aborts the toggle: no sound plays and the state is
                            // unchanged. Doors earlier in the scene list stay closed, the button
                            // remains On, and a later call tries again.
                            return;
                        }
                    }
                }

                // play click sound
                if (m_CurrentState == SwitchState.On)
                {
                    Audio.PlaySound("button", Position);
                }
                // Reached only after every matching door accepted Close.
                m_CurrentState = SwitchState.SwitchingOff;
            }
            else if (m_CurrentState == SwitchState.Off)
            {
                // Find door to open
                for (int i = 0; i < m_SceneManager.SceneObjects.Count; i++)
                {
                    if (m_SceneManager.SceneObjects[i] is Door && (m_SceneManager.SceneObjects[i] as Door).m_DoorID == m_DoorID)
                    {
                        // Open the door
                        if (!(m_SceneManager.SceneObjects[i] as Door).Open())
                        {
                            // Mirror of the On branch: a Door whose Open returns false stops the
                            // switch with the button still Off, and earlier doors stay open.
                            return;
                        }
                    }
                }

                // play click sound
                if (m_CurrentState == SwitchState.Off)
                {
                    Audio.PlaySound("button", Position);
                }
                // Reached only after every matching door accepted Open.
                m_CurrentState = SwitchState.SwitchingOn;
            }
            
        }
    }
}
