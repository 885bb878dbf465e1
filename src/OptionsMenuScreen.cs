/*
 * Shows a popup options menu over the screen beneath it, with entries for sound volume, music
 * volume, rumble on controller builds, and Back. Volumes and the rumble flag live in Globals.
 * HandleInput changes them directly, by mouse position along the bar on PC or by left and right
 * steps on a controller, and DrawOptionsBars reads them every frame to draw 20-segment bars and an
 * On/Off marker. Each Draw first lays out the entries for the current transition, which also sets
 * the target that Update eases the selection marker toward. Leaving the menu saves the game.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    class OptionsMenuScreen : MenuScreen
    {
        #region Fields

        MenuEntry soundVolumeEntry;
        MenuEntry musicVolumeEntry;
        MenuEntry rumbleEntry;

        #endregion

        #region Initialization

        Vector2 m_NodePosition;
        Vector2 m_NodeTargetPosition;

        /// <summary>
        /// Builds the options menu entries and shows the screen as a popup.
        /// </summary>
        public OptionsMenuScreen() : base("Options")
        {
            // Create our menu entries.
            soundVolumeEntry = new MenuEntry(string.Empty);
            musicVolumeEntry = new MenuEntry(String.Empty);
            rumbleEntry = new MenuEntry(String.Empty);

            SetMenuEntryText();

            MenuEntry backMenuEntry = new MenuEntry("Back");

            // Hook up menu event handlers.
            soundVolumeEntry.Selected += SoundMenuEntrySelected;
            musicVolumeEntry.Selected += MusicMenuEntrySelected;
            rumbleEntry.Selected += RumbleMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(soundVolumeEntry);
            MenuEntries.Add(musicVolumeEntry);
            // The rumble entry is added only on controller builds, so there the indices are 0
            // sound, 1 music, 2 rumble and 3 Back, while on PC Back is index 2; HandleInput and
            // DrawOptionsBars rely on this order.
            if (!Globals.PC_CONTROLS)
            {
                MenuEntries.Add(rumbleEntry);
            }
            MenuEntries.Add(backMenuEntry);

            soundVolumeEntry.OverrideWidth = 780.0f;
            musicVolumeEntry.OverrideWidth = 780.0f;
            rumbleEntry.OverrideWidth = 780.0f;

            // Makes the first layout pass snap the selection marker into place instead of easing
            // it in from the origin.
            m_FirstEntryUpdate = true;
            IsPopup = true;
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
            // Labels are fixed text, and the values are drawn separately by DrawOptionsBars, so
            // calling this again changes nothing on screen.
            soundVolumeEntry.Text = "Sound";
            musicVolumeEntry.Text = "Music";
            rumbleEntry.Text = "Rumble ";
        }


        #endregion

        #region Handle Input

        protected override void UpdateMenuEntryLocations()
        {
            // Squaring makes entries move slowly while the screen is nearly fully shown and faster
            // as the transition nears its end.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(0.0f, 290.0f);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = 300.0f;

                // each entry is to be offset based on if the screen is coming in or off
                // and should be moving away or towards the outside of the screen accordingly
                if (ScreenState == ScreenState.TransitionOn)
                {
                    // The shift is applied to the running position before each entry, so it
                    // accumulates: entry i moves by (i + 1) × offset × 256. At TransitionPosition
                    // 0.5 the offset is 0.25, a 64-pixel shift that cancels the 64-pixel spacing,
                    // so every entry sits at Y 226.
                    position.Y -= transitionOffset * 256;
                }
                else
                {
                    // Leaving shifts entries downward, by twice the distance per entry.
                    position.Y += transitionOffset * 512;
                }

                // set the entry's position
                menuEntry.Position = position;
                position.Y += 64.0f;

                // Every entry except the last one, Back, is drawn at 0.75 scale.
                if (i != menuEntries.Count - 1)
                    menuEntry.Scale = 0.75f;
            }

            if (selectedEntry != -1)
                m_NodeTargetPosition = menuEntries[selectedEntry].Position + new Vector2(-16.0f, 24.0f);

            if (m_FirstEntryUpdate && selectedEntry != -1)
            {
                m_FirstEntryUpdate = false;
                m_NodePosition = m_NodeTargetPosition;
            }
        }

        bool m_FirstEntryUpdate;

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Moves 20% of the remaining distance on each update, so a 100-pixel gap becomes 80,
            // then 64; the speed depends on how often Update runs, not on elapsed time.
            m_NodePosition.X = MathHelper.Lerp(m_NodePosition.X, m_NodeTargetPosition.X, 0.2f);
            m_NodePosition.Y = MathHelper.Lerp(m_NodePosition.Y, m_NodeTargetPosition.Y, 0.2f);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Requests menu music on every update while this screen is showing and not closing.
            if (!IsExiting && !coveredByOtherScreen)
                Audio.SetState(MusicState.MenuMusic);
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Layout is refreshed on every draw, so entry positions and the marker target follow
            // the transition.
            UpdateMenuEntryLocations();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            // Darkens everything beneath the popup with a mostly opaque black overlay.
            spriteBatch.Draw(this.ScreenManager.BlankTexture, Globals.SCREEN_RECT, new Color(0, 0, 0, 192));

            if (selectedEntry != -1)
                spriteBatch.Draw(this.ScreenManager.SelectTexture, m_NodePosition, null, Color.White, 0.0f, new Vector2(30.0f, 6.0f), 1.0f, SpriteEffects.None, 0.0f);
            // Bars are drawn before the entries, so the entry text appears over them.
            DrawOptionsBars();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // The highlight shows only while this screen is active.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            spriteBatch.End();
        }

        private void DrawOptionsBars()
        {
            // Segment i is lit when i / 20 is below the volume, so 0.5 lights segments 0 to 9, 0
            // lights none and 1 lights all 20. Segments are 6 pixels wide at a 15-pixel pitch,
            // starting 130 pixels right of the entry.
            for (int i = 0; i < 20; i++)
            {
                Color colour = ((float)i / 20.0f) < (Globals.SOUND_VOLUME) ? Color.White : new Color(80, 80, 80);
                ScreenManager.SpriteBatch.Draw(
                    ScreenManager.BlankTexture,
                    new Rectangle((int)menuEntries[0].Position.X + 130 + 15 * i, (int)menuEntries[0].Position.Y + 8, 6, 32),
                    colour);
            }

            for (int i = 0; i < 20; i++)
            {
                Color colour = ((float)i / 20.0f) < (Globals.MUSIC_VOLUME) ? Color.White : new Color(80, 80, 80);
                ScreenManager.SpriteBatch.Draw(
                    ScreenManager.BlankTexture,
                    new Rectangle((int)menuEntries[1].Position.X + 130 + 15 * i, (int)menuEntries[1].Position.Y + 8, 6, 32),
                    colour);
            }

            // The rumble entry exists only on controller builds, so menuEntries[2] is read only
            // then; the current setting is drawn white and the other one grey.
            if (!Globals.PC_CONTROLS)
            {
                if (Globals.RUMBLE_ACTIVE)
                {
                    Vector2 position = menuEntries[2].Position + new Vector2(162, 0);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "On", position, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "/", position + new Vector2(48.0f, 0.0f), Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "Off", position + new Vector2(66.0f, 0.0f), new Color(80, 80, 80), 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    Vector2 position = menuEntries[2].Position + new Vector2(162, 0);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "On", position, new Color(80, 80, 80), 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "/", position + new Vector2(48.0f, 0.0f), Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                    ScreenManager.SpriteBatch.DrawString(
                        ScreenManager.Font, "Off", position + new Vector2(66.0f, 0.0f), Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                }
            }
        }
        
        public override void HandleInput(GameTime gameTime)
        {
            // On PC, a menu select while a volume row is selected sets that volume from the mouse
            // position.
            if (Globals.PC_CONTROLS)
            {
                PlayerIndex p;
                if (InputHandler.IsMenuSelect(ControllingPlayer, out p))
                {
                    switch (selectedEntry)
                    {
                        case 0:
                            {
                                // Maps the mouse X along the bar: 100 pixels right of the entry is
                                // 0, and 291 pixels further is 1, clamped to that range.
                                Globals.SOUND_VOLUME = (InputHandler.MousePosition().X - (menuEntries[0].Position.X + 100.0f)) / 291.0f;
                                Globals.SOUND_VOLUME = MathHelper.Clamp(Globals.SOUND_VOLUME, 0.0f, 1.0f);
                            }
                            break;
                        case 1:
                            {
                                // Same mapping for music: with the entry at X 300 the range runs
                                // from 400 to 691, so a click at X 545.5 gives 0.5.
                                Globals.MUSIC_VOLUME = (InputHandler.MousePosition().X - (menuEntries[1].Position.X + 100.0f)) / 291.0f;
                                Globals.MUSIC_VOLUME = MathHelper.Clamp(Globals.MUSIC_VOLUME, 0.0f, 1.0f);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With a controller, left and right step a volume by 0.1 and keep it within 0 to
                // 1. On the rumble row either direction toggles the setting and queues a short
                // rumble event for the controlling player.
                if (InputHandler.IsMenuLeft(ControllingPlayer))
                {
                    switch (selectedEntry)
                    {
                        case 0:
                            {
                                Globals.SOUND_VOLUME -= 0.1f;
                                // Repeated 0.1 steps are float sums, so a volume can land near a
                                // tenth rather than exactly on one; the clamp keeps it in range.
                                Globals.SOUND_VOLUME = Math.Max(0.0f, Globals.SOUND_VOLUME);
                            }
                            break;
                        case 1:
                            {
                                Globals.MUSIC_VOLUME -= 0.1f;
                                Globals.MUSIC_VOLUME = Math.Max(0.0f, Globals.MUSIC_VOLUME);
                            }
                            break;
                        case 2:
                            {
                                Globals.RUMBLE_ACTIVE = !Globals.RUMBLE_ACTIVE;
                                RumbleManager.AddRumbleEvent("MenuRumble", new RumbleEvent(0.5f, 0.5f, 0.0f, 0.0f, 0.1f, (PlayerIndex)ControllingPlayer));
                            }
                            break;
                        default:
                            break;
                    }
                }

                if (InputHandler.IsMenuRight(ControllingPlayer))
                {
                    switch(selectedEntry)
                    {
                        case 0:
                            {
                                Globals.SOUND_VOLUME += 0.1f;
                                Globals.SOUND_VOLUME = Math.Min(1.0f, Globals.SOUND_VOLUME);
                            }
                            break;
                        case 1:
                            {
                                Globals.MUSIC_VOLUME += 0.1f;
                                Globals.MUSIC_VOLUME = Math.Min(1.0f, Globals.MUSIC_VOLUME);
                            }
                            break;
                        case 2:
                            {
                                Globals.RUMBLE_ACTIVE = !Globals.RUMBLE_ACTIVE;
                                RumbleManager.AddRumbleEvent("MenuRumble", new RumbleEvent(0.5f, 0.5f, 0.0f, 0.0f, 0.1f, (PlayerIndex)ControllingPlayer));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Base handling runs last, so the adjustments above use selectedEntry as it was when
            // this method began.
            base.HandleInput(gameTime);
        }


        /// <summary>
        /// Event handler for when the Sound menu entry is selected.
        /// </summary>
        void SoundMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            SetMenuEntryText();
        }


        /// <summary>
        /// Event handler for when the Music menu entry is selected.
        /// </summary>
        void MusicMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            SetMenuEntryText();
        }


        /// <summary>
        /// Event handler for when the Rumble menu entry is selected.
        /// </summary>
        void RumbleMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Choosing the rumble entry toggles it the same way left and right do on that row.
            Globals.RUMBLE_ACTIVE = !Globals.RUMBLE_ACTIVE;
            RumbleManager.AddRumbleEvent("MenuRumble", new RumbleEvent(0.5f, 0.5f, 0.0f, 0.0f, 0.1f, (PlayerIndex)ControllingPlayer));
            SetMenuEntryText();
        }


        void ConfirmResetGameAccepted(object sender, PlayerIndexEventArgs e)
        {
        }


        /// <summary>
        /// When the user leaves the options menu, the menu screen below it
        /// shows its entries again and the current save is written.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Needs at least two screens on the stack; if the screen directly below this popup is
            // a MenuScreen, it is told to show its entries again.
            if (ScreenManager.GetScreens()[ScreenManager.GetScreens().Length - 2] is MenuScreen)
            {
                (ScreenManager.GetScreens()[ScreenManager.GetScreens().Length - 2] as MenuScreen).ShowEntries = true;
            }

            // Writes the current save every time the menu is left, whether or not anything
            // changed.
            Globals.SaveGame(Globals.CurrentSave);
            base.OnCancel(playerIndex);
        }


        #endregion
    }
}
