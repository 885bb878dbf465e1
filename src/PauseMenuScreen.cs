/*
 * Pause overlay menu that lays its entries out in a right-hand column while a selection marker
 * eases toward the selected entry. The constructor builds the entries, with an unlock entry first
 * only in trial mode, and wires each one to a handler. Update eases the marker before the base
 * update. Draw paints the scene, blurred screenshot, gradient, pause graphic and marker in its own
 * sprite batch, then the base class draws the entries. Quit asks for confirmation before loading
 * the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace RotorGame
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Fields


        /// <summary>
        /// Drawn position of the selection marker and the position it eases toward;
        /// UpdateMenuEntryLocations sets the target, and Update moves the drawn position 20% of the
        /// remaining gap per update.
        /// </summary>
        Vector2 m_NodePosition;
        Vector2 m_NodeTargetPosition;


        Texture2D m_Pause;
        Texture2D m_PauseGradient;

        /// <summary>
        /// Set until the first layout, which snaps the marker straight to its target instead of
        /// sliding it in from the origin.
        /// </summary>
        bool m_FirstEntryUpdate = true;

        MenuEntry unlockGameMenuEntry;
        #endregion
        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
            : base("Paused")
        {

            // Create our menu entries.
            unlockGameMenuEntry = new MenuEntry("UNLOCK FULL GAME");
            MenuEntry resumeGameMenuEntry = new MenuEntry("RESUME");
            MenuEntry optionsGameMenuEntry = new MenuEntry("OPTIONS");
            MenuEntry quitGameMenuEntry = new MenuEntry("QUIT");

            // Hook up menu event handlers.
            unlockGameMenuEntry.Selected += UnlockGameMenuEntrySelected;
            // Resume reuses OnCancel, which calls ExitScreen; with the 0.5 s transition-off time
            // set by MenuScreen, the menu slides away before it is removed.
            resumeGameMenuEntry.Selected += OnCancel;
            optionsGameMenuEntry.Selected += OptionsMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            if (Globals.TRIAL)
            {
                MenuEntries.Add(unlockGameMenuEntry);
                // In trial mode the unlock entry takes index 0, so this starts the highlight on
                // RESUME at index 1; otherwise RESUME is index 0, the base default.
                selectedEntry = 1;
            }
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(optionsGameMenuEntry);
            // Every entry is then given TopRight alignment, so MenuScreen's mouse hit test treats
            // each Position as the entry's top-right corner.
            MenuEntries.Add(quitGameMenuEntry);

            // Align menu entries
            for (int i = 0; i < menuEntries.Count; i++)
                menuEntries[i].alignment = Alignment.TopRight;

            m_FirstEntryUpdate = true;

        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            m_Pause = ScreenManager.Game.Content.Load<Texture2D>("Textures/pause");
            m_PauseGradient = ScreenManager.Game.Content.Load<Texture2D>("Textures/pause_gradient");
        }


        #endregion



        #region Overrides


        /// <summary>
        /// Updates the locations of the menu entries.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Entries stack down from (995, 310) with 64 px spacing, giving Y values of 310, 374,
            // 438 and 502 once fully active (TransitionPosition 0).
            Vector2 position = new Vector2(995, 310);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // The offset is applied to the running position, so it accumulates per entry.
                // Transitioning on at TransitionPosition 0.5 gives 0.25*256 = 64, which cancels
                // the 64 px spacing and places every entry at Y 246.
                MenuEntry menuEntry = menuEntries[i];
                
                // set the entry's position
                if (ScreenState == ScreenState.TransitionOn)
                    position.Y -= transitionOffset * 256;
                else
                    position.Y += transitionOffset * 512;

                menuEntry.Position = position;

                // move down for the next entry
                position.Y += 64;
            }
            // The marker target sits 16 px right of the selected entry's Position and about half
            // its height down. It is skipped when nothing is selected (-1), so the marker keeps
            // its last target.
            if (selectedEntry > -1 && selectedEntry < menuEntries.Count)
                m_NodeTargetPosition = menuEntries[selectedEntry].Position + new Vector2(16, menuEntries[selectedEntry].GetHeight(this, true) * 0.5f - 4);

            // The first layout copies the target into the drawn position, so the marker starts on
            // the selected entry.
            if (m_FirstEntryUpdate)
            {
                m_FirstEntryUpdate = false;
                if (selectedEntry > -1 && selectedEntry < menuEntries.Count)
                    m_NodeTargetPosition = menuEntries[selectedEntry].Position + new Vector2(16, menuEntries[selectedEntry].GetHeight(this, true) * 0.5f - 4);

                m_NodePosition = m_NodeTargetPosition;
            }
        }


        /// <summary>
        /// Update the PauseMenuScreen
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Moves 20% of the remaining distance per update regardless of frame time; for
            // example, a 64 px gap becomes 51.2 and then 40.96. This runs before the base update.
            m_NodePosition.X = MathHelper.Lerp(m_NodePosition.X, m_NodeTargetPosition.X, 0.2f);
            m_NodePosition.Y = MathHelper.Lerp(m_NodePosition.Y, m_NodeTargetPosition.Y, 0.2f);
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Draws the PausMenuScreen
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Draw the background
            ScreenManager.SceneManager.Draw(spriteBatch, gameTime, true, false, false, true);

            // The blurred screenshot is drawn only when one exists; the gradient and pause graphic
            // go on top at fixed pixel positions.
            spriteBatch.Begin();
            if (RotorGame.m_BlurScreenshot != null)
                spriteBatch.Draw(RotorGame.m_BlurScreenshot, Globals.SCREEN_RECT, Color.White);
            spriteBatch.Draw(m_PauseGradient, new Rectangle(0, 0, 1280, 609), Color.White);

            spriteBatch.Draw(m_Pause, new Vector2(718, 219), Color.White);

            // The marker is hidden while no entry is selected, which happens with PC controls when
            // the mouse is off every entry.
            if (selectedEntry != -1)
                spriteBatch.Draw(ScreenManager.SelectTexture, m_NodePosition, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0f);

            // This batch must end before base.Draw, which begins its own batch on the same
            // SpriteBatch to draw the entries over the artwork.
            spriteBatch.End();
            base.Draw(spriteBatch, gameTime);
        }




        public override void UnloadContent()
        {
            base.UnloadContent();

        }
        #endregion
        #region Handle Input


        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Are you sure you want to quit?";

            // Quit is confirmed through a message box; only its Accepted event leads to the main
            // menu.
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message);

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Replaces the current screens with the background and main menu through the loading
            // screen, passing the player who accepted.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new BackgroundScreen(),
                               new MainMenuScreen());
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Options opens on top of this menu for the player who selected it.
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }
        void UnlockGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The main menu is loaded only when UnlockGame reports success; otherwise the pause
            // menu stays as it is.
            if (Globals.UnlockGame(e.PlayerIndex))
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                               new MainMenuScreen());
        }

        #endregion
    }
}
