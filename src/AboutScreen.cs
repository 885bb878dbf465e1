/*
 * Shows a popup about screen that draws a centred credits texture and a back prompt, and restores
 * the entries of the menu screen beneath it when it closes. LoadContent gives the screen its own
 * ContentManager, so UnloadContent releases only this screen's texture. Update keeps menu music
 * playing while the screen is shown. Cancel and select both reach OnCancel, which sets ShowEntries
 * on the next-to-top screen before the base MenuScreen handling runs.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace RotorGame
{
     class AboutScreen : MenuScreen
    {
        /// <summary>
        /// Created in LoadContent, so Draw and UnloadContent must not run before it.
        /// </summary>
        ContentManager content;
        MenuEntry continueGameMenuEntry;
        MenuEntry unlockGameMenuEntry;
        private Texture2D creditsTexture;

        public AboutScreen():
            base("About")
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();
            content = new ContentManager(ScreenManager.Game.Services, "Content");
            creditsTexture = content.Load<Texture2D>("Textures/about");
            IsPopup = true;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Music is set only while this screen is neither exiting nor covered, so a screen
            // opened over it can pick its own music.
            if (!IsExiting && !coveredByOtherScreen)
            {
                Audio.SetState(MusicState.MenuMusic);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            SpriteFont font = ScreenManager.Font;

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            // The origin is half the texture size, so the image is centred horizontally and 100
            // pixels below the screen's vertical centre, fading with TransitionAlpha.
            spriteBatch.Draw(creditsTexture, new Vector2(Globals.SCREEN_WIDTH*0.5f,Globals.SCREEN_HEIGHT*0.5f+100), null, Color.White * TransitionAlpha, 0, new Vector2(creditsTexture.Width,creditsTexture.Height)*0.5f, 1, SpriteEffects.None, 0);
            // Globals.PC_CONTROLS picks keyboard text; otherwise a gamepad B-button prompt is
            // drawn.
            if (!Globals.PC_CONTROLS)
            {
                spriteBatch.DrawString(ScreenManager.Font, "Back", new Vector2(1060,584), Color.White * TransitionAlpha, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
                spriteBatch.Draw(ScreenManager.BButton, new Vector2(1000, 584), null, Color.White * TransitionAlpha, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.DrawString(ScreenManager.Font, "Press ESCAPE to return", new Vector2(800, 590), Color.White * TransitionAlpha, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }

        public override void HandleInput( GameTime gameTime)
        {
            base.HandleInput(gameTime);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {

            // GetScreens()[Count() - 2] is the screen just below the last one in the list.
            if (ScreenManager.GetScreens()[ScreenManager.GetScreens().Count() - 2] is MenuScreen)
            {
                (ScreenManager.GetScreens()[ScreenManager.GetScreens().Count() - 2] as MenuScreen).ShowEntries = true;
            }
            base.OnCancel(playerIndex);
        }

        protected override void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (ScreenManager.GetScreens()[ScreenManager.GetScreens().Count() - 2] is MenuScreen)
            {
                (ScreenManager.GetScreens()[ScreenManager.GetScreens().Count() - 2] as MenuScreen).ShowEntries = true;
            }

            base.OnSelectEntry(entryIndex, playerIndex);
            // OnCancel runs after the base selection handling, so choosing any entry leaves the
            // screen the same way Back does.
            OnCancel(playerIndex);
        }
    }
}
