/*
 * Plays the end-game sequence. The scene is rebuilt with the player ship, three cloud fields and a
 * transparent star field, and the ship is pushed upward each update until it passes Y -1535. The
 * title then fades in. While it is visible, the camera keeps zooming out, which in stages adds two
 * spawners, fades in the stars, widens and collapses two center strips, hides the ship and, below
 * zoom 0.3, loads the main menu. Draw renders the scene and title through the bloom component,
 * then composites a white fade-in and a black transition overlay.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    class EndSequenceScreen : GameScreen
    {
        SpriteFont endFont;

        PlayerShip playerShip;

        /// <summary>
        /// Strength of the white overlay. It starts fully white and falls toward 0 over fadeTime
        /// seconds, e.g. 0.75 after one second.
        /// </summary>
        private float fade = 1.0f;
        private float fadeTimer = 4;
        private float fadeTime = 4;

        /// <summary>
        /// Title alpha in 0..1. It stays zero until the ship is high enough, and while it is zero
        /// none of the zoom-out steps in Update run.
        /// </summary>
        private float titleFade = 0;
        private float titleFadeTimer = 0;
        private float titleFadeTime = 16;

        Texture2D stars;
        private float starsFade = 0;
        Spawner spawner;
        Spawner spawner2;
        SceneObject starsObject;

        /// <summary>
        /// Widths in pixels and brightness factors for the two multiplicative center strips drawn
        /// in Draw.
        /// </summary>
        private float strip1Width = 0;
        private float strip2Width = 0;
        private float strip1Opacity = 0;
        private float strip2Opacity = 0;
        /// <summary>
        /// Makes the ship-hiding step run only once.
        /// </summary>
        private bool stripInit = false;

        public EndSequenceScreen()
            : base()
        {
            // Update and Draw do nothing until Init sets this flag.
            m_Initialized = false;
        }

        public override void Init()
        {
            base.Init();
            m_Initialized = true;

            // Two-second transition off, instant transition on.
            TransitionOffTime = new TimeSpan(0, 0, 0, 2, 0);
            TransitionOnTime = new TimeSpan();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Clearing first leaves the scene with only the objects added below.
            ScreenManager.SceneManager.Clear();

            ScreenManager.SceneManager.Camera.XParallax = true;
            // Initial camera target; Update retargets the camera to the ship each frame.
            ScreenManager.SceneManager.Camera.SetTarget(new Vector2(640, 360));

            Audio.SetState(MusicState.NULL);
            Audio.Update(new GameTime());

            playerShip = new PlayerShip(ControllingPlayer.Value);
            playerShip.Init();
            playerShip.Position = new Vector2(512, 512);
            ScreenManager.SceneManager.AddSceneObject(playerShip);
            playerShip.m_SpriteParts[2].m_Visible = false;

            // Clouds fill a column left of the ship's start, a column to its right, and a band
            // from Y -2300 to -1788 above the point where the climb ends at -1535.
            Clouds clouds = new Clouds();
            clouds.m_Area = new Rectangle(-364, -1280, 500, 2248);
            clouds.Init();
            clouds.RelativeToCamera = true;
            ScreenManager.SceneManager.AddSceneObject(clouds);

            clouds = new Clouds();
            clouds.m_Area = new Rectangle(880, -1280, 500, 2248);
            clouds.Init();
            clouds.RelativeToCamera = true;
            ScreenManager.SceneManager.AddSceneObject(clouds);

            clouds = new Clouds();
            clouds.m_Area = new Rectangle(-512, -2300, 2048, 512);
            clouds.Init();
            clouds.RelativeToCamera = true;
            ScreenManager.SceneManager.AddSceneObject(clouds);

            ScreenManager.SceneManager.Camera.Zoom = 1.5f;

            stars = ScreenManager.Game.Content.Load<Texture2D>("Textures/stars");

            starsObject = new SceneObject();
            starsObject.Init();
            starsObject.Position = playerShip.Position;

            for (int x = 0; x < 3; ++x)
            {
                for (int y = 0; y < 3; ++y)
                {
                    SpritePart sp = new SpritePart("stars", starsObject);
                    // Tiles are 1024 pixels scaled by 1.5, so 1536 wide. With offsets of -1536, 0
                    // and 1536 and a centered origin, they join into a 4608-pixel square around
                    // the star object.
                    sp.m_Offset = new Vector2(-512 * 3) + new Vector2((1024) * x * 1.5f, (1024) * y * 1.5f);
                    sp.m_Scale = new Vector2(1.5f);
                    sp.m_Origin = new Vector2(512);
                    starsObject.m_SpriteParts.Add(sp);
                }
            }

            // The stars start fully transparent; Draw raises their tint with starsFade.
            starsObject.Tint = Color.White * 0;
            ScreenManager.SceneManager.AddSceneObject(starsObject);

            endFont = ScreenManager.Game.Content.Load<SpriteFont>("Fonts/EndFont");
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!m_Initialized)
            {
                return;
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Bloom preset 6 is reapplied on every update.
            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];

            ScreenManager.SceneManager.Update(gameTime, true);
            ScreenManager.SceneManager.UpdateColliderPositions();
            ScreenManager.SceneManager.SolveCollisions(gameTime);
            ScreenManager.SceneManager.UpdateColliderPositions();

            ScreenManager.SceneManager.Camera.SetTarget(playerShip.Position);

            float wheelDelta = InputHandler.WheelDelta();
            if (wheelDelta != 0)
            {
                // Zoom is multiplied by 1 + delta * 0.001, e.g. a delta of 120 zooms by 1.12.
                ScreenManager.SceneManager.Camera.SetZoom(ScreenManager.SceneManager.Camera.Zoom * (1 + wheelDelta * 0.001f));
            }

            if (fadeTimer > 0)
            {
                fadeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // This stops updating once the timer is no longer positive, so the value from the
                // last step is kept.
                fade = fadeTimer / fadeTime;
            }

            // Upward is negative Y. The ship gets -1500 acceleration each update until it is above
            // -1535, and only then does the title start.
            if (playerShip.Position.Y > -1535)
            {
                playerShip.Acceleration += new Vector2(0, -1500);
            }
            else
            {
                TickTitle(gameTime);
            }

            if (titleFade > 0)
            {
                // Each update targets 92% of the current zoom, so zoom keeps falling while the
                // title is visible. The thresholds below are crossed in the order 0.9, 0.8, 0.6,
                // 0.5, 0.4.
                ScreenManager.SceneManager.Camera.SmoothZoom(ScreenManager.SceneManager.Camera.Zoom * 0.92f);

                // The null checks create each spawner once, at the ship's position at that moment.
                if (spawner == null)
                {
                    if (ScreenManager.SceneManager.Camera.Zoom < 0.9f)
                    {
                        spawner = new Spawner(true, false);
                        spawner.Position = playerShip.Position;
                        spawner.playerShip = playerShip;
                        spawner.Init();
                        ScreenManager.SceneManager.AddSceneObject(spawner);
                    }
                }
                if (ScreenManager.SceneManager.Camera.Zoom < 0.8f)
                {
                    // Added per update, not per second, so 400 updates bring it to 1.
                    starsFade += 0.0025f;
                }
                if (spawner2 == null)
                {
                    if (ScreenManager.SceneManager.Camera.Zoom < 0.6f)
                    {
                        spawner2 = new Spawner(false, true);
                        spawner2.Position = playerShip.Position;
                        spawner2.playerShip = playerShip;
                        spawner2.Init();
                        ScreenManager.SceneManager.AddSceneObject(spawner2);
                    }
                }
                if (ScreenManager.SceneManager.Camera.Zoom < 0.5f && ScreenManager.SceneManager.Camera.Zoom > 0.4f)
                {
                    // Between zoom 0.5 and 0.4, the strips ease 2% per update toward widths of 265
                    // and 200.
                    strip1Opacity = MathHelper.Lerp(strip1Opacity, 0.8f, 0.02f);
                    strip2Opacity = MathHelper.Lerp(strip2Opacity, 1f, 0.02f);
                    strip1Width = MathHelper.Lerp(strip1Width, 265, 0.02f);
                    strip2Width = MathHelper.Lerp(strip2Width, 200, 0.02f);
                }
                if (ScreenManager.SceneManager.Camera.Zoom < 0.4f)
                {
                    if (!stripInit)
                    {
                        stripInit = true;
                        playerShip.Visible = false;
                    }

                    // Below zoom 0.4, the strips collapse, closing 30% of the remaining width per
                    // update while they brighten.
                    strip1Opacity = MathHelper.Lerp(strip1Opacity, 0.9f, 0.1f);
                    strip2Opacity = MathHelper.Lerp(strip2Opacity, 1f, 0.1f);
                    strip1Width = MathHelper.Lerp(strip1Width, 0, 0.3f);
                    strip2Width = MathHelper.Lerp(strip2Width, 0, 0.3f);
                }
            }

            if (spawner2 != null)
            {
                spawner2.Update(gameTime);
            }

            // The menu is requested once: the screen keeps updating while it transitions off, and
            // zoom stays below 0.3.
            if (ScreenManager.SceneManager.Camera.Zoom < 0.3f && !IsExiting)
            {
                playerShip.m_RotorCue.Stop(AudioStopOptions.Immediate);
                playerShip.ToBeRemoved = true;
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen());
            }
        }

        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!m_Initialized)
            {
                return;
            }
            base.Draw(spriteBatch, gameTime);

            RotorGame.BloomComponent.BeginDraw();
            // The scene goes into the bloom target begun above; everything drawn until End is
            // bloomed.
            ScreenManager.SceneManager.Draw(spriteBatch, gameTime, true, ScreenState != ScreenState.Hidden, true, false);

            if (titleFade > 0)
            {
                // Uses the camera's view matrix, so the text is placed in world space around the
                // ship.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, ScreenManager.SceneManager.Camera.ViewMatrix);

                // Each channel is picked as 255 or 200 per frame from RandIntRange(0, 2), which
                // makes the text flicker; alpha follows titleFade.
                spriteBatch.DrawString(endFont, "YOU'VE DONE IT", playerShip.Position - new Vector2(0, 256),
                    new Color(Globals.RandIntRange(0, 2) == 1 ? 255 : 200, Globals.RandIntRange(0, 2) == 1 ? 255 : 200, Globals.RandIntRange(0, 2) == 1 ? 255 : 200, (int)(titleFade * 255)),
                    0, endFont.MeasureString("YOU'VE DONE IT") * 0.5f, 1, SpriteEffects.None, 0.5f);

                if (ScreenManager.SceneManager.Camera.Zoom < 0.4f)
                {
                    spriteBatch.DrawString(endFont, "GOOD JOB", playerShip.Position + new Vector2(0, 192),
                       new Color(Globals.RandIntRange(0, 2) == 1 ? 255 : 200, Globals.RandIntRange(0, 2) == 1 ? 255 : 200, Globals.RandIntRange(0, 2) == 1 ? 255 : 200, (int)(titleFade * 255)),
                       0, endFont.MeasureString("GOOD JOB") * 0.5f, 1, SpriteEffects.None, 0.5f);
                }

                // These are set after the scene has drawn, so the star tint and position take
                // effect on the next frame.
                starsObject.Tint = Color.White * starsFade;
                starsObject.Position = playerShip.Position;

                spriteBatch.End();

                BlendState bs = new BlendState();
                // This blend yields src*dst + dst*src = 2*src*dst. A strip color of 0.5 leaves the
                // scene unchanged, lower values darken it and higher values brighten it, e.g. 0.8
                // scales it by 1.6.
                bs.ColorSourceBlend = Blend.DestinationColor;
                bs.ColorDestinationBlend = Blend.SourceColor;

                spriteBatch.Begin(SpriteSortMode.Immediate, bs);
                // Strips are centered on x 640 across the full 720-pixel height, e.g. width 265
                // starts at 507. Each strip is drawn twice, compounding its factor, e.g. 1.6 * 1.6
                // = 2.56 before clamping.
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(640 - strip1Width * 0.5f), 0, (int)strip1Width, 720), new Color((int)(strip1Opacity * 255), (int)(strip1Opacity * 255), (int)(strip1Opacity * 255)));
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(640 - strip2Width * 0.5f), 0, (int)strip2Width, 720), new Color((int)(strip2Opacity * 255), (int)(strip2Opacity * 255), (int)(strip2Opacity * 255)));
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(640 - strip1Width * 0.5f), 0, (int)strip1Width, 720), new Color((int)(strip1Opacity * 255), (int)(strip1Opacity * 255), (int)(strip1Opacity * 255)));
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(640 - strip2Width * 0.5f), 0, (int)strip2Width, 720), new Color((int)(strip2Opacity * 255), (int)(strip2Opacity * 255), (int)(strip2Opacity * 255)));
                spriteBatch.End();
            }

            RotorGame.BloomComponent.End();

            spriteBatch.Begin();
            // Final composite order: the bloomed scene, then the white fade overlay, then black
            // weighted by 1 - TransitionAlpha.
            spriteBatch.Draw(RotorGame.BloomComponent.finalTarget, Globals.SCREEN_RECT, Color.White);
            spriteBatch.Draw(ScreenManager.BlankTexture, Globals.SCREEN_RECT, Color.White * fade);
            spriteBatch.Draw(ScreenManager.BlankTexture, Globals.SCREEN_RECT, Color.Black * (1 - TransitionAlpha));
            spriteBatch.End();
        }

        /// <summary>
        /// Raises titleFade linearly, e.g. 8 seconds gives 0.5. Once titleFadeTimer reaches 16 it
        /// stops writing, leaving the last value just below 1.
        /// </summary>
        private void TickTitle(GameTime gameTime)
        {
            titleFadeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (titleFadeTimer < titleFadeTime)
            {
                titleFade = titleFadeTimer / titleFadeTime;
            }
        }

        // Handle user input
        public override void HandleInput(GameTime gameTime)
        {
            base.HandleInput(gameTime);
        }
    }
}
