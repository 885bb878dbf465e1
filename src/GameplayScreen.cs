/*
 * Runs one level of play. LoadContent builds a scene manager and a collision manager, loads the
 * level file, and spawns the player either at the level start or at the saved checkpoint. It then
 * hands the player or the collision manager to the turrets, exhausts, sound triggers and
 * checkpoints, and builds two on-screen voice panels. Each Update runs the tutorial sequence,
 * steps the scene and its collisions in a fixed order, and can hand off to a sell screen or to the
 * timed end sequence in TickEndGame. Draw renders the scene through the bloom component and then
 * layers fades and prompts over it. Update and Draw do nothing until Init has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RotorGame
{
    /// <summary>
    /// Fields are declared both here and at the bottom of the class; both groups share the same
    /// state.
    /// </summary>
    class GameplayScreen : GameScreen
    {
        /// <summary>
        /// Created in LoadContent and shared with the player and both turret types; Update steps it
        /// after the scene's own collision pass, and Draw shows it when debug mode is on.
        /// </summary>
        private CollisionManager m_CollisionManager;
        /// <summary>
        /// Starts from Globals.DEBUG and is flipped by F1 in HandleInput; when true, Draw overlays
        /// the collision manager.
        /// </summary>
        private bool m_DebugMode;
        /// <summary>
        /// Length of the white fade at the end of the 8-second end sequence; with 2.0 the fade
        /// covers seconds 6 to 8.
        /// </summary>
        private float fadeTime = 2.0f;
        /// <summary>
        /// Alpha of the full-screen white overlay in Draw; it stays 0 until TickEndGame sets it,
        /// e.g. at endGameTimer 7 it is 1 - (8 - 7) / 2 = 0.5.
        /// </summary>
        private float fade;
        private float fadeTimer;
        /// <summary>
        /// Gates the whole tutorial block in Update; it is cleared only when LoadLevel restores the
        /// player at a matching checkpoint.
        /// </summary>
        private bool m_Instruct = true;
        private PlayerShip playerShip;
        /// <summary>
        /// Added to the ship position when aiming the camera; Update sets it to 0, -128 or +128 on
        /// Y from the ship's m_CameraOffsetType.
        /// </summary>
        private Vector2 m_CameraOffset;
        private Texture2D m_Continue;
        /// <summary>
        /// Set only on a fresh start (checkpoint 0); the move and shoot prompts measure the ship's
        /// X distance from it.
        /// </summary>
        private Vector2 startPosition;
        /// <summary>
        /// Phase for the pulsing A button on the death overlay; Draw advances it by frame time and
        /// wraps it with NormalizeAngle.
        /// </summary>
        private float m_Sine;

        /// <summary>
        /// Leaves the screen marked uninitialized, so Update and Draw return at once until Init is
        /// called.
        /// </summary>
        public GameplayScreen()
        {
            m_Initialized = false;
        }

        /// <summary>
        /// Resets both tutorial prompts to hidden and not done, so the move and shoot prompts
        /// replay from the start.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_Initialized = true;

            m_ShootInstructions = false;
            m_ShootInstructionsFade = 0;
            m_ShootInstructionsDone = false;
            m_MoveInstructions = false;
            m_MoveInstructionsFade = 0;
            m_MoveInstructionsDone = false;
        }

        /// <summary>
        /// Order matters: the scene manager and collision manager must exist before LoadLevel,
        /// because the level sync and the player registration use both. LoadLevel must also run
        /// before the loop below, because it creates playerShip, which the loop hands to triggers
        /// and checkpoints.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            m_DebugMode = Globals.DEBUG;

            this.ScreenManager.SceneManager = new SceneManager(this.ScreenManager.Game);
            this.ScreenManager.SceneManager.Init();
            this.ScreenManager.SceneManager.Camera.XParallax = true;
            // The first camera target is the centre of a 1280x720 screen; Update retargets it to
            // the ship every frame.
            this.ScreenManager.SceneManager.Camera.SetTarget(new Vector2(1280.0f / 2.0f, 720.0f / 2.0f));

            m_CollisionManager = new CollisionManager(this.ScreenManager.Game);
            m_CollisionManager.Init();
            // The collision manager uses the same camera as the scene.
            m_CollisionManager.Camera = this.ScreenManager.SceneManager.Camera;

            // Both lighting effects are set up on the graphics device before any level objects are
            // created.
            Light.InitEffect(this.ScreenManager.Game.GraphicsDevice);
            ShadowCaster.InitEffect(this.ScreenManager.Game.GraphicsDevice);

            LoadLevel("Content/Levels/Level01.xml");

            // Turrets and exhausts are collected into m_Enemies so that Update can retarget them
            // every frame. Only the turrets get the collision manager. Sound triggers and
            // checkpoints get the player once, here, rather than every frame.
            for (int i = 0; i < this.ScreenManager.SceneManager.SceneObjects.Count; i++)
            {
                if (this.ScreenManager.SceneManager.SceneObjects[i] is GroundTurret)
                {
                    this.ScreenManager.SceneManager.m_Enemies.Add(this.ScreenManager.SceneManager.SceneObjects[i]);
                    (this.ScreenManager.SceneManager.m_Enemies[this.ScreenManager.SceneManager.m_Enemies.Count - 1] as GroundTurret).CollisionManager = m_CollisionManager;
                }
                else if (this.ScreenManager.SceneManager.SceneObjects[i] is GunTurret)
                {
                    this.ScreenManager.SceneManager.m_Enemies.Add(this.ScreenManager.SceneManager.SceneObjects[i]);
                    (this.ScreenManager.SceneManager.m_Enemies[this.ScreenManager.SceneManager.m_Enemies.Count - 1] as GunTurret).CollisionManager = m_CollisionManager;
                }
                else if (this.ScreenManager.SceneManager.SceneObjects[i] is Exhaust)
                {
                    this.ScreenManager.SceneManager.m_Enemies.Add(this.ScreenManager.SceneManager.SceneObjects[i]);
                }
                else if (this.ScreenManager.SceneManager.SceneObjects[i] is EnvSoundTrigger)
                {
                    (this.ScreenManager.SceneManager.SceneObjects[i] as EnvSoundTrigger).Player = playerShip;
                }
                else if (this.ScreenManager.SceneManager.SceneObjects[i] is Checkpoint)
                {
                    (this.ScreenManager.SceneManager.SceneObjects[i] as Checkpoint).Player = playerShip;
                }
            }

            Globals.InitBlur(this.ScreenManager.GraphicsDevice, this.ScreenManager.Game.Content);

            Audio.SetState(MusicState.LevelMusic);

            // Processes the level music state right away during loading, using an empty GameTime
            // because no frame time exists yet.
            Audio.Update(new GameTime());

            m_Continue = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/continue");
            m_Move = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/move");
            m_Shoot = this.ScreenManager.Game.Content.Load<Texture2D>("Textures/shoot");

            // start is non-null only when LoadLevel took the fresh-start branch, so the intro
            // plays only when there is no saved checkpoint.
            if(start != null)
                start.StartIntro();

            // Parent object for the two speech panels; because RelativeToCamera is set to false
            // below, the panels stay fixed on screen instead of moving with the world.
            m_VoiceParent = new SceneObject();
            m_VoiceParent.Init();
            m_VoiceParent.Active = true;

            // Each panel uses 564x343 frames, loops the frame list at 24 fps and starts fully
            // transparent; Update fades its alpha in and out.
            m_Voice1Sheet = new SpriteSheet("voice1_sheet", 564, 343, m_VoiceParent);
            m_Voice1Sheet.AddAnimation("anim", new int[] { 0, 1, 2, 1, 2, 0, 1, 2, 0, 1 }, 24, OnFinishAnimation.Loop, true);
            m_Voice1Sheet.PlayAnimation("anim", true);
            m_Voice1Sheet.m_Tint.A = 0;
            m_Voice1Sheet.m_Offset = new Vector2(0.0f, 100.0f);

            m_Voice2Sheet = new SpriteSheet("voice2_sheet", 564, 343, m_VoiceParent);
            m_Voice2Sheet.AddAnimation("anim", new int[] { 0, 1, 2, 1, 2, 0, 1, 2, 0, 1 }, 24, OnFinishAnimation.Loop, true);
            m_Voice2Sheet.PlayAnimation("anim", true);
            // The 74 subtracted here is the same value later given to m_VoiceParent.Position, so
            // this offset is written relative to that parent.
            m_Voice2Sheet.m_Offset = new Vector2(682, 232.0f) - new Vector2(74.0f);
            m_Voice2Sheet.m_Tint.A = 0;

            m_VoiceParent.m_SpriteParts.Add(m_Voice1Sheet);
            m_VoiceParent.m_SpriteParts.Add(m_Voice2Sheet);

            m_VoiceParent.Load(this.ScreenManager.Game.Content);
            m_VoiceParent.Position = new Vector2(74.0f);
            m_VoiceParent.RelativeToCamera = false;
            m_VoiceParent.SceneManager = this.ScreenManager.SceneManager;

            // The voice flags are reset here so that the sequence in Update starts again from the
            // first panel.
            m_Voice1Finished = false;
            m_Voice2Finished = false;
            m_Voice1On = false;
            m_Voice2On = false;
            m_Voice1Fade = 0.0f;
            m_Voice2Fade = 0.0f;

            m_CameraOffset = Vector2.Zero;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Runs the tutorial and trial logic before base.Update. The world simulation below it is
        /// skipped while another screen covers this one, unless this screen is transitioning off.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!m_Initialized)
                return;
            
            // The tutorial runs in this order. Panel 1 opens when the player first gains control,
            // and that control is taken away. An A press in HandleInput swaps to panel 2. A second
            // press gives control back and sets m_Voice2Finished, which starts the move prompt;
            // flying right then moves on to the shoot prompt.
            if (m_Instruct)
            {
                // Taking control away keeps this branch from repeating while panel 1 is up,
                // because HandleInput only gives control back after m_Voice1Finished is set.
                if (!m_Voice1Finished && playerShip.UnderPlayerControl)
                {
                    Audio.PlaySound("comm", Vector2.Zero);

                    m_Voice1On = true;
                    playerShip.UnderPlayerControl = false;
                }

                if (m_Voice2Finished && !m_MoveInstructionsDone && !m_MoveInstructions && playerShip.UnderPlayerControl)
                    m_MoveInstructions = true;

                // The fade steps by 0.025 per update, so it takes about 40 updates to go from 0 to
                // fully visible.
                if (m_MoveInstructions && !m_MoveInstructionsDone)
                {
                    if (m_MoveInstructionsFade < 1.0f)
                        m_MoveInstructionsFade += 0.025f;
                }
                else
                {
                    // A prompt fades out only after it is marked done, not merely inactive, so a
                    // prompt that has not started yet stays at 0.
                    if (!m_MoveInstructions && m_MoveInstructionsDone && m_MoveInstructionsFade > 0)
                        m_MoveInstructionsFade -= 0.025f;
                }

                // The move prompt ends once the ship is more than 512 units right of
                // startPosition. The next check uses the same threshold, so the shoot prompt
                // starts in the same update as the move prompt ends.
                if (m_MoveInstructions && playerShip.Position.X > startPosition.X + 512.0f)
                {
                    m_MoveInstructions = false;
                    m_MoveInstructionsDone = true;
                }

                if (!m_ShootInstructionsDone && !m_ShootInstructions && playerShip.Position.X > startPosition.X + 512.0f)
                {
                    m_ShootInstructions = true;
                }

                if (m_ShootInstructions && !m_ShootInstructionsDone)
                {
                    if (m_ShootInstructionsFade < 1.0f)
                        m_ShootInstructionsFade += 0.025f;
                }
                else
                {
                    if (!m_ShootInstructions && m_ShootInstructionsDone)
                        if (m_ShootInstructionsFade > 0)
                            m_ShootInstructionsFade -= 0.025f;
                }

                // The shoot prompt ends at 1280 units right of the start, which is 768 units after
                // it began.
                if (m_ShootInstructions && playerShip.Position.X > startPosition.X + 1280.0f)
                {
                    m_ShootInstructions = false;
                    m_ShootInstructionsDone = true;
                }

                // Panel alpha is a byte stepped by 5, so 51 updates go from 0 to exactly 255 and
                // back to exactly 0. HandleInput needs exactly 255 before it accepts a press.
                if (m_Voice1On)
                {
                    if (m_Voice1Sheet.m_Tint.A < 255)
                        m_Voice1Sheet.m_Tint.A += 5;
                }
                else
                {
                    if (m_Voice1Sheet.m_Tint.A > 0)
                        m_Voice1Sheet.m_Tint.A -= 5;
                }

                if (m_Voice2On)
                {
                    if (m_Voice2Sheet.m_Tint.A < 255)
                        m_Voice2Sheet.m_Tint.A += 5;
                }
                else
                {
                    if (m_Voice2Sheet.m_Tint.A > 0)
                        m_Voice2Sheet.m_Tint.A -= 5;
                }
            }

            // In trial mode, once the demo is finished, sellScreenTriggered limits the sell screen
            // to one load. The added acceleration of (700, 300) keeps applying every update, so
            // the ship is pushed right and down while control is off.
            if(Globals.TRIAL && playerShip.m_FinishedDemo)
            {
                if(!sellScreenTriggered)
                {
                    playerShip.UnderPlayerControl = false;
                    sellScreenTriggered = true;
                    // Gives this screen a 3-second transition off while the sell screen loads.
                    TransitionOffTime = new TimeSpan(0, 0, 0, 3, 0);
                    SellScreen sellScreen = new SellScreen();
                    // When the sell screen exits, OnSellScreenExit loads the main menu.
                    sellScreen.OnExit += new SellScreen.OnExitDelegate(OnSellScreenExit);
                    LoadingScreen.Load(this.ScreenManager, false, ControllingPlayer, new GameScreen[] { sellScreen });
                }
                playerShip.Acceleration += new Vector2(700.0f, 300.0f);
            }
                

            // Runs before the covered-screen return below, so screen transitions keep advancing
            // even while another screen is on top.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Any other offset type leaves m_CameraOffset as it was on the previous update.
            switch (playerShip.m_CameraOffsetType)
            {
                case CameraOffset.Upper:
                    m_CameraOffset.X = 0.0f;
                    m_CameraOffset.Y = -128.0f;
                    break;
                case CameraOffset.Lower:
                    m_CameraOffset.X = 0.0f;
                    m_CameraOffset.Y = 128.0f;
                    break;
                case CameraOffset.Mid:
                    m_CameraOffset.X = 0.0f;
                    m_CameraOffset.Y = 0.0f;
                    break;
            }

            // Preset 6 is applied on every update that reaches this line, replacing any bloom
            // settings another screen may have chosen.
            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];

            // While covered or unfocused, the world freezes, for example under the pause menu. A
            // transition off still falls through, so the scene keeps running while this screen
            // fades out.
            if (otherScreenHasFocus || coveredByOtherScreen)
            {
                if (this.ScreenState != ScreenState.TransitionOff)
                    return;
            }

            // Reasserted every active frame, so the music returns to the level state after an
            // overlay screen has changed it.
            if (!IsExiting && !coveredByOtherScreen)
            {
                Audio.SetState(MusicState.LevelMusic);
            }

            // Ground turrets get the ship object itself. Gun turrets get its Position; Vector2 is
            // a struct, so that is a copy, which is why this loop has to run every frame.
            for (int i = 0; i < this.ScreenManager.SceneManager.m_Enemies.Count; i++)
            {
                if (this.ScreenManager.SceneManager.m_Enemies[i] is GroundTurret)
                {
                    (this.ScreenManager.SceneManager.m_Enemies[i] as GroundTurret).Target = playerShip;
                }
                else if (this.ScreenManager.SceneManager.m_Enemies[i] is GunTurret)
                {
                    (this.ScreenManager.SceneManager.m_Enemies[i] as GunTurret).Target = playerShip.Position;
                }
                else if (this.ScreenManager.SceneManager.m_Enemies[i] is Exhaust)
                {
                    (this.ScreenManager.SceneManager.m_Enemies[i] as Exhaust).Player = playerShip;
                }
            }

            // The scene moves first, then the colliders are synced, collisions are solved and the
            // colliders are synced again. That way the collision manager and the camera below work
            // from the resolved positions, not the ones from before collisions.
            this.ScreenManager.SceneManager.Update(gameTime, true);
            this.ScreenManager.SceneManager.UpdateColliderPositions();
            this.ScreenManager.SceneManager.SolveCollisions(gameTime);
            this.ScreenManager.SceneManager.UpdateColliderPositions();
            m_CollisionManager.Update(gameTime);

            // The camera aims at the resolved ship position plus the vertical offset chosen above.
            this.ScreenManager.SceneManager.Camera.SetTarget(playerShip.Position + m_CameraOffset);

            // Any projectile more than 1024 units from the ship is flagged for removal, which
            // limits how many live projectiles the scene keeps.
            for (int i = 0; i < this.ScreenManager.SceneManager.m_Projectiles.Count; i++)
            {
                if (Vector2.Distance(this.ScreenManager.SceneManager.m_Projectiles[i].Position, playerShip.Position) > 1024.0f)
                {
                    this.ScreenManager.SceneManager.m_Projectiles[i].ToBeRemoved = true;
                }
            }

            float wheelDelta = InputHandler.WheelDelta();
            if (wheelDelta != 0)
            {
                // Multiplying by 1.0f leaves the zoom unchanged, so the wheel adds to it linearly;
                // e.g. a delta of 120 at zoom 1 gives 1.12.
                this.ScreenManager.SceneManager.Camera.SetZoom(this.ScreenManager.SceneManager.Camera.Zoom * 1.0f + wheelDelta * 0.001f);
            }

            // Each height limiter loaded with the level checks the ship on every active update.
            CheckHeightLimits();

            m_VoiceParent.Update(gameTime);

            // While the flag is set, the end sequence advances once per update and control stays
            // off; TickEndGame clears the flag after 8 seconds, which stops these calls.
            if (Globals.BIG_BUTTON_HIT)
            {
                TickEndGame(gameTime);
                playerShip.UnderPlayerControl = false;
            }
        }

        /// <summary>
        /// Subscribed to the sell screen's OnExit in Update; it returns to the main menu through
        /// the loading screen.
        /// </summary>
        private void OnSellScreenExit()
        {
            LoadingScreen.Load(this.ScreenManager, false, ControllingPlayer, new GameScreen[] { new MainMenuScreen() });
        }

        /// <summary>
        /// The scene is drawn into the bloom component's target and then copied to the full screen.
        /// The white fade and the voice panels go on top of that, followed by the death overlay,
        /// the tutorial prompts, the transition darkening and the debug shapes, in that order.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!m_Initialized)
                return;

            base.Draw(spriteBatch, gameTime);

            RotorGame.BloomComponent.BeginDraw();
            // The fourth argument is false only while this screen is hidden.
            this.ScreenManager.SceneManager.Draw(spriteBatch, gameTime, true, this.ScreenState != ScreenState.Hidden, true, true);
            RotorGame.BloomComponent.End();

            spriteBatch.Begin();
            spriteBatch.Draw(RotorGame.BloomComponent.finalTarget, Globals.SCREEN_RECT, Color.White);
            spriteBatch.Draw(ScreenManager.BlankTexture, Globals.SCREEN_RECT, Color.White * fade);
            m_VoiceParent.Draw(gameTime, spriteBatch);
            spriteBatch.End();

            // The grey bar sits 6 pixels below the white one. The A button's scale is 2.0 + 0.25 *
            // (sin + 1) / 2, so it pulses between 2.0 and 2.25.
            if (!playerShip.Alive)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 569, 1280, 82), new Color(200, 200, 200));
                spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 563, 1280, 82), Color.White);
                spriteBatch.Draw(m_Continue, new Vector2(640.0f, 605.0f), null, Color.White, 0.0f, new Vector2(404.5f, 34.0f), 1.0f, SpriteEffects.None, 0.0f);
                spriteBatch.Draw(this.ScreenManager.AButton, new Vector2(532.0f, 605.0f), null, Color.White, 0.0f, new Vector2(16.0f, 17.5f), 2.0f + (float)(0.25 * (Math.Sin(m_Sine * 2.0f) + 1.0) * 0.5), SpriteEffects.None, 0.0f);
                // The phase advances in Draw rather than Update, so the pulse follows frame time
                // and runs only while the ship is dead.
                m_Sine += (float)gameTime.ElapsedGameTime.TotalSeconds;
                m_Sine = Globals.NormalizeAngle(m_Sine);
                spriteBatch.End();
            }

            // Both prompt images are drawn whenever either fade is above 0; multiplying White by
            // the fade scales every channel, so each image fades on its own.
            if(m_MoveInstructionsFade > 0.0f || m_ShootInstructionsFade > 0.0f)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null);
                spriteBatch.Draw(m_Move, new Vector2(206.0f, 96.0f), Color.White * m_MoveInstructionsFade);
                spriteBatch.Draw(m_Shoot, new Vector2(818.0f, 96.0f), Color.White * m_ShootInstructionsFade);
                spriteBatch.End();
            }

            // Darkens the screen by 1 - TransitionAlpha; at alpha 1 the overlay is invisible, and
            // at 0 the screen is fully black.
            spriteBatch.Begin();
            spriteBatch.Draw(ScreenManager.BlankTexture, Globals.SCREEN_RECT, Color.Black * (1.0f - TransitionAlpha));
            spriteBatch.End();

            if (m_DebugMode)
                m_CollisionManager.Draw(spriteBatch, gameTime, this.ScreenManager.SceneManager.Camera, false);
        }

        /// <summary>
        /// On each call, every object except the ship drifts down by 0 to 5 units and gets a small
        /// random spin. Camera shake grows as 10 * timer / 8, e.g. 5 at 4 seconds. Every 11th call
        /// sets off four explosions, placed around the ship on an ellipse that shrinks as the timer
        /// runs.
        /// </summary>
        void TickEndGame(GameTime gameTime)
        {
            for (int i = 0; i < this.ScreenManager.SceneManager.SceneObjects.Count; i++)
            {
                if (this.ScreenManager.SceneManager.SceneObjects[i] != playerShip)
                {
                    this.ScreenManager.SceneManager.SceneObjects[i].Position += new Vector2(0.0f, Globals.RandFloatRange(0.0f, 5.0f));
                    this.ScreenManager.SceneManager.SceneObjects[i].AngularVelocity += Globals.RandFloatRange(-0.005f, 0.005f);
                }
            }
            
            float endGameTime = 8.0f;
            endGameTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.ScreenManager.SceneManager.Camera.Shake(1.0f, (10.0f*endGameTimer)/endGameTime);

            // The counter resets only after passing 10, so one burst happens every 11 calls.
            splodeCounter++;

            if (splodeCounter > 10)
            {
                splodeCounter = 0;

                Vector2 center = playerShip.Position;
                // a grows by 2/π radians per second. t falls from 1 to 0 over 8 seconds. At 4
                // seconds, a ≈ 2.55 and t = 0.5, so the ellipse radii are 320 by 180.
                float a = endGameTimer / MathHelper.PiOver2;
                float t = 1.0f - (endGameTimer / endGameTime);

                // The four bursts below sit at center + (x, y), center - (x, y), center + (x, -y)
                // and center + (-x, y), which mirrors them about the ship on both axes.
                Vector2 position = center + new Vector2((float)Math.Cos(a) * 640.0f * t, (float)Math.Sin(a) * 360.0f * t);
                SpriteSheet splode = new SpriteSheet("splode", 128, 128, null);
                splode.m_Origin = new Vector2(64.0f);
                splode.m_Offset = new Vector2(0.0f);
                splode.m_Angle = Globals.RandFloatRange(0.0f, MathHelper.TwoPi);
                // At the start the scale is about 1; by 8 seconds it reaches 2.25 to 3.25. The
                // light radius is 70 times the length of the (s, s) scale vector, so at s = 1 it
                // is about 99.
                splode.m_Scale = new Vector2(1.0f + ((endGameTimer / 8.0f) * Globals.RandFloatRange(1.25f, 2.25f)));
                splode.AddAnimation("explode", new int[]{0,1,2,3,4,5,6,7,8,9,10}, 24, OnFinishAnimation.Stop, true);
                PointLight pointLight = new PointLight();
                pointLight.Position = position;
                pointLight.Radius = 70.0f * splode.m_Scale.Length();
                pointLight.Color = Color.Yellow;
                pointLight.Brightness = 0.6f;
                pointLight.CastShadows = false;
                Explosion explosion = new Explosion(position, pointLight, splode, this.ScreenManager.SceneManager, null, 0.0f);
                this.ScreenManager.SceneManager.m_Explosions.Add(explosion);
                explosion.Trigger();

                position = center - new Vector2((float)Math.Cos(a) * 640.0f * t, (float)Math.Sin(a) * 360.0f * t);
                splode = new SpriteSheet("splode", 128, 128, null);
                splode.m_Origin = new Vector2(64.0f);
                splode.m_Offset = new Vector2(0.0f);
                splode.m_Angle = Globals.RandFloatRange(0.0f, MathHelper.TwoPi);
                splode.m_Scale = new Vector2(1.0f + ((endGameTimer / 8.0f) * Globals.RandFloatRange(1.25f, 2.25f)));
                splode.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);
                pointLight = new PointLight();
                pointLight.Position = position;
                pointLight.Radius = 70.0f * splode.m_Scale.Length();
                pointLight.Color = Color.Yellow;
                pointLight.Brightness = 0.6f;
                pointLight.CastShadows = false;
                explosion = new Explosion(position, pointLight, splode, this.ScreenManager.SceneManager, null, 0.0f);
                this.ScreenManager.SceneManager.m_Explosions.Add(explosion);
                explosion.Trigger();

                position = center - new Vector2((float)Math.Cos(a) * 640.0f * -t, (float)Math.Sin(a) * 360.0f * t);
                splode = new SpriteSheet("splode", 128, 128, null);
                splode.m_Origin = new Vector2(64.0f);
                splode.m_Offset = new Vector2(0.0f);
                splode.m_Angle = Globals.RandFloatRange(0.0f, MathHelper.TwoPi);
                splode.m_Scale = new Vector2(1.0f + ((endGameTimer / 8.0f) * Globals.RandFloatRange(1.25f, 2.25f)));
                splode.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);
                pointLight = new PointLight();
                pointLight.Position = position;
                pointLight.Radius = 70.0f * splode.m_Scale.Length();
                pointLight.Color = Color.Yellow;
                pointLight.Brightness = 0.6f;
                pointLight.CastShadows = false;
                explosion = new Explosion(position, pointLight, splode, this.ScreenManager.SceneManager, null, 0.0f);
                this.ScreenManager.SceneManager.m_Explosions.Add(explosion);
                explosion.Trigger();

                position = center - new Vector2((float)Math.Cos(a) * 640.0f * t, (float)Math.Sin(a) * 360.0f * -t);
                splode = new SpriteSheet("splode", 128, 128, null);
                splode.m_Origin = new Vector2(64.0f);
                splode.m_Offset = new Vector2(0.0f);
                splode.m_Angle = Globals.RandFloatRange(0.0f, MathHelper.TwoPi);
                splode.m_Scale = new Vector2(1.0f + ((endGameTimer / 8.0f) * Globals.RandFloatRange(1.25f, 2.25f)));
                splode.AddAnimation("explode", new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 24, OnFinishAnimation.Stop, true);
                pointLight = new PointLight();
                pointLight.Position = position;
                pointLight.Radius = 70.0f * splode.m_Scale.Length();
                pointLight.Color = Color.Yellow;
                pointLight.Brightness = 0.6f;
                pointLight.CastShadows = false;
                explosion = new Explosion(position, pointLight, splode, this.ScreenManager.SceneManager, null, 0.0f);
                this.ScreenManager.SceneManager.m_Explosions.Add(explosion);
                explosion.Trigger();

                Audio.PlaySound("ship_smash", Vector2.Zero);
                // Rumble strength rises with timer / 8, from near 0 to 1 over the sequence.
                RumbleManager.AddRumbleEvent("player_explode", new RumbleEvent((endGameTimer) / endGameTime, 0.0f, 0.0f, 0.0f, 0.1f, (PlayerIndex)ControllingPlayer));
            }

            // From 6 to 8 seconds, fade goes from 0 to 1; e.g. at 6.5 seconds it is 1 - 1.5 / 2 =
            // 0.25.
            if (endGameTimer >= endGameTime - fadeTime)
                fade = 1.0f - ((endGameTime - endGameTimer) / fadeTime);

            // Clearing BIG_BUTTON_HIT stops Update from calling this method again. The checkpoint
            // is reset to 0 so that the next run starts fresh, and the rotor sound is stopped
            // right away before the ship is removed and the end screen is added.
            if (endGameTimer >= endGameTime)
            {
                Globals.BIG_BUTTON_HIT = false;
                Audio.SetEnvState(EnvState.Mountain);
                Globals.CurrentSave.checkpoint = 0;
                
                playerShip.m_RotorCue.Stop(AudioStopOptions.Immediate);
                playerShip.ToBeRemoved = true;
                
                ScreenManager.AddScreen(new EndSequenceScreen(), ControllingPlayer);
                
            }
        }

        /// <summary>
        /// Gives the ship to each limiter that the level sync added to m_HeightLimits.
        /// </summary>
        private void CheckHeightLimits()
        {
            for (int i = 0; i < m_HeightLimits.Count; i++)
            {
                m_HeightLimits[i].CheckPlayer(playerShip);
            }
        }

        /// <summary>
        /// Replaces m_HeightLimits with a new list, then syncs the level into the scene only when
        /// Globals.LoadLevel returns true. Either way, the player is created, placed at (512, 512)
        /// by default and registered with both managers.
        /// </summary>
        public void LoadLevel(string filename)
        {
            Level level = new Level();
            level.Init();
            m_HeightLimits = new List<HeightLimiter>();

            if (Globals.LoadLevel(filename, out level))
            {
                level.Sync(this.ScreenManager.SceneManager, m_CollisionManager, m_HeightLimits);
            }

            playerShip = new PlayerShip((PlayerIndex)ControllingPlayer);
            playerShip.Init();
            playerShip.Position = new Vector2(512.0f);
            this.ScreenManager.SceneManager.AddSceneObject(playerShip);
            m_CollisionManager.AddSceneObject(playerShip);
            playerShip.CollisionManager = m_CollisionManager;

            // On a fresh start, a PlayerStart is placed at the level's start point. The ship
            // begins 400 units above it (negative Y), and startPosition records that spot for the
            // tutorial distance checks.
            if (Globals.CurrentSave.checkpoint == 0)
            {
                start = new PlayerStart();
                start.playerShip = playerShip;
                start.Position = level.PlayerStart;
                start.Init();
                this.ScreenManager.SceneManager.AddSceneObject(start);
                playerShip.Position = start.Position + new Vector2(0.0f, -400.0f);
                startPosition = playerShip.Position;

            }
            else
            {
                // On a resume, the ship is restored at the checkpoint whose index matches the
                // save, takes that checkpoint's camera offset and skips the tutorial. Turrets
                // whose m_DestructAfterCheckpoint is at or below the saved index are destroyed;
                // e.g. with save 2, turrets marked 0, 1 or 2 are destroyed.
                for (int i = 0; i < this.ScreenManager.SceneManager.SceneObjects.Count; i++)
                {
                    if (this.ScreenManager.SceneManager.SceneObjects[i] is Checkpoint)
                    {
                        if ((this.ScreenManager.SceneManager.SceneObjects[i] as Checkpoint).checkpointIndex == Globals.CurrentSave.checkpoint)
                        {
                            playerShip.LastCheckpoint = (this.ScreenManager.SceneManager.SceneObjects[i] as Checkpoint).Position;
                            playerShip.m_CameraOffsetType = (this.ScreenManager.SceneManager.SceneObjects[i] as Checkpoint).offsetType;
                            playerShip.Restore();
                            this.ScreenManager.SceneManager.AddShadowCaster(playerShip.ShadowCasters[0]);
                            m_Instruct = false;
                        }
                    }
                    if (this.ScreenManager.SceneManager.SceneObjects[i] is GroundTurret && this.ScreenManager.SceneManager.SceneObjects[i].m_DestructAfterCheckpoint <= Globals.CurrentSave.checkpoint)
                    {
                        (this.ScreenManager.SceneManager.SceneObjects[i] as GroundTurret).Destruct();
                    }
                    if (this.ScreenManager.SceneManager.SceneObjects[i] is GunTurret && this.ScreenManager.SceneManager.SceneObjects[i].m_DestructAfterCheckpoint <= Globals.CurrentSave.checkpoint)
                    {
                        (this.ScreenManager.SceneManager.SceneObjects[i] as GunTurret).Destruct();
                    }
                }
            }


        }

        /// <summary>
        /// Start or Escape opens the pause menu. F1 toggles debug mode. A or a left click advances
        /// the voice panels.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            base.HandleInput(gameTime);

            PlayerIndex player;
            if (InputHandler.IsNewButtonPress(Buttons.Start, this.ControllingPlayer, out player) || InputHandler.IsNewKeyPress(Keys.Escape))
            {
                // The frame is drawn and blurred into a screenshot only when a pause menu is not
                // already the top screen; the new pause menu is added either way.
                if (!(this.ScreenManager.GetScreens()[this.ScreenManager.GetScreens().Length - 1] is PauseMenuScreen))
                {
                    this.ScreenManager.Draw(gameTime);
                    RotorGame.m_BlurScreenshot = Globals.CreateBlurScreenTexture(this.ScreenManager.SpriteBatch);
                }

                PauseMenuScreen pauseMenu = new PauseMenuScreen();
                this.ScreenManager.AddScreen(pauseMenu, ControllingPlayer);
            }

            if (InputHandler.IsNewKeyPress(Keys.F1))
            {
                m_DebugMode = !m_DebugMode;
            }

            if (InputHandler.IsNewButtonPress(Buttons.A, ControllingPlayer, out player) || InputHandler.IsLeftClick())
            {
                // A press counts only once a panel is fully opaque (alpha exactly 255), so a press
                // during the fade-in is ignored.
                if (m_Voice1On && m_Voice1Sheet.m_Tint.A == 255)
                {
                    Audio.PlaySound("comm", Vector2.Zero);
                    m_Voice1On = false;
                    m_Voice1Finished = true;
                    m_Voice2On = true;
                }
                else if (m_Voice2On && m_Voice2Sheet.m_Tint.A == 255)
                {
                    m_Voice2Finished = true;
                    m_Voice2On = false;
                    playerShip.UnderPlayerControl = true;
                }
            }
        }

        /// <summary>
        /// Timer and call counter for TickEndGame; both are zero when the screen is created.
        /// </summary>
        float endGameTimer = 0;
        int splodeCounter = 0;

        Texture2D m_Shoot;
        bool m_ShootInstructions;
        bool m_ShootInstructionsDone;
        Texture2D m_Move;
        bool m_MoveInstructions;
        bool m_MoveInstructionsDone;

        private float m_ShootInstructionsFade;
        private float m_MoveInstructionsFade;

        private SceneObject m_VoiceParent;
        private SpriteSheet m_Voice1Sheet;
        private SpriteSheet m_Voice2Sheet;
        private bool m_Voice1Finished;
        private bool m_Voice2Finished;
        private bool m_Voice1On;
        private bool m_Voice2On;
        private float m_Voice1Fade;
        private float m_Voice2Fade;

        /// <summary>
        /// Stays null when the game resumes from a checkpoint, which is what LoadContent's null
        /// check relies on.
        /// </summary>
        private PlayerStart start;
        /// <summary>
        /// Created by LoadLevel and filled by the level sync.
        /// </summary>
        private List<HeightLimiter> m_HeightLimits;
        /// <summary>
        /// Ensures that Update loads the sell screen only once.
        /// </summary>
        private bool sellScreenTriggered;
    }
}
