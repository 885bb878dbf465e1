using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BloomPostprocess;

namespace RotorGame
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class RotorGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch m_SpriteBatch;
        ScreenManager m_ScreenManager;

        public GraphicsDeviceManager Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_SpriteBatch; }
            set { m_SpriteBatch = value; }
        }

        public RotorGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Globals.SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = Globals.SCREEN_HEIGHT;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Trial simulation must be set from the flag before GamerServices is used. From then
            // on Update writes Guide.IsTrialMode back into Globals.TRIAL each frame.
            Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = Globals.TRIAL;

            m_SpriteBatch = new SpriteBatch(GraphicsDevice);

            // GamerServicesComponent must be registered for Guide calls such as IsTrialMode to
            // work.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            // Globals and the input and audio systems are set up before the screen manager,
            // because screens added later may use them right away.
            Globals.GraphicsDevice = graphics.GraphicsDevice;
            InputHandler.Init();
            // XACT needs the global settings, wave bank and sound bank files; the wave bank is
            // loaded before the sound bank that refers to it.
            Audio.Init("Content\\Audio\\" + "Rotor.xgs", "Content\\Audio\\" + "Wave Bank.xwb", "Content\\Audio\\" + "Sound Bank.xsb");
            
            m_ScreenManager = new ScreenManager(this);
            m_ScreenManager.Initialize();
            Components.Add(m_ScreenManager);

            // BloomComponent is kept in a static field instead of Components, so it is neither
            // updated nor drawn automatically. The screens call BeginDraw and End on it
            // themselves.
            BloomComponent = new BloomComponent(this);
            BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];
            BloomComponent.Initialize();

            // Add the splash screen

            SplashScreen splashScreen = new SplashScreen();
            // The splash screen is the first screen, and it is tied to player one.
            m_ScreenManager.AddScreen(splashScreen, PlayerIndex.One);
            
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            PrimitiveLine.pixel = Content.Load<Texture2D>("Textures/blank");
            m_DebugFont = Content.Load<SpriteFont>("Fonts/HUDFont");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        private bool CheckForAnyControllers()
        {
            // Checks all four gamepad slots; it returns true as soon as any one is connected.
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetCapabilities((PlayerIndex)i).IsConnected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            InputHandler.Update();
            RumbleManager.Update(gameTime);
            Audio.Update(gameTime);

            // Trial state is read after the components update, so a purchase made through the
            // Guide shows up within the same frame.
            Globals.TRIAL = Guide.IsTrialMode;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

            // Drawn before the screens, so the yellow tint marks the area outside the title-safe
            // region under everything else.
            DrawSafeBorder();
            
            base.Draw(gameTime);

            // Edge-triggered, so holding P takes only one capture. The flag resets once the key is
            // released.
            if (Keyboard.GetState().IsKeyDown(Keys.P))
            {
                if (!m_ScreenshotKeyPressed)
                {
                    Utils.TakeScreenCap(this.GraphicsDevice);
                }
                m_ScreenshotKeyPressed = true;
            }
            else
            {
                m_ScreenshotKeyPressed = false;
            }
        }

        private void DrawSafeBorder()
        {
            m_SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            //Top
            m_SpriteBatch.Draw(m_ScreenManager.BlankTexture, new Rectangle(0,
                                                                            0,
                                                                            Globals.SCREEN_WIDTH,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Top),
                                                                            new Color(64,64,0,64));

            //Bottom

            m_SpriteBatch.Draw(m_ScreenManager.BlankTexture, new Rectangle(0,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Bottom,
                                                                            Globals.SCREEN_WIDTH,
                                                                            Globals.SCREEN_HEIGHT - this.GraphicsDevice.Viewport.TitleSafeArea.Bottom),
                                                                            new Color(64, 64, 0, 64));

            //Left

            m_SpriteBatch.Draw(m_ScreenManager.BlankTexture, new Rectangle(0,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Top,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Left,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Height),
                                                                            new Color(64, 64, 0, 64));

            //Right

            m_SpriteBatch.Draw(m_ScreenManager.BlankTexture, new Rectangle(this.GraphicsDevice.Viewport.TitleSafeArea.Right,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Top,
                                                                            Globals.SCREEN_WIDTH - this.GraphicsDevice.Viewport.TitleSafeArea.Right,
                                                                            this.GraphicsDevice.Viewport.TitleSafeArea.Height),
                                                                            new Color(64, 64, 0, 64));

            m_SpriteBatch.End();
        }
        
        protected override void OnExiting(object sender, EventArgs args)
        {
            base.OnExiting(sender, args);
            // The save is written on every exit path. If CurrentSave was never loaded, what gets
            // passed is whatever the field holds.
            Globals.SaveGame(Globals.CurrentSave);
        }

        private bool m_ScreenshotKeyPressed = false;

        public static BloomComponent BloomComponent;
        
        public static SpriteFont m_DebugFont;
        public static Texture2D m_BlurScreenshot;
    }
}
