/*
 * Shows the title menu over an animated backdrop, and hands off to gameplay, options, about,
 * unlock or exit. The constructor builds the entry list, adding an unlock entry first in trial
 * mode. LoadContent fills three parallax layers of 24 randomly chosen rock sprites each. Update
 * scrolls those layers, eases a selection marker and strip toward the selected entry, adds or
 * removes the Continue and unlock entries from the save and trial state, and retries loading the
 * save until it succeeds. Draw renders the backdrop through the shared bloom component, then the
 * bloomed image, the logo and the highlight strip, and then lets the base class draw the entries.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion


namespace RotorGame
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        #region Fields

        Texture2D gradient;
        Texture2D logo;
        Texture2D vig;
        /// <summary>
        /// Not added by the constructor: Update inserts it at index 0 once a non-trial save has a
        /// checkpoint above zero.
        /// </summary>
        MenuEntry continueGameMenuEntry;
        /// <summary>
        /// In the list only if TRIAL was set at construction; Update removes it once TRIAL becomes
        /// false.
        /// </summary>
        MenuEntry unlockGameMenuEntry;
        
        /// <summary>
        /// Static, so it is shared by every instance. It is set only after Globals.LoadGame
        /// succeeds, so a failed load is retried on every Update.
        /// </summary>
        static bool loadedGameData;

        /// <summary>
        /// Eases toward m_NodeTargetPosition by 20% of the gap per Update; the strip eases by 10%,
        /// so it trails the marker.
        /// </summary>
        Vector2 m_NodePosition;
        Vector2 m_NodeTargetPosition;
        Vector2 m_StripPosition;
        Vector2 m_StripTargetPosition;

        Clouds clouds;

        /// <summary>
        /// Each layer keeps three parallel lists (texture, position, angle) that share an index.
        /// Draw loops over the piece count and indexes the other two lists, so all three must stay
        /// the same length.
        /// </summary>
        private List<Texture2D> m_BackPieces;
        private List<Vector2> m_BackPos;
        private List<float> m_BackAngles;

        private List<Texture2D> m_MidPieces;
        private List<Vector2> m_MidPos;
        private List<float> m_MidAngles;

        private List<Texture2D> m_FrontPieces;
        private List<Vector2> m_FrontPos;
        private List<float> m_FrontAngles;
        
        #endregion
        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("")
        {
            // Create our menu entries.

            unlockGameMenuEntry = new MenuEntry("Unlock full game");
            // Continue is only created here; Update decides when it joins the list.
            continueGameMenuEntry = new MenuEntry("Continue");
            
            // Hook up menu event handlers.
            unlockGameMenuEntry.Selected += UnlockGameMenuEntrySelected;
            continueGameMenuEntry.Selected += ContinueGameMenuEntrySelected;

            unlockGameMenuEntry.Color = Color.Black;
            continueGameMenuEntry.Color = Color.Black;

            // Replaces the entry list, so only the entries added below appear.
            menuEntries = new List<MenuEntry>();

            // In trial mode unlock sits at index 0, and selectedEntry = 1 starts the selection on
            // New Game instead.
            if (Globals.TRIAL)
            {
                MenuEntries.Add(unlockGameMenuEntry);
                selectedEntry = 1;
            }

            MenuEntry playGameMenuEntry = new MenuEntry("New Game");
            MenuEntry optionsMenuEntry = new MenuEntry("Options");
            MenuEntry aboutGameMenuEntry = new MenuEntry("About");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            aboutGameMenuEntry.Selected += AboutMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(aboutGameMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntries[i].Color = Color.Black;
            }

            // Reapplies preset 6, the same one RotorGame.Initialize sets, to the static bloom
            // component that the Draw passes go through.
            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];

            clouds = new Clouds();
            clouds.Init();
            // The clouds get their own SceneManager, built with null.
            clouds.SceneManager = new SceneManager(null);
        }
        #endregion
        public override void Init()
        {
            base.Init();
        }
        #region Content

        /// <summary>
        /// Loads the content for this screen
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            gradient = ScreenManager.Game.Content.Load<Texture2D>("Textures/menuGradient");
            logo = ScreenManager.Game.Content.Load<Texture2D>("Textures/logo");
            vig = ScreenManager.Game.Content.Load<Texture2D>("Textures/vig");

            clouds.Load(ScreenManager.Game.Content);

            m_BackPieces = new List<Texture2D>();
            m_BackPos = new List<Vector2>();
            m_BackAngles = new List<float>();

            // 24 pieces spaced 256 px apart, so i = 23 starts at X = 5888, far past the 1280-wide
            // screen. Y is 550 plus a random offset of up to 64 either way. Types 0 to 3 each pick
            // one of four textures. ContentManager returns its cached asset for a repeated name,
            // so the 24 loads share those textures.
            for (int i = 0; i < 24; i++)
            {
                int type = Globals.RandIntRange(0, 4);

                if (type == 0)
                {
                    m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder"));
                }
                else if (type == 1)
                {
                    m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2"));
                }
                else if (type == 2)
                {
                    m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground"));
                }
                else if(type == 3)
                {
                    m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece"));
                }

                m_BackPos.Add(new Vector2(i * 256, 550 + Globals.RandIntRange(-64, 64)));
                m_BackAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
            }

            m_MidPieces = new List<Texture2D>();
            m_MidPos = new List<Vector2>();
            m_MidAngles = new List<float>();

            // Same construction as the back layer, with a base Y of 600.
            for (int i = 0; i < 24; i++)
            {
                int type = Globals.RandIntRange(0, 4);

                if (type == 0)
                {
                    m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder"));
                }
                else if (type == 1)
                {
                    m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2"));
                }
                else if (type == 2)
                {
                    m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground"));
                }
                else if (type == 3)
                {
                    m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece"));
                }

                m_MidPos.Add(new Vector2(i * 256, 600 + Globals.RandIntRange(-64, 64)));
                m_MidAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
            }

            m_FrontPieces = new List<Texture2D>();
            m_FrontPos = new List<Vector2>();
            m_FrontAngles = new List<float>();

            // The front layer uses the blurred texture variants and a base Y of 720, the bottom
            // edge of the screen.
            for (int i = 0; i < 24; i++)
            {
                int type = Globals.RandIntRange(0, 4);

                if (type == 0)
                {
                    m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder_blur"));
                }
                else if (type == 1)
                {
                    m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2_blur"));
                }
                else if (type == 2)
                {
                    m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground_blur"));
                }
                else if (type == 3)
                {
                    m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece_blur"));
                }

                m_FrontPos.Add(new Vector2(i * 256, 720 + Globals.RandIntRange(-64, 64)));
                m_FrontAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Overload because all the menu entries slide sideways, more alpha polish
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // start at Y = 276; each X value is generated per entry
            Vector2 position = new Vector2(0f, 276f);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // X restarts at 720 for every entry. During TransitionOn it is pulled left by up
                // to 256 px; in any other state it is pushed right by up to 512 px. For example,
                // TransitionPosition 0.5 gives an offset of 0.25, so X = 656 while transitioning
                // on, or 848 otherwise.
                position.X = 720f;
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // set the entry's position
                menuEntry.Position = position;

                // move down for the next entry the size of the entry plus an arbitrary gap
                position.Y += 51f;
            }

            // Only a selection inside the list moves the targets. The marker aims 16 px left of
            // and 32 px below the entry, and the strip aims at the same point.
            if (selectedEntry > -1 && selectedEntry < menuEntries.Count)
            {
                m_NodeTargetPosition = menuEntries[selectedEntry].Position
                                       + new Vector2(-16f, 32f);

                m_StripTargetPosition = m_NodeTargetPosition;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            
            // Each Update closes 20% of the remaining gap, so a 100 px gap becomes 80, then 64.
            // Because the step is per frame, not per elapsed time, the speed depends on frame
            // rate.
            m_NodePosition.X = MathHelper.Lerp(m_NodePosition.X, m_NodeTargetPosition.X, 0.2f);
            m_NodePosition.Y = MathHelper.Lerp(m_NodePosition.Y, m_NodeTargetPosition.Y, 0.2f);

            m_StripPosition.X = MathHelper.Lerp(m_StripPosition.X, m_StripTargetPosition.X, 0.1f);
            m_StripPosition.Y = MathHelper.Lerp(m_StripPosition.Y, m_StripTargetPosition.Y, 0.1f);

            clouds.Update(gameTime);

            // The back layer moves 2 px per Update. A piece past X = -2000 returns to X = 1280
            // with a new random Y but keeps its texture and angle.
            for (int i = 0; i < m_BackPos.Count; i++)
            {
                m_BackPos[i] = m_BackPos[i] - new Vector2(2, 0);
                if (m_BackPos[i].X < -2000)
                {
                    m_BackPos[i] = new Vector2(1280, 550 + Globals.RandIntRange(-64, 64));
                }
            }

            // The mid layer moves 4 px per Update and wraps sooner, at X = -640.
            for (int i = 0; i < m_MidPos.Count; i++)
            {
                m_MidPos[i] = m_MidPos[i] - new Vector2(4, 0);
                if (m_MidPos[i].X < -640)
                {
                    m_MidPos[i] = new Vector2(1280, 600 + Globals.RandIntRange(-64, 64));
                }
            }

            // The front layer is the fastest, at 6 px per Update, giving the parallax; it wraps at
            // -2000 like the back layer.
            for (int i = 0; i < m_FrontPos.Count; i++)
            {
                m_FrontPos[i] = m_FrontPos[i] - new Vector2(6, 0);
                if (m_FrontPos[i].X < -2000)
                {
                    m_FrontPos[i] = new Vector2(1280, 720 + Globals.RandIntRange(-64, 64));
                }
            }


            // The Contains check stops Continue being inserted again on later frames. Because the
            // save is loaded further down, Continue can appear only on the frame after the load
            // succeeds.
            if (!Globals.TRIAL
                && Globals.CurrentSave != null
                && Globals.CurrentSave.checkpoint > 0
                && !MenuEntries.Contains(continueGameMenuEntry))
            {
                MenuEntries.Insert(0, continueGameMenuEntry);
            }

            // RotorGame.Update copies Guide.IsTrialMode into TRIAL every frame, so the unlock
            // entry disappears once the game stops being a trial.
            if (!Globals.TRIAL && MenuEntries.Contains(unlockGameMenuEntry))
            {
                MenuEntries.Remove(unlockGameMenuEntry);
            }

            // Lazily load the save data, once, if it exists.
            if (!loadedGameData && Globals.LoadGame(out Globals.CurrentSave))
            {
                loadedGameData = true;
            }

            // The menu music state is reasserted every frame while this screen is active and
            // uncovered.
            if (!IsExiting && !coveredByOtherScreen)
            {
                Audio.SetState(MusicState.MenuMusic);
            }
        }

        /// <summary>
        /// Draws the main menu screen.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The first pass draws into the bloom component between BeginDraw and End. Its
            // finalTarget is then drawn as a full-screen image in the second pass.
            RotorGame.BloomComponent.BeginDraw();

            spriteBatch.Begin();

            // Fills the 1280x720 area with a flat sky colour before the clouds and rocks.
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 0, 1280, 720), new Color(54, 138, 187));

            clouds.Draw(new GameTime(), spriteBatch);

            for (int i = 0; i < m_BackPieces.Count; i++)
            {
                // Layers are drawn back to front. The back layer is darkened to 100/255 and drawn
                // at scale 3; the mid layer is untinted at scale 1; the front layer is blurred,
                // tinted to 128 and drawn at scale 3.
                spriteBatch.Draw(m_BackPieces[i], m_BackPos[i], null, new Color(100, 100, 100, 255), m_BackAngles[i], Vector2.Zero, 3.0f, SpriteEffects.None, 0);
            }

            for (int i = 0; i < m_MidPieces.Count; i++)
            {
                spriteBatch.Draw(m_MidPieces[i], m_MidPos[i], null, new Color(255, 255, 255, 255), m_MidAngles[i], Vector2.Zero, 1.0f, SpriteEffects.None, 0);
            }

            for (int i = 0; i < m_FrontPieces.Count; i++)
            {
                spriteBatch.Draw(m_FrontPieces[i], m_FrontPos[i], null, new Color(128, 128, 128, 255), m_FrontAngles[i], Vector2.Zero, 3.0f, SpriteEffects.None, 0);
            }

            // The vignette is drawn at half alpha over everything in the bloom pass.
            spriteBatch.Draw(vig, new Rectangle(0, 0, 1280, 720), new Color(255,255,255,128));

            spriteBatch.End();

            RotorGame.BloomComponent.End();

            spriteBatch.Begin();

            spriteBatch.Draw(RotorGame.BloomComponent.finalTarget, new Rectangle(0, 0, 1280, 720), Color.White);

            // The logo and the strip are drawn after the bloomed image, so they are not bloomed.
            spriteBatch.Draw(logo, new Vector2(96, 155), Color.White);
            
            if(selectedEntry != -1 && showEntries)
            {
                // A grey bar drawn 6 px below the white bar gives the strip a shadow edge. Both
                // bars are 54 px tall and follow the eased strip Y, not the entry directly.
                spriteBatch.Draw(this.ScreenManager.BlankTexture, new Rectangle(0, (int)m_StripPosition.Y - 20, 1280, 54), new Color(200, 200, 200));
                spriteBatch.Draw(this.ScreenManager.BlankTexture, new Rectangle(0, (int)m_StripPosition.Y - 26, 1280, 54), Color.White);

                // Origin (30, 6) sets which texel of the select texture sits on m_NodePosition.
                spriteBatch.Draw(ScreenManager.SelectTexture, m_NodePosition, null, Color.Black, 0f, new Vector2(30f, 6f), 1f, SpriteEffects.None, 0f);
            }

            spriteBatch.End();

            // The base class draws the entries last, on top of the strip.
            base.Draw(spriteBatch, gameTime);
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Gets when a new game is requested. Checks if the player has a saved
        /// checkpoint.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Requires Globals.CurrentSave to be set. With no checkpoint, the confirmation is
            // skipped and the accept handler is called directly for the controlling player.
            if (Globals.CurrentSave.checkpoint == 0)
            {
                ConfirmResetGameAccepted(null, new PlayerIndexEventArgs(ControllingPlayer.Value));
            }
            else
            {
                MessageBoxScreen confirmPlayGameMessageBox = new MessageBoxScreen(
                   "Reset your game progress?", false);

                confirmPlayGameMessageBox.Accepted += ConfirmResetGameAccepted;
                ScreenManager.AddScreen(confirmPlayGameMessageBox, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the user wants to reset game progress.
        /// </summary>
        void ConfirmResetGameAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Clears the in-memory checkpoint before starting a fresh GameplayScreen.
            // RotorGame.OnExiting writes this save out when the game exits.
            Globals.CurrentSave.checkpoint = 0;
            LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameplayScreen());
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
            // Draw skips the strip and marker while showEntries is false.
            showEntries = false;
        }

        /// <summary>
        /// Event handler for when the About Game menu entry is selected.
        /// </summary>
        void AboutMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new AboutScreen(), e.PlayerIndex);
            showEntries = false;
        }

        /// <summary>
        /// Event handler for when the user chooses to exit the game
        /// </summary>
        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Are you sure you want to exit?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message, false);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // A trial exit goes through the sell screen, which calls OnSellScreenExit to quit. The
            // full game quits at once.
            if (Globals.TRIAL)
            {
                SellScreen sellScreen = new SellScreen();
                sellScreen.OnExit += OnSellScreenExit;
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, sellScreen);
            }
            else
            {
                ScreenManager.Game.Exit();
            }
        }

        /// <summary>
        /// Called after the user exits the sell screen.
        /// </summary>
        private void OnSellScreenExit()
        {
            // Game.Exit leads to RotorGame.OnExiting, which saves Globals.CurrentSave.
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Cancelling the main menu does nothing.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }
        
        /// <summary>
        /// Unlocks the full version of the game.
        /// </summary>
        private void UnlockGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Update removes the unlock entry once TRIAL turns false.
            Globals.UnlockGame(e.PlayerIndex);
        }

        /// <summary>
        /// Continues a saved game.
        /// </summary>
        private void ContinueGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Unlike New Game, this keeps the saved checkpoint.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new GameplayScreen());
        }
        #endregion
    }
}
