/*
 * Shows a confirmation box with a message and Yes/No choices over a dimmed view of the screens
 * beneath it. Globals.PC_CONTROLS picks the input mode. With the mouse, CheckMouseOnMenuEntries
 * hit-tests the two menu entries each input pass and a left click acts on the hovered one.
 * Otherwise the menu-select and menu-cancel inputs decide. Draw renders the box and also sets the
 * menu entry positions that the mouse hit-test reads, so hover detection uses the layout from the
 * last Draw. Choices reach the caller through the Accepted and Cancelled events.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
#endregion

namespace RotorGame
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Text shown in the box, with the usage lines already appended when the constructor was
        /// asked for them.
        /// </summary>
        string message;
        /// <summary>
        /// Index 0 is Yes and index 1 is No; HandleInput and CheckMouseOnMenuEntries rely on that
        /// order. In this class the entries only supply mouse hit boxes, while the visible labels
        /// are drawn separately in Draw.
        /// </summary>
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Hovered entry index, or -1 for none; it is cleared on every mouse check and every
        /// gamepad pass, so a click with the cursor off both entries does nothing.
        /// </summary>
        int selectedEntry = 0;
        /// <summary>
        /// Lift of the black label above its grey shadow copy in Draw; a gamepad choice sets the
        /// matching offset to zero, which drops the label onto its shadow so it looks pressed.
        /// </summary>
        Vector2 yesOffset = new Vector2(0, -4);
        Vector2 noOffset = new Vector2(0, -4);

        #endregion

        #region Events

        /// <summary>
        /// Raised with the player index that made the choice; in mouse mode that is
        /// ControllingPlayer.Value, so a controlling player must be set there.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor that leaves out the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, false)
        { }


        /// <summary>
        /// Constructor lets the caller specify whether to include the standard
        /// "A=ok, B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText)
        {
            if (includeUsageText)
            {
                this.message = message + "\n" + "A button, Space, Enter = ok\n" +
                                               "B button, Esc = cancel";
            }
            else
            {
                this.message = message;
            }

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            //Initialize the Yes and No menu entries
            MenuEntry yesEntry = new MenuEntry("Yes");
            MenuEntry noEntry = new MenuEntry("No");
            yesEntry.Color = Color.Black;
            noEntry.Color = Color.Black;
            menuEntries.Add(yesEntry);
            menuEntries.Add(noEntry);
        }


        public override void LoadContent()
        {
            
        }


        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            // Hover is recomputed before the click test, so a click acts on the entry under the
            // cursor now, measured against positions from the last Draw. Yes only raises Accepted,
            // while No raises Cancelled and then closes the box.
            if (Globals.PC_CONTROLS)
            {
                CheckMouseOnMenuEntries();

                if (InputHandler.IsLeftClick())
                {
                    if (selectedEntry == 0)
                    {
                        if (Accepted != null)
                            Accepted(this, new PlayerIndexEventArgs(ControllingPlayer.Value));

                    }
                    else if (selectedEntry == 1)
                    {
                        if (Cancelled != null)
                            Cancelled(this, new PlayerIndexEventArgs(ControllingPlayer.Value));

                        ExitScreen();
                    }
                }

            }
            else
            {
                // This mode has no hover, so clearing the index keeps Draw from enlarging either
                // label.
                selectedEntry = -1;
                PlayerIndex playerIndex;
                if (InputHandler.IsMenuSelect(ControllingPlayer, out playerIndex))
                {
                    // Raise the accepted event, then exit the message box.
                    if (Accepted != null)
                        Accepted(this, new PlayerIndexEventArgs(playerIndex));
                    // Zeroing the offset makes the Yes label sit on its shadow during the exit
                    // transition.
                    yesOffset = Vector2.Zero;
                    ExitScreen();
                }
                else if (InputHandler.IsMenuCancel(ControllingPlayer, out playerIndex))
                {
                    // Raise the cancelled event, then exit the message box.
                    if (Cancelled != null)
                        Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                    noOffset = Vector2.Zero;
                    ExitScreen();
                }
            }
            
        }


        #endregion

        #region Draw


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {

            // Darken down any other screens that were drawn beneath the popup.
            SpriteFont font = ScreenManager.Font;

            // Dims what lies beneath by up to two thirds, scaled by the transition so the dimming
            // fades in and out with the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            float scale = 0.85f;
            Vector2 viewportSize = new Vector2(Globals.SCREEN_WIDTH, Globals.SCREEN_HEIGHT);
            // Measured unscaled and then multiplied by the same 0.85 later passed to DrawString;
            // centring halves the space left over after subtracting it from the screen size.
            Vector2 textSize = font.MeasureString(this.message) * scale;
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 32;
            // Height is twice the text height plus padding, which leaves room below the message
            // for the Yes/No row. For example, scaled text of 400 by 50 gives a box 464 wide and
            // 164 tall, starting 32 pixels left of and above the text.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y * 2 + vPad * 2);

            // Fade the popup alpha during transitions.
            Color color = Color.White * TransitionAlpha;

            // Immediate mode draws each call in order, so the grey copies drawn first end up
            // underneath the later ones.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            // Draw the background rectangle.
            spriteBatch.Draw(ScreenManager.BlankTexture, 
                                new Rectangle(backgroundRectangle.X, backgroundRectangle.Y + 4,
                                    backgroundRectangle.Width, backgroundRectangle.Height),
                                new Color(128, 128, 128) * TransitionAlpha);
            // The grey rectangle drawn first, 4 pixels lower, shows below this white one as a drop
            // shadow; the message text repeats the same trick.
            spriteBatch.Draw(ScreenManager.BlankTexture, backgroundRectangle, color);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition + new Vector2(0, 4), new Color(128, 128, 128) * TransitionAlpha, 0, Vector2.Zero, scale, 0, 0);
            spriteBatch.DrawString(font, message, textPosition, Color.Black * TransitionAlpha, 0, Vector2.Zero, scale, 0, 0);

            // Hit-box anchors for the mouse check, recomputed from the box centre every frame.
            // CheckMouseOnMenuEntries treats Position.X as the left edge and Position.Y as the
            // vertical middle.
            menuEntries[0].Position = new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(-145, 35);
            menuEntries[1].Position = new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(117, 35);

            if(!Globals.PC_CONTROLS)
            {
                // Button icons appear only in gamepad mode, next to the labels, scaled 1.65 about
                // texture point (16,16).
                spriteBatch.Draw(ScreenManager.AButton, new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(-158, 32),
                    null, Color.White * TransitionAlpha, 0, new Vector2(16), 1.65f, SpriteEffects.None, 0);
                spriteBatch.Draw(ScreenManager.BButton, new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(90, 32),
                    null, Color.White * TransitionAlpha, 0, new Vector2(16), 1.65f, SpriteEffects.None, 0);
            }
            

            // In mouse mode the hovered label grows by 25%, so its scale of 0.75 becomes 0.9375.
            float yesScale = 1.0f, noScale = 1.0f;

            if (Globals.PC_CONTROLS)
            {
                if (selectedEntry == 0)
                    yesScale *= 1.25f;
                else if (selectedEntry == 1)
                    noScale *= 1.25f;
            }

            // Each label is drawn twice: a grey copy at the base position, then the black copy
            // moved by its offset. That offset is 4 pixels up until a gamepad choice zeroes it.
            spriteBatch.DrawString(font, "Yes", new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(-120, 16),
                                           new Color(128, 128, 128) * TransitionAlpha, 0, Vector2.Zero, 0.75f * yesScale, 0, 0);
            spriteBatch.DrawString(font, "Yes", new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(-120, 16) + yesOffset,
                                           Color.Black * TransitionAlpha, 0, Vector2.Zero, 0.75f * yesScale, 0, 0);
            spriteBatch.DrawString(font, "No", new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) +  new Vector2(132, 16),
                                           new Color(128, 128, 128) * TransitionAlpha, 0, Vector2.Zero, 0.75f * noScale, 0, 0);
            spriteBatch.DrawString(font, "No", new Vector2(backgroundRectangle.Center.X, backgroundRectangle.Center.Y) + new Vector2(132, 16) + noOffset,
                                           Color.Black * TransitionAlpha, 0, Vector2.Zero, 0.75f * noScale, 0, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Checks to see if the mouse is currently hovering over any buttons
        /// </summary>
        void CheckMouseOnMenuEntries()
        {
            // Starting from no selection means that moving off both boxes clears the hover.
            selectedEntry = -1;
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Sizes are measured against the first screen the manager returns.
                int entryHeight = menuEntries[i].GetHeight(this.ScreenManager.GetScreens()[0], true);
                int entryWidth = menuEntries[i].GetWidth(this.ScreenManager.GetScreens()[0], true);

                // The box extends entryWidth to the right of Position.X and is centred vertically
                // on Position.Y. If boxes overlap, the later entry (No) wins because the loop
                // keeps the last hit.
                Rectangle entryBounds = new Rectangle((int)(menuEntries[i].Position.X),
                                            (int)(menuEntries[i].Position.Y - (entryHeight * .5f)),
                                            entryWidth,
                                            entryHeight);

                if (entryBounds.Contains((int)InputHandler.MousePosition().X, (int)InputHandler.MousePosition().Y))
                {
                    selectedEntry = i;
                }
            }
        }
        #endregion
    }
}
