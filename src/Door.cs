/*
 * Animates a two-panel sliding door through a state cycle of Closed, OpeningLocks, OpeningPanels,
 * Open, ClosingPanels, ClosingLocks and back to Closed. Open and Close only set a desired state;
 * Update applies the change by calling OnExitState for the old state and OnEnterState for the new
 * one, then TickState counts m_Timer down, moves the lock and panel sprite parts, and requests the
 * next state when the timer runs out. UpdateColliderPositions reshapes the two line colliders and
 * two shadow casters from the panel offsets. Sprite parts are used by index (0 and 1 locks, 2 and
 * 3 panels, 4 and 5 smoke sheets), so the order Init adds them in must be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace RotorGame
{
    public class Door : SceneObject
    {
        /// <summary>
        /// Two casters built in Init, registered with the scene manager by Update and reshaped by
        /// UpdateColliderPositions.
        /// </summary>
        List<ShadowCaster> m_ShadowCasters;

        [XmlIgnore]
        public List<ShadowCaster> ShadowCasters
        {
            get { return m_ShadowCasters; }
        }

        /// <summary>
        /// -1 means no ID was set; Init then replaces it with Globals.RandIntRange(0, 100000).
        /// </summary>
        public int m_DoorID = -1;

        CollisionManager m_CollisionManager;
        /// <summary>
        /// The state ticked each frame; it changes only inside Update, when it differs from
        /// m_DesiredState.
        /// </summary>
        DoorState m_CurrentState;
        /// <summary>
        /// Assigned on each transition.
        /// </summary>
        DoorState m_PreviousState;
        /// <summary>
        /// Set by Open, Close and TickState; the change takes effect at the start of the next
        /// Update.
        /// </summary>
        DoorState m_DesiredState;

        /// <summary>
        /// Durations in seconds; Init sets 0.75 for each lock stage and 1.5 for each panel stage,
        /// so a full open or close takes about 2.25 s.
        /// </summary>
        float m_PanelOpenTime;
        float m_PanelCloseTime;
        float m_LockOpenTime;
        float m_LockCloseTime;
        float m_Timer; // Timer mechanism for determining current state

        public bool m_Auto; //Determines whether or not the door automatically opens on level load
        public float m_Delay; //Delay before the door auto opens

        //Amount to offset the door from being closed - to fully open
        Vector2 m_Panel1OpenOffset;
        Vector2 m_Panel2OpenOffset;

        //Angle to add to the locks to fully open from - to closed
        float m_Lock1OpenRotation;
        float m_Lock2OpenRotation;

        [XmlIgnore]
        public CollisionManager CollisionManager
        {
            get { return m_CollisionManager; }
            set { m_CollisionManager = value; }
        }

        public Door()
            : base()
        {
        }

        public override bool Init()
        {
            base.Init();
            m_Active = true;

            // Panel 1 ends 164 units up in its sprite offset space and panel 2 ends 164 units
            // down.
            m_Panel1OpenOffset = new Vector2(0f, -164f);
            m_Panel2OpenOffset = new Vector2(0f, 164f);

            // Each lock turns by Pi: lock 1 goes from -Pi/2 to Pi/2 and lock 2 from Pi/2 to 3Pi/2.
            m_Lock1OpenRotation = MathHelper.Pi;
            m_Lock2OpenRotation = MathHelper.Pi;

            m_LockCloseTime = 0.75f;
            m_LockOpenTime = 0.75f;
            m_PanelCloseTime = 1.5f;
            m_PanelOpenTime = 1.5f;

            SaveSpriteParts = false;

            m_Drag = Vector2.Zero;
            m_Immovable = true;

            m_CurrentState = DoorState.Closed;
            m_DesiredState = DoorState.Closed;
            m_PreviousState = DoorState.Closed;

            #region Add Sprites
            // Add order fixes the indexes used by TickState, OnExitState and
            // UpdateColliderPositions: locks 0 and 1, panels 2 and 3, smoke sheets 4 and 5.
            SpritePart part;
            part = new SpritePart("door_lock", this);
            part.m_Origin = new Vector2(38.5f, 38.5f);
            part.m_DynamicAngle = true;
            part.m_Angle = -MathHelper.PiOver2;
            part.m_LayerAdjust = 0.01f;
            // Full lock width is 73; the lock states shrink or grow this source width with their
            // progress.
            part.m_Source = new Rectangle(0, 0, 73, 24);
            m_SpriteParts.Add(part);

            part = new SpritePart("door_lock", this);
            part.m_Origin = new Vector2(38.5f, 38.5f);
            part.m_DynamicAngle = true;
            part.m_Angle = MathHelper.PiOver2;
            part.m_LayerAdjust = 0.01f;
            part.m_Source = new Rectangle(0, 0, 73, 24);
            m_SpriteParts.Add(part);

            part = new SpritePart("door_panel", this);
            part.m_Origin = new Vector2(24f,166f);
            part.m_DynamicAngle = true;
            m_SpriteParts.Add(part);

            part = new SpritePart("door_panel", this);
            part.m_Origin = new Vector2(24f,166f);
            // The second panel is turned by Pi so it mirrors the first.
            part.m_Angle = MathHelper.Pi;
            part.m_DynamicAngle = true;
            m_SpriteParts.Add(part);

            SpriteSheet sheet;

            sheet = new SpriteSheet("smokeEffect", 64, 64, this);
            sheet.m_Origin = new Vector2(56, 30);
            sheet.m_Offset = new Vector2(-6, 0);
            sheet.m_Angle = 0.0f;
            sheet.m_LayerAdjust = 0.016f;
            // Frames 0 to 8, stopping at the end; ClosingPanels plays it on both sheets when the
            // panels meet.
            sheet.AddAnimation("fire", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },48, OnFinishAnimation.Stop, true);
            m_SpriteParts.Add(sheet);

            sheet = new SpriteSheet("smokeEffect", 64, 64, this);
            sheet.m_Origin = new Vector2(56, 30);
            sheet.m_Offset = new Vector2(6, 0);
            sheet.m_Angle = MathHelper.Pi;
            sheet.m_LayerAdjust = 0.016f;
            sheet.AddAnimation("fire", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, 48, OnFinishAnimation.Stop, true);
            m_SpriteParts.Add(sheet);
            #endregion

            #region Add Colliders
            // Unit vector at m_Angle - Pi/2; for an angle of 0 it is (0, -1), which points up in
            // screen coordinates.
            Vector2 facing = (new Vector2((float)Math.Cos(m_Angle-MathHelper.PiOver2), (float)Math.Sin(m_Angle-MathHelper.PiOver2)));
            LineCollider collider;

            // One collider per panel, each 164 units from the door centre along facing or against
            // it; both ignore the TERRAIN group.
            collider = new LineCollider();
            collider.V1 = Position;
            collider.V2 = Position + (facing * 164f);
            collider.GroupID = CollisionGroup.DOOR;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            m_Colliders.Add(collider);

            collider = new LineCollider();
            collider.V1 = Position;
            collider.V2 = Position + (facing * (-164f));
            collider.GroupID = CollisionGroup.DOOR;
            collider.m_Disregard.Add(CollisionGroup.TERRAIN);
            m_Colliders.Add(collider);

            #endregion

            #region ShadowCasters
            // perp is facing turned a quarter turn, so each caster is 36 units wide (plus and
            // minus 18).
            Vector2 perp = new Vector2(-facing.Y, facing.X);

            m_ShadowCasters = new List<ShadowCaster>();

            // These starting nodes are overwritten in full by UpdateColliderPositions.
            ShadowCaster caster = new ShadowCaster();
            caster.Init();
            caster.AddNode((perp * 18f) + 164f * facing);
            caster.AddNode((perp * 18f));
            caster.AddNode((perp * -18f));
            caster.AddNode((perp * -18f) + 164f * facing);
            m_ShadowCasters.Add(caster);

            caster = new ShadowCaster();
            caster.Init();
            caster.AddNode((perp * 18f) - 164f * facing);
            caster.AddNode((perp * 18f));
            caster.AddNode((perp * -18f));
            caster.AddNode((perp * -18f) - 164f * facing);
            m_ShadowCasters.Add(caster);

        #endregion

            if (m_DoorID == -1)
            {
                //No ID was assigned from the level editor - generate a random ID (may result in collisions)
                m_DoorID = Globals.RandIntRange(0, 100000);
            }

            if (m_Auto)
            {
                // OnEnterState adds to the timer for OpeningLocks rather than assigning it, so the
                // delay lengthens the first unlock stage. With a 2 s delay that stage lasts 2.75
                // s, and the locks hold still for the first 2 s.
                m_Timer += m_Delay;
                Open();
            }

            return true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Above layer 0.1 the colliders and casters are switched off; this method never
            // switches them back on.
            if (m_Layer > 0.1f)
            {
                for (int i = 0; i < m_Colliders.Count; i++)
                {
                    m_Colliders[i].Active = false;
                }

                for (int i = 0; i < m_ShadowCasters.Count; i++)
                {
                    m_ShadowCasters[i].Active = false;
                }
            }

            // Registration is tested only on caster 0, and both casters are added together.
            if ((m_ShadowCasters[0].SceneManager == null))
            {
                m_SceneManager.AddShadowCaster(m_ShadowCasters[0]);
                m_SceneManager.AddShadowCaster(m_ShadowCasters[1]);
            }

            // Exit runs before enter, so the old state's parts are snapped to their final pose
            // before the new state sets its timer.
            if (m_DesiredState != m_CurrentState)
            {
                OnExitState(m_CurrentState);
                m_PreviousState = m_CurrentState;
                OnEnterState(m_DesiredState);
                m_CurrentState = m_DesiredState;
            }

            // Ticking after the transition means a newly entered state loses this frame's dt from
            // its timer straight away.
            TickState(m_CurrentState, gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            base.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Starts the timer and plays the sound for each timed state; Open and Closed have no case.
        /// </summary>
        void OnEnterState(DoorState state)
        {

            switch (state)
            {
                case DoorState.OpeningLocks:
                    // Adds rather than assigns, so an auto-open delay set in Init carries over;
                    // every timed state zeroes m_Timer when it ends, so the add normally starts
                    // from 0.
                    m_Timer += m_LockOpenTime;
                    Audio.PlaySound("door_unlock",Position);
                    break;
                case DoorState.OpeningPanels:
                    m_Timer = m_PanelOpenTime;
                    Audio.PlaySound("door_open", Position);
                    break;
                case DoorState.ClosingPanels:
                    m_Timer = m_PanelCloseTime;
                    Audio.PlaySound("door_close", Position);
                    break;
                case DoorState.ClosingLocks:
                    m_Timer = m_LockCloseTime;
                    Audio.PlaySound("door_lock", Position);
                    break;
            }
        }

        void TickState(DoorState state, GameTime gameTime)
        {
            double dt = gameTime.ElapsedGameTime.TotalSeconds;

            switch (state)
            {
                // An auto door asks to close as soon as it is open and to open as soon as it is
                // closed, so it cycles without end; m_Delay applies only to the first opening.
                case DoorState.Open:
                    if (m_Auto)
                    {
                        Close();
                    }

                    break;
                case DoorState.Closed:

                    if (m_Auto)
                    {
                        Open();
                    }
                    break;
                case DoorState.OpeningLocks:
                    m_Timer -= (float)dt;

                    if (m_Timer <= 0f)
                    {
                        m_DesiredState = DoorState.OpeningPanels;
                        m_Timer = 0;
                    }
                    else
                    {
                        // Progress runs from 0 to 1. Example: 0.375 s left of 0.75 gives 0.5, so
                        // each lock has turned by Pi/2 and its source width is (int)(73 * 0.5) =
                        // 36. Time left beyond m_LockOpenTime is an auto-open delay and counts as 0.
                        float offset = 1-(Math.Min(m_Timer, m_LockOpenTime) / m_LockOpenTime);

                        m_SpriteParts[0].m_Angle = -MathHelper.PiOver2 + (offset * m_Lock1OpenRotation);
                        m_SpriteParts[1].m_Angle = MathHelper.PiOver2  +(offset * m_Lock2OpenRotation);

                        // Width falls from 73 toward 0 as the lock turns; (int) truncation gives 0
                        // once 73 * (1 - offset) is below 1, and the lock is then hidden.
                        m_SpriteParts[0].m_Source.Width = (int)(73 * (1 - offset));
                        m_SpriteParts[1].m_Source.Width = (int)(73 * (1 - offset));

                        if (m_SpriteParts[0].m_Source.Width == 0)
                        {
                            m_SpriteParts[0].m_Tint = Color.Transparent;
                            m_SpriteParts[1].m_Tint = Color.Transparent;
                        }
                        else
                        {
                            m_SpriteParts[0].m_Tint = Color.White;
                            m_SpriteParts[1].m_Tint = Color.White;
                        }
                    }
                    break;
                case DoorState.OpeningPanels:
                    m_Timer -= (float)dt;
                    //Open Panels
                    if (m_Timer <= 0)
                    {
                        m_DesiredState = DoorState.Open;
                        m_Timer = 0;
                    }
                    else
                    {
                        // amount goes from 0 to 1; with 0.75 s left of 1.5 it is 0.5, so panel 2's
                        // offset is (0, 82).
                        float amount = 1 - (m_Timer / m_PanelOpenTime);
                        m_SpriteParts[2].m_Offset = (amount * m_Panel1OpenOffset);
                        m_SpriteParts[3].m_Offset = (amount * m_Panel2OpenOffset);
                    }
                    break;
                case DoorState.ClosingLocks:
                    m_Timer -= (float)dt;

                    if (m_Timer <= 0f)
                    {
                        m_DesiredState = DoorState.Closed;
                        m_Timer = 0;
                    }
                    else
                    {
                        // offset falls from 1 to 0, turning the locks back to their start angles
                        // while width grows: with 0.25 s left of 0.75, offset is 1/3 and width is
                        // (int)(73 * 2/3) = 48.
                        float offset = m_Timer / m_LockCloseTime;

                        m_SpriteParts[0].m_Angle = -MathHelper.PiOver2 + (offset * m_Lock1OpenRotation);
                        m_SpriteParts[1].m_Angle = MathHelper.PiOver2 + (offset * m_Lock2OpenRotation);

                        m_SpriteParts[0].m_Source.Width = (int)(73 * (1 - offset));
                        m_SpriteParts[1].m_Source.Width = (int)(73 * (1 - offset));

                        if (m_SpriteParts[0].m_Source.Width == 0)
                        {
                            m_SpriteParts[0].m_Tint = Color.Transparent;
                            m_SpriteParts[1].m_Tint = Color.Transparent;
                        }
                        else
                        {
                            m_SpriteParts[0].m_Tint = Color.White;
                            m_SpriteParts[1].m_Tint = Color.White;
                        }
                    }
                    break;
                case DoorState.ClosingPanels:
                    m_Timer -= (float)dt;

                    if (m_Timer <= 0f)
                    {
                        // Once the panels meet, both smoke sheets play "fire" and the locks start
                        // closing on the next Update.
                        m_DesiredState = DoorState.ClosingLocks;
                        (m_SpriteParts[4] as SpriteSheet).PlayAnimation("fire",true);
                        (m_SpriteParts[5] as SpriteSheet).PlayAnimation("fire", true);
                        m_Timer = 0;
                    }
                    else
                    {
                        // amount falls from 1 to 0, sliding both panels back to zero offset.
                        float amount = (m_Timer / m_PanelCloseTime);
                        m_SpriteParts[2].m_Offset = (amount * m_Panel1OpenOffset);
                        m_SpriteParts[3].m_Offset = (amount * m_Panel2OpenOffset);
                    }

                    break;
            }
        }

        /// <summary>
        /// The last tick of a state stops short of its end pose, so each exit sets the final
        /// angles, widths, offsets and tints of the state being left.
        /// </summary>
        void OnExitState(DoorState state)
        {
            switch (state)
            {
                case DoorState.OpeningLocks:
                    m_SpriteParts[0].m_Angle = -MathHelper.PiOver2 + m_Lock1OpenRotation;
                    m_SpriteParts[1].m_Angle = MathHelper.PiOver2 + m_Lock2OpenRotation;
                    m_SpriteParts[0].m_Tint = Color.Transparent;
                    m_SpriteParts[1].m_Tint = Color.Transparent;
                    break;
                case DoorState.OpeningPanels:
                    m_SpriteParts[2].m_Offset = m_Panel1OpenOffset;
                    m_SpriteParts[3].m_Offset = m_Panel2OpenOffset;
                    break;
                case DoorState.ClosingLocks:
                    m_SpriteParts[0].m_Angle = -MathHelper.PiOver2;
                    m_SpriteParts[1].m_Angle = MathHelper.PiOver2;
                    m_SpriteParts[0].m_Source.Width = 73;
                    m_SpriteParts[1].m_Source.Width = 73;
                    break;
                case DoorState.ClosingPanels:
                    m_SpriteParts[2].m_Offset = Vector2.Zero;
                    m_SpriteParts[3].m_Offset = Vector2.Zero;
                    // Locks become visible again before ClosingLocks, whose first tick gives them
                    // width 0 and hides them until they grow.
                    m_SpriteParts[0].m_Tint = Color.White;
                    m_SpriteParts[1].m_Tint = Color.White;
                    break;
            }
        }

        /// <summary>
        /// Builds both colliders and casters from Position, facing and the panel offsets; nodes are
        /// relative to the casters' Position.
        /// </summary>
        public override void UpdateColliderPositions()
        {
            base.UpdateColliderPositions();

            Vector2 facing = (new Vector2((float)Math.Cos(m_Angle - MathHelper.PiOver2), (float)Math.Sin(m_Angle - MathHelper.PiOver2)));
            Vector2 perp = new Vector2(-facing.Y,facing.X);

            (m_Colliders[0] as LineCollider).V1 = Position - (m_SpriteParts[2].m_Offset.Y * facing);
            (m_Colliders[0] as LineCollider).V2 = Position + (facing * 164f * m_Scale.Y);

            (m_Colliders[1] as LineCollider).V1 = Position - (m_SpriteParts[3].m_Offset.Y * facing);
            (m_Colliders[1] as LineCollider).V2 = Position + (facing * (-164f) * m_Scale.Y);

            m_ShadowCasters[0].Position = Position;
            m_ShadowCasters[1].Position = Position;

            // Caster 0 spans from the panel's inner edge to 512 * m_Scale.Y along facing: from 0
            // when closed to 164 when fully open at scale 1.
            m_ShadowCasters[0].Nodes[0] = (perp * 18f) - facing * m_SpriteParts[2].m_Offset.Y*m_Scale.Y;
            m_ShadowCasters[0].Nodes[1] = (perp * 18f) + facing * 512f * m_Scale.Y;
            m_ShadowCasters[0].Nodes[2] = (perp * -18f) + facing * 512f * m_Scale.Y;
            m_ShadowCasters[0].Nodes[3] = (perp * -18f) - facing * m_SpriteParts[2].m_Offset.Y * m_Scale.Y;

            // Caster 1 is caster 0 reflected through the door centre, each node negated, using
            // panel 1's offset as well.
            m_ShadowCasters[1].Nodes[3] = (perp * 18f) - facing * -m_SpriteParts[2].m_Offset.Y * m_Scale.Y;
            m_ShadowCasters[1].Nodes[2] = (perp * 18f) + facing * -512f * m_Scale.Y;
            m_ShadowCasters[1].Nodes[1] = (perp * -18f) + facing * -512f * m_Scale.Y;
            m_ShadowCasters[1].Nodes[0] = (perp * -18f) - facing * -m_SpriteParts[2].m_Offset.Y * m_Scale.Y;
        }

        /// <summary>
        /// Returns false and changes nothing unless the door is fully Closed, including partway
        /// through an animation.
        /// </summary>
        public bool Open()
        {
            if (m_CurrentState != DoorState.Closed)
            {
                return false;
            }
            else
            {
                m_DesiredState = DoorState.OpeningLocks;
                return true;
            }
        }

        /// <summary>
        /// Returns false unless the door is fully Open; otherwise the panels start closing on the
        /// next Update.
        /// </summary>
        public bool Close()
        {
            if (m_CurrentState != DoorState.Open)
            {
                return false;
            }
            else
            {
                m_DesiredState = DoorState.ClosingPanels;
                return true;
            }
        }
    }
}
