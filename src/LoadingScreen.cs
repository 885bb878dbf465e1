#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RotorGame
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself. Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take a longer time to load their data, we want the menu system to be entirely
    /// gone before we start loading the game. This is done as follows:
    /// 
    /// - Tell all the existing screens to transition off.
    /// - Activate a loading screen, which will transition on at the same time.
    /// - The loading screen watches the state of the previous screens.
    /// - When it sees they have finished transitioning off, it activates the real
    ///   next screen, which may take a long time to load its data. The loading
    ///   screen will be the only thing displayed while this load is taking place.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields

        bool loadingIsSlow;
        bool otherScreensAreGone;

        /// <summary>
        /// Static so the static DrawLoadingAnim can reach them. Each Load call replaces them.
        /// </summary>
        static Texture2D loadingTexture;
        static Texture2D gear;
        GameScreen[] screensToLoad;

        static ScreenManager m_ScreenManager;
        #endregion

        #region Initialization

        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow,
                                                  GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            this.TransitionOnTime = TimeSpan.FromSeconds( 0 );
        }


        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow,
                                                            screensToLoad);

            m_ScreenManager = screenManager;

            // Added after the exit calls, so it sits on top while the old screens transition off.
            screenManager.AddScreen(loadingScreen, controllingPlayer);

            loadingTexture = screenManager.Game.Content.Load<Texture2D>( "Textures/loading" );
            gear = screenManager.Game.Content.Load<Texture2D>( "Textures/gear_blur" );
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );


            // Draw sets this only after a frame showing this screen alone, so the heavy load
            // starts on the following Update.
            if( otherScreensAreGone )
            {
                // Remove the loading screen
                ScreenManager.RemoveScreen( this );

                // The loading frame is drawn here, on the main thread that owns the graphics
                // device, before the AddScreen calls stall normal drawing with their LoadContent.
                DrawLoadingAnim( );

                // Add all the new screens we need
                foreach( GameScreen screen in screensToLoad )
                {
                    // Null entries in screensToLoad are skipped.
                    if( screen != null )
                        ScreenManager.AddScreen( screen, ControllingPlayer );
                }

                // Reset the elapsed time
                ScreenManager.Game.ResetElapsedTime( );
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if (( ScreenState == ScreenState.Active ) &&
                ( ScreenManager.GetScreens().Length == 1 ))
            {
                otherScreensAreGone = true;
            }
        }

        /// <summary>
        /// Clears, draws and presents directly, since the game's own Draw doesn't run while the
        /// load blocks Update.
        /// </summary>
        public static void DrawLoadingAnim( )
        {
            Globals.GraphicsDevice.Clear( Color.Black );

            m_ScreenManager.SpriteBatch.Begin( );

            m_ScreenManager.SpriteBatch.Draw( gear, new Vector2( 808, 377 ), null, Color.White, 0.0f, new Vector2( 79.5f ), 1.0f, SpriteEffects.None, 0.0f );
            // Origin (280, 95) puts that texture point at the screen centre (640, 360).
            m_ScreenManager.SpriteBatch.Draw( loadingTexture, new Vector2( 640, 360 ), null, Color.White, 0.0f, new Vector2( 280, 95 ), 1.0f, SpriteEffects.None, 0.0f );

            m_ScreenManager.SpriteBatch.End( );

            Globals.GraphicsDevice.Present( );
        }
        #endregion
    }
}
