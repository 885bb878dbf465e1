/*
 * Fills the whole screen rectangle with the screen manager's blank texture as a backdrop for other
 * screens, fading in and out over half a second as it transitions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    class BackgroundScreen : GameScreen
    {
        Texture2D backgroundTexture;

        public BackgroundScreen()
        {
            // Set transition times for this screen
            TransitionOnTime = System.TimeSpan.FromSeconds(0.5);
            TransitionOffTime = System.TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            // Load our background texture
            backgroundTexture = ScreenManager.BlankTexture;
        }

        public override void UnloadContent()
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base update treats this screen as
            // uncovered even when another screen lies over it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            
            // Uses TransitionAlpha for red, green and blue alike, so the brightness of the fill
            // follows the transition.
            spriteBatch.Draw(backgroundTexture,
                             Globals.SCREEN_RECT,
                             new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            
            spriteBatch.End();
        }
    }
}
