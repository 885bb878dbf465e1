/*
 * Keeps the game's screens in a single ordered list, where later entries sit on top of earlier
 * ones. Update walks a copy of that list from top to bottom: only the first screen that is
 * transitioning on or active gets HandleInput, and every screen below a non-popup is told it is
 * covered. Draw paints the list from bottom to top, skipping hidden screens. AddScreen and
 * RemoveScreen load and unload a screen's content themselves once the component is initialized;
 * before that, LoadContent loads every queued screen. The shared font, button and mouse textures
 * and the SceneManager are loaded once here and exposed to all screens through properties.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace RotorGame
{
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields

        /// <summary>
        /// Index 0 is drawn first and updated last, so the screen added most recently is the top of
        /// the stack.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Scratch copy that Update pops from the end each frame; it is a field so RemoveScreen can
        /// also drop a screen from it partway through a frame.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        SceneManager m_SceneManager;

        SpriteFont font;
        Texture2D blankTexture;
        Texture2D selectTexture;

        Texture2D aButton, bButton;

        Texture2D leftMouse, rightMouse;

        bool isInitialized;

        #endregion

        #region Properties
        /// <summary>
        /// Borrows the batch owned by the RotorGame instance instead of creating one, so every
        /// screen draws through the same SpriteBatch.
        /// </summary>
        public SpriteBatch SpriteBatch {
            get { return ( Game as RotorGame ).SpriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public Texture2D BlankTexture
        {
            get { return blankTexture; }
        }

        public Texture2D SelectTexture
        {
            get { return selectTexture; }
        }

        public Texture2D AButton
        {
            get { return aButton; }
        }

        public Texture2D BButton
        {
            get { return bButton; }
        }


        public Texture2D LeftMouse
        {
            get { return leftMouse; }
        }

        public Texture2D RightMouse
        {
            get { return rightMouse; }
        }
        public SceneManager SceneManager
        {
            get { return m_SceneManager; }
            set { m_SceneManager = value; }
        }
        #endregion

        #region Initialization
        public ScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// XNA's DrawableGameComponent.Initialize calls LoadContent, which loads the screens added
        /// so far; the flag is set afterwards, so only later AddScreen and RemoveScreen calls load
        /// or unload a screen themselves.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            isInitialized = true;
        }

        protected override void LoadContent()
        {
            font = Game.Content.Load<SpriteFont>("Fonts/menufont");
            blankTexture = Game.Content.Load<Texture2D>("Textures/blank");
            selectTexture = Game.Content.Load<Texture2D>("Textures/selector");

            aButton = Game.Content.Load<Texture2D>( "Textures/aButton" );
            bButton = Game.Content.Load<Texture2D>( "Textures/bButton" );

            leftMouse = Game.Content.Load<Texture2D>( "Textures/mouseLeft" );
            rightMouse = Game.Content.Load<Texture2D>( "Textures/mouseRight" );

            foreach (GameScreen screen in screens)
                screen.LoadContent();

            m_SceneManager = new SceneManager( Game );
            m_SceneManager.Init( );
        }

        protected override void UnloadContent()
        {            
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }
        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime)
        {
            // Copying first lets screens add or remove screens during their own Update, as
            // LoadingScreen does, without disturbing this loop.
            screensToUpdate.Clear();

            for (int i = 0; i < screens.Count; i++)
                screensToUpdate.Add(screens[i]);

            // An inactive game window counts as focus being elsewhere, so no screen handles input
            // while the window is inactive.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // For [Background, Menu, Popup] with Popup a popup: Popup gets input and sees covered
            // false; Menu sees focus taken and covered false; Background sees both true.
            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if ((screen.ScreenState == ScreenState.TransitionOn) ||
                                 (screen.ScreenState == ScreenState.Active))
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(gameTime);

                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Hidden screens are skipped entirely; the rest paint in list order, so later screens
            // appear on top.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(SpriteBatch, gameTime);
            }
        }
        #endregion

        #region Public Methods

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            // Clearing IsExiting lets a screen instance that was exited before be reused; its
            // content loads before Init runs, and it joins the list last.
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            if( isInitialized )
                screen.LoadContent();

            screen.Init( );

            screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
                screen.UnloadContent();

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Returns an array copy, so callers such as LoadingScreen.Load can exit every screen while
        /// the list itself changes.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }
        #endregion
        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            // Alpha scales the whole colour, so 0 draws nothing and 0.5 darkens the back buffer by
            // half.
            SpriteBatch.Begin();

            SpriteBatch.Draw(blankTexture, Globals.SCREEN_RECT,
                             Color.Black * alpha);

            SpriteBatch.End();
        }
    }
}
