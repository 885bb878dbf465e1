/*
 * Mixes all active controller vibration requests into one pair of motor speeds per player each
 * frame. Callers register named RumbleEvents. Update advances each event, sums its motor levels
 * into its player's totals and drops finished events. It then clamps the totals and sends them to
 * every connected pad. When rumble is globally disabled, Update zeroes the connected pads instead
 * and leaves stored events untouched.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    public static class RumbleManager
    {
        /// <summary>
        /// Active events keyed by a caller-chosen name; a name can hold only one event at a time,
        /// because AddRumbleEvent refuses duplicates. Created lazily by whichever method needs it
        /// first.
        /// </summary>
        private static Dictionary<String, RumbleEvent> m_RumbleEvents;
        /// <summary>
        /// Reused every frame to collect the keys of finished events, and emptied once they are
        /// removed.
        /// </summary>
        private static List<String> m_ToBeDeleted;

        /// <summary>
        /// Should run once per frame. Levels from several events for the same player add together
        /// before clamping, so overlapping effects stack.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            //if the rumble system is disabled, return all controllers to zero and return
            if(!Globals.RUMBLE_ACTIVE)
            {
                // While disabled, events are neither updated nor removed, so their timers do not
                // advance until rumble is turned back on.
                for(int i = 0; i < 4; ++i)
                {
                    GamePadCapabilities cap = GamePad.GetCapabilities((PlayerIndex)i);
                    if(cap.IsConnected)
                        GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                }
                return;
            }
            if(m_RumbleEvents == null)
                m_RumbleEvents = new Dictionary<string,RumbleEvent>();
            if(m_ToBeDeleted == null)
                m_ToBeDeleted = new List<string>();


            //initialize values
            float p1LeftMotor = 0f, p1RightMotor = 0f, p2LeftMotor = 0f, p2RightMotor = 0f, p3LeftMotor = 0f, p3RightMotor = 0f, p4LeftMotor = 0f, p4RightMotor = 0f;

            //cycle through all rumble events and add their values up
            foreach(KeyValuePair<String, RumbleEvent> rumbleEvent in m_RumbleEvents)
            {
                // Each event is advanced before its motor levels are read, so the totals reflect
                // this frame's state.
                rumbleEvent.Value.Update(gameTime);
                PlayerIndex player = rumbleEvent.Value.PlayerIndex;
                switch(player)
                {
                    case PlayerIndex.One:
                        p1RightMotor += rumbleEvent.Value.RightMotor;
                        p1LeftMotor += rumbleEvent.Value.LeftMotor;
                    break;
                    case PlayerIndex.Two:
                        p2RightMotor += rumbleEvent.Value.RightMotor;
                        p2LeftMotor += rumbleEvent.Value.LeftMotor;
                    break;
                    case PlayerIndex.Three:
                        p3RightMotor += rumbleEvent.Value.RightMotor;
                        p3LeftMotor += rumbleEvent.Value.LeftMotor;
                    break;
                    case PlayerIndex.Four:
                        p4RightMotor += rumbleEvent.Value.RightMotor;
                        p4LeftMotor += rumbleEvent.Value.LeftMotor;
                    break;
                }

                //mark the rumble event for removal from the collection if it has finished its animation
                if(rumbleEvent.Value.CurrentState == RumbleState.Dead)
                    m_ToBeDeleted.Add(rumbleEvent.Key);
            }

            //remove all finished rumble events
            for(int i = 0; i < m_ToBeDeleted.Count; ++i)
                m_RumbleEvents.Remove(m_ToBeDeleted[i]);
            // Finished keys are collected during the loop and removed only after it, because
            // changing a Dictionary while enumerating it throws. Clearing the list stops the same
            // keys from being removed again next frame.
            m_ToBeDeleted.Clear();

            //Set rumble values. Clamp the values so they're in the range [0.0, 1.0], as XNA doesn't like values even slightly out of range
            GamePadCapabilities capabilities = GamePad.GetCapabilities(PlayerIndex.One);
            // Example: two player-one events with right motors at 0.7 and 0.6 sum to 1.3, which is
            // sent as 1.0. Disconnected pads are skipped, but their events still age and expire.
            if(capabilities.IsConnected)
            {
                p1RightMotor = Math.Min(Math.Max(p1RightMotor, 0f), 1f);
                p1LeftMotor = Math.Min(Math.Max(p1LeftMotor, 0f), 1f);
                // SetVibration takes the left motor before the right.
                GamePad.SetVibration(PlayerIndex.One, p1LeftMotor, p1RightMotor);
            }
            capabilities = GamePad.GetCapabilities(PlayerIndex.Two);
            if(capabilities.IsConnected)
            {
                p2RightMotor = Math.Min(Math.Max(p2RightMotor, 0f), 1f);
                p2LeftMotor = Math.Min(Math.Max(p2LeftMotor, 0f), 1f);
                GamePad.SetVibration(PlayerIndex.Two, p2LeftMotor, p2RightMotor);
            }
            capabilities = GamePad.GetCapabilities(PlayerIndex.Three);
            if(capabilities.IsConnected)
            {
                p3RightMotor = Math.Min(Math.Max(p3RightMotor, 0f), 1f);
                p3LeftMotor = Math.Min(Math.Max(p3LeftMotor, 0f), 1f);
                GamePad.SetVibration(PlayerIndex.Three, p3LeftMotor, p3RightMotor);
            }
            capabilities = GamePad.GetCapabilities(PlayerIndex.Four);
            if(capabilities.IsConnected)
            {
                p4RightMotor = Math.Min(Math.Max(p4RightMotor, 0f), 1f);
                p4LeftMotor = Math.Min(Math.Max(p4LeftMotor, 0f), 1f);
                GamePad.SetVibration(PlayerIndex.Four, p4LeftMotor, p4RightMotor);
            }
        }

        /// <summary>
        /// Adding under a key that is already in use is ignored silently; the existing event keeps
        /// running and is not replaced.
        /// </summary>
        public static void AddRumbleEvent(string key, RumbleEvent rumble)
        {
            if (m_RumbleEvents == null) { m_RumbleEvents = new Dictionary<string, RumbleEvent>(); } //Initialize if necessary
            //Makes sure not to override an existing key
            if (!m_RumbleEvents.ContainsKey(key))
            {
                m_RumbleEvents.Add(key, rumble);
            }
        }

        public static RumbleEvent QueryRumbleEvent(string key)
        {
            RumbleEvent rumble;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            if (m_RumbleEvents == null || key == null || !m_RumbleEvents.TryGetValue(key, out rumble))
            { 
                // A miss returns a newly built event with zero arguments for player one, and it is
                // not stored. Changes to it therefore affect nothing that Update plays.
                return new RumbleEvent(0, 0, 0, 0, 0, PlayerIndex.One);
            }
            return rumble;
        }

    }
}
