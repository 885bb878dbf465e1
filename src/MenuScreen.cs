using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        #region Fields
        
        /// <summary>
        /// This can be -1 in PC mode when the mouse is over no entry, and also after stepping
        /// through an empty list. OnSelectEntry ignores out-of-range values.
        /// </summary>
        protected int selectedEntry = 0;
        protected int prevSelectedEntry = 0;
        protected string menuTitle;
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected bool showEntries = true;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        public bool ShowEntries
        {
            get { return showEntries; }
            set { showEntries = value; }
        }

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            // Half-second fades in both directions. UpdateMenuEntryLocations also uses the same
            // TransitionPosition to slide the entries.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            
        }

        #endregion

        #region Handle Input

        public override void HandleInput(GameTime gameTime)
        {
            // Move to the previous menu entry?
            int oldSelectedEntry = selectedEntry;

            // In PC mode the selection comes only from mouse hover each frame. Up and down menu
            // input is not read at all.
            if (Globals.PC_CONTROLS)
            {
                CheckMouseOnMenuEntries();
                // The click sounds only when the hover moves onto a different entry, not when the
                // mouse leaves every entry.
                if (selectedEntry > -1 && oldSelectedEntry != selectedEntry)
                    Audio.PlaySound("click_01", Vector2.Zero);
            }
            else
            {
                if (InputHandler.IsMenuUp(ControllingPlayer))
                {
                    // In gamepad mode a ControllingPlayer is required, because casting a null
                    // PlayerIndex? throws.
                    GamePadState gamePadState = GamePad.GetState((PlayerIndex)ControllingPlayer);
                    // The move is ignored while the left stick has any sideways deflection, so a
                    // diagonal push does not change the selection.
                    if (gamePadState.ThumbSticks.Left.X == 0.0f)
                    {
                        Audio.PlaySound("click_01", Vector2.Zero);
                        selectedEntry--;

                        // Wraps from the first entry to the last. With no entries, the selection
                        // becomes -1.
                        if (selectedEntry < 0)
                            selectedEntry = menuEntries.Count - 1;
                    }
                }

                // Move to the next menu entry?
                if (InputHandler.IsMenuDown(ControllingPlayer))
                {
                    if (Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)ControllingPlayer).ThumbSticks.Left.X == 0.0f)
                    {
                        Audio.PlaySound("click_01", Vector2.Zero);
                        selectedEntry++;

                        // Wraps from the last entry back to the first.
                        if (selectedEntry >= menuEntries.Count)
                            selectedEntry = 0;
                    }
                }
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            PlayerIndex playerIndex;

            // Select is checked before cancel, so if both are pressed in the same frame only
            // select acts.
            if (InputHandler.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
                Audio.PlaySound("click_02", Vector2.Zero);
            }
            else if (InputHandler.IsMenuCancel(ControllingPlayer, out playerIndex))
            {                
                OnCancel(playerIndex);
                Audio.PlaySound("click_02", Vector2.Zero);
            }
                       
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Guards against -1 from mouse mode and against empty menus.
            if (entryIndex > -1 && entryIndex < menuEntries.Count)
                menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }


        /// <summary>
        /// Updates the locations of each menu entry, which are calculated based on the transition position.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            // make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            
            // start at Y = 175; each X value is generated per entry
            Vector2 position = new Vector2(0f, 175);
            
            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // The slide offset is TransitionPosition squared. For example, a position of 0.5
                // gives 0.25, so while fading in an entry sits 64 px left of centre. In any other
                // state it sits 128 px right, which is zero offset once Active because the
                // position is then 0.
                MenuEntry menuEntry = menuEntries[i];

                // each entry is to be centered horizontally
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this, true) / 2;

                // set the entry's position
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                menuEntry.Position = position;

                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this, true);
            }
        }


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first so that IsActive below reflects this frame's transition
            // state.
            base.Update(gameTime, otherScreenHasFocus,
                                             coveredByOtherScreen);
            // Update each nested MenuEntry object.
            if (selectedEntry != prevSelectedEntry)
                prevSelectedEntry = selectedEntry;
            
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // No entry is highlighted while the screen is fading out, hidden or lacks focus.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Layout is recomputed during Draw, so the mouse hit test in HandleInput uses the
            // positions from the previous Draw.
            UpdateMenuEntryLocations();

            GraphicsDevice graphics = ScreenManager.GraphicsDevice;

            SpriteFont font = ScreenManager.Font;

            // This opens its own batch, so a derived Draw must end any batch it began before
            // calling this method.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Draw each menu entry in turn.
            if(showEntries)
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);

            }

            spriteBatch.End();
        }
        #endregion

        #region Helper Methods
        void CheckMouseOnMenuEntries()
        {
            // The selection is reset every frame, so it is lost when the mouse leaves all entries.
            // Where entries overlap, the last one containing the mouse wins.
            selectedEntry = -1;
            for (int i = 0; i < menuEntries.Count; i++)
            {
                int gameScreenMenuEntryHeight = menuEntries[i].GetHeight(this, true);
                int gameScreenMenuEntryWidth = menuEntries[i].GetWidth(this, true);
                // The default rectangle is centred on Position. It applies to any alignment not
                // listed below.
                Rectangle buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth * 0.5f), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight * 0.5f), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                // Position is read as the anchor named by the alignment. For example, with
                // TopRight the Position is the top-right corner, so the rectangle starts one width
                // to its left.
                switch (menuEntries[i].alignment)
                {
                    case Alignment.BottomCenter:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth * 0.5f), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.BottomLeft:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.BottomRight:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.MiddleCenter:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth * 0.5f), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight * 0.5f), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.MiddleLeft:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight * 0.5f), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.MiddleRight:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth), (int)(menuEntries[i].Position.Y - gameScreenMenuEntryHeight * 0.5f), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.TopCenter:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth * 0.5f), (int)(menuEntries[i].Position.Y), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.TopLeft:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X), (int)(menuEntries[i].Position.Y), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    case Alignment.TopRight:
                        buttonCollision = new Rectangle((int)(menuEntries[i].Position.X - gameScreenMenuEntryWidth), (int)(menuEntries[i].Position.Y), gameScreenMenuEntryWidth, gameScreenMenuEntryHeight);
                        break;
                    default:
                        break;
                }




                if (buttonCollision.Contains((int)InputHandler.MousePosition().X, (int)InputHandler.MousePosition().Y))
                {
                    selectedEntry = i;
                }
            }

        }
        #endregion
    }
}
