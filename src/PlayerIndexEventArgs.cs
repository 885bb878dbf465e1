#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace RotorGame
{
    /// <summary>
    /// Custom EventArgs which includes the Player who provoked the event.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only, so handlers always see the player the
        /// event was raised with.
        /// </summary>
        private PlayerIndex playerIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the player who provoked the event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
