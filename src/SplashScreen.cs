/*
 * Plays a splash video, then shows an animated title screen and waits for a gamepad to press A or
 * Start. LoadContent must run before Update or Draw, because it creates the video player and fills
 * the three scrolling layers. Update moves the layers and polls the pads. Once the video has
 * stopped, a press from a signed-in pad sets up saving and hands off to the main menu through
 * LoadingScreen; a press from a pad with no signed-in gamer opens the sign-in Guide instead. Draw
 * renders the scene through the bloom component, then places either the video frame or the prompt
 * and logo on top.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace RotorGame
{
  class SplashScreen : MenuScreen
  {
    ContentManager content;
    /// <summary>
    /// Makes sure SceneManager.Clear runs only once, on the first Update where
    /// ScreenManager.SceneManager is non-null.
    /// </summary>
    bool m_ScreenManagerSet;
    GamePadState state;
    /// <summary>
    /// Holds the last polled state for pads 0 to 3, used to spot new presses. A default state
    /// reports every button up, so a button already held at the first poll counts as a fresh press.
    /// </summary>
    GamePadState[] prev = new GamePadState[4];
    Texture2D logo;
    VideoPlayer videoPlayer;
    Video video;
    Texture2D videoTexture;
    float logoTime = 2.0f;
    float logoTimer;
    Texture2D vig;
    Clouds clouds;
    /// <summary>
    /// Each layer is three parallel lists of equal length, with index i linking a texture, its
    /// position and its rotation. Update and Draw both depend on the lists staying the same length.
    /// </summary>
    List<Texture2D> m_BackPieces;
    List<Vector2> m_BackPos;
    List<float> m_BackAngles;
    List<Texture2D> m_MidPieces;
    List<Vector2> m_MidPos;
    List<float> m_MidAngles;
    List<Texture2D> m_FrontPieces;
    List<Vector2> m_FrontPos;
    List<float> m_FrontAngles;
    /// <summary>
    /// Phase of the bobbing prompt, equal to total game seconds times 3.
    /// </summary>
    float sinetracker = 0;

    public SplashScreen()
      : base("Main Menu")
    {
      m_ScreenManagerSet = false;
      logoTimer = logoTime;

      // Selects one of the bloom presets for this screen.
      RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];
      clouds = new Clouds();
      clouds.Init();
      clouds.SceneManager = new SceneManager(null);
    }

    public override void LoadContent()
    {
      base.LoadContent();

      // The logo and video load through this private manager so UnloadContent can free them.
      // Clouds, the vignette and the layer textures come from the game's shared Content and are
      // not unloaded here.
      content = new ContentManager(ScreenManager.Game.Services, "Content");
      clouds.Load(ScreenManager.Game.Content);
      vig = ScreenManager.Game.Content.Load<Texture2D>("Textures/vig");
      logo = content.Load<Texture2D>("Textures/logo");
      video = content.Load<Video>("DirtySplash");
      videoPlayer = new VideoPlayer();
      videoPlayer.Volume = 1.0f;
      // The video starts at once, and MediaState.Stopped is what Update and Draw treat as the end
      // of the splash.
      videoPlayer.Play(video);

      m_BackPieces = new List<Texture2D>();
      m_BackPos = new List<Vector2>();
      m_BackAngles = new List<float>();

      // Back layer: 24 pieces spaced 256 apart, so starting x runs from 0 to 5888, with y at 550
      // plus a random offset between -64 and 64. The switch picks one of four textures from values
      // 0 to 3.
      for (int i = 0; i < 24; i++)
      {
        int type = Globals.RandIntRange(0, 4);
        switch (type)
        {
          case 0:
            m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder"));
            break;
          case 1:
            m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2"));
            break;
          case 2:
            m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground"));
            break;
          case 3:
            m_BackPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece"));
            break;
        }
        m_BackPos.Add(new Vector2(i * 256, 550 + Globals.RandIntRange(-64, 64)));
        m_BackAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
      }

      m_MidPieces = new List<Texture2D>();
      m_MidPos = new List<Vector2>();
      m_MidAngles = new List<float>();

      // Mid layer, laid out the same way but with a baseline of 600.
      for (int i = 0; i < 24; i++)
      {
        int type = Globals.RandIntRange(0, 4);
        switch (type)
        {
          case 0:
            m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder"));
            break;
          case 1:
            m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2"));
            break;
          case 2:
            m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground"));
            break;
          case 3:
            m_MidPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece"));
            break;
        }
        m_MidPos.Add(new Vector2(i * 256, 600 + Globals.RandIntRange(-64, 64)));
        m_MidAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
      }

      m_FrontPieces = new List<Texture2D>();
      m_FrontPos = new List<Vector2>();
      m_FrontAngles = new List<float>();

      // Front layer uses the blurred texture variants with a baseline of 690.
      for (int i = 0; i < 24; i++)
      {
        int type = Globals.RandIntRange(0, 4);
        switch (type)
        {
          case 0:
            m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder_blur"));
            break;
          case 1:
            m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/boulder2_blur"));
            break;
          case 2:
            m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/flat_ground_blur"));
            break;
          case 3:
            m_FrontPieces.Add(ScreenManager.Game.Content.Load<Texture2D>("Textures/ArtObjects/piece_blur"));
            break;
        }
        m_FrontPos.Add(new Vector2(i * 256, 690 + Globals.RandIntRange(-64, 64)));
        m_FrontAngles.Add(Globals.RandFloatRange(-0.2f, 0.2f));
      }
    }

    public override void UnloadContent()
    {
      base.UnloadContent();

      // Frees only what the private manager loaded, then disposes the video player.
      content.Unload();
      videoPlayer.Dispose();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      sinetracker = (float)gameTime.TotalGameTime.TotalSeconds * 3;

      // Clears the scene manager so this screen starts from an empty scene.
      if ((m_ScreenManagerSet == false) && (ScreenManager.SceneManager != null))
      {
        m_ScreenManagerSet = true;
        ScreenManager.SceneManager.Clear();
      }
      int input = DetectInput();
      // Presses made while the video plays still update prev, so they are consumed and cannot
      // trigger the menu later. For example, Start on the second pad gives input 1, which is
      // PlayerIndex.Two.
      if (input != -1 && videoPlayer.State == MediaState.Stopped)
      {
        // player has provided input, check if they're signed in to an account
        bool signedIn = false;
        // Looks for a signed-in gamer bound to the pad that pressed.
        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
        {
          if (gamer.PlayerIndex == (PlayerIndex)input)
          {
            signedIn = true;
            break;
          }
        }
        if (signedIn == false)
        {
          // show the Guide to sign in
          try
          {
            // ShowSignIn(1, false) opens the sign-in prompt with one pane and allows local
            // profiles. The IsVisible check stops it being opened while the Guide is already up.
            if (!Guide.IsVisible)
              Guide.ShowSignIn(1, false);
          }
          catch
          {
            // some bug where showing the guide crashes the game
          }
        }
        else
        {
          // initialize the save device
          if (Globals.SaveDeviceInitialized == false)
          {
            // The save device is set up once, for the pad that first got through. After that,
            // loading moves on to the background and main menu screens.
            Globals.InitSaveDevice((PlayerIndex)input, ScreenManager.Game);
          }
          // load gamescreen
          LoadingScreen.Load(ScreenManager, false, (PlayerIndex)input, new BackgroundScreen(), new MainMenuScreen());
        }
      }

      clouds.Update(gameTime);
      // back pics
      for (int i = 0; i < m_BackPos.Count; i++)
      {
        // Speeds are counted per Update call, not per second: 2 pixels for the back layer, 4 for
        // the mid and 6 for the front. This makes the layers move at different rates.
        m_BackPos[i] -= new Vector2(2, 0);
        // A back piece starting at x 0 passes -2000 after 1001 updates. It then respawns at the
        // right edge, 1280, with a new random height but keeps its texture and angle.
        if (m_BackPos[i].X < -2000)
        {
          m_BackPos[i] = new Vector2(1280, 550 + Globals.RandIntRange(-64, 64));
        }
      }
      // mid pics
      for (int i = 0; i < m_MidPos.Count; i++)
      {
        m_MidPos[i] -= new Vector2(4, 0);
        // Mid pieces wrap sooner, at -640, because they are drawn at scale 1 rather than 3.
        if (m_MidPos[i].X < -640)
        {
          m_MidPos[i] = new Vector2(1280, 600 + Globals.RandIntRange(-64, 64));
        }
      }
      // front pics
      for (int i = 0; i < m_FrontPos.Count; i++)
      {
        m_FrontPos[i] -= new Vector2(6, 0);
        if (m_FrontPos[i].X < -2000)
        {
          m_FrontPos[i] = new Vector2(1280, 690 + Globals.RandIntRange(-64, 64));
        }
      }
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
    {

      // Everything up to End goes into the bloom target. The prompt and video are drawn
      // afterwards, so they get no bloom.
      RotorGame.BloomComponent.BeginDraw();
      spriteBatch.Begin();
      // Fills the sky colour across the whole 1280x720 screen before the clouds are drawn.
      spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 0, 1280, 720), new Color(54, 138, 187));
      // Clouds are given a fresh GameTime, so elapsed time here is zero.
      clouds.Draw(new GameTime(), spriteBatch);
      // back
      for (int i = 0; i < m_BackPieces.Count; i++)
      {
        // Back pieces are drawn at three times scale and dimmed, rotating about their top-left
        // corner.
        spriteBatch.Draw(m_BackPieces[i], m_BackPos[i], null, new Color(100, 100, 100, 255), m_BackAngles[i], Vector2.Zero, 3.0f, SpriteEffects.None, 0);
      }
      // mid
      for (int i = 0; i < m_MidPieces.Count; i++)
      {
        spriteBatch.Draw(m_MidPieces[i], m_MidPos[i], null, new Color(255, 255, 255, 255), m_MidAngles[i], Vector2.Zero, 1.0f, SpriteEffects.None, 0);
      }
      // front
      for (int i = 0; i < m_FrontPieces.Count; i++)
      {
        spriteBatch.Draw(m_FrontPieces[i], m_FrontPos[i], null, new Color(128, 128, 128, 255), m_FrontAngles[i], Vector2.Zero, 3.0f, SpriteEffects.None, 0);
      }
      // The vignette is drawn at about half opacity over the bloomed scene.
      spriteBatch.Draw(vig, new Rectangle(0, 0, 1280, 720), new Color(255, 255, 255, 128));

      spriteBatch.End();
      RotorGame.BloomComponent.End();

      spriteBatch.Begin();
      // The bloomed result goes onto the screen first, so the overlays below sit on top of it.
      spriteBatch.Draw(RotorGame.BloomComponent.finalTarget, new Rectangle(0, 0, 1280, 720), Color.White);
      if (videoPlayer.State == MediaState.Stopped)
      {
        float amp = 4;
        float freq = 1;

        float dist = 32;
        float totalDist = 158;
        // The letters of "Press" start 158 pixels left of centre and step 32 pixels, giving x
        // offsets of -158, -126, -94, -62 and -30, with "START" at +18. Each one's phase is 1
        // radian ahead of the last, so they ripple up and down by 4 pixels. This gray pass sits 4
        // pixels lower as a shadow.
        spriteBatch.DrawString(ScreenManager.Font, "P", new Vector2(-totalDist + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker) * amp + 4), Color.Gray);
        spriteBatch.DrawString(ScreenManager.Font, "r", new Vector2(-(totalDist - dist) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 1) * amp + 4), Color.Gray);
        spriteBatch.DrawString(ScreenManager.Font, "e", new Vector2(-(totalDist - dist * 2) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 2) * amp + 4), Color.Gray);
        spriteBatch.DrawString(ScreenManager.Font, "s", new Vector2(-(totalDist - dist * 3) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 3) * amp + 4), Color.Gray);
        spriteBatch.DrawString(ScreenManager.Font, "s", new Vector2(-(totalDist - dist * 4) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 4) * amp + 4), Color.Gray);
        spriteBatch.DrawString(ScreenManager.Font, "START", new Vector2(Globals.SCREEN_WIDTH * 0.5f + 18, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 5) * amp + 4), Color.Gray);

        // The white pass uses the same positions without the 4-pixel shift, drawn over the shadow.
        spriteBatch.DrawString(ScreenManager.Font, "P", new Vector2(-totalDist + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker) * amp), Color.White);
        spriteBatch.DrawString(ScreenManager.Font, "r", new Vector2(-(totalDist - dist) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 1) * amp), Color.White);
        spriteBatch.DrawString(ScreenManager.Font, "e", new Vector2(-(totalDist - dist * 2) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 2) * amp), Color.White);
        spriteBatch.DrawString(ScreenManager.Font, "s", new Vector2(-(totalDist - dist * 3) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 3) * amp), Color.White);
        spriteBatch.DrawString(ScreenManager.Font, "s", new Vector2(-(totalDist - dist * 4) + Globals.SCREEN_WIDTH * 0.5f, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 4) * amp), Color.White);
        spriteBatch.DrawString(ScreenManager.Font, "START", new Vector2(Globals.SCREEN_WIDTH * 0.5f + 18, Globals.SCREEN_HEIGHT - 256 + (float)Math.Sin(sinetracker + freq * 5) * amp), Color.White);
        // The origin is half the logo's size, so the logo is centred at x mid-screen and y 280.
        spriteBatch.Draw(logo, new Vector2(Globals.SCREEN_WIDTH * 0.5f, 280), null, Color.White, 0, new Vector2(logo.Width, logo.Height) * 0.5f, 1, SpriteEffects.None, 0);
      }
      else
      {
        // While the video plays, each frame is stretched to full screen. A null texture skips that
        // frame.
        videoTexture = videoPlayer.GetTexture();
        Rectangle screen = new Rectangle(0, 0, 1280, 720);

        if (videoTexture != null)
          spriteBatch.Draw(videoTexture, screen, Color.White);
      }
      spriteBatch.End();
    }

    protected int DetectInput()
    {
      // Pads are checked in order 0 to 3, and the first new press of A or Start is returned.
      // Because the method returns early, later pads keep their old prev state. If pads 0 and 2
      // both press in the same frame, 0 is returned now and 2 is reported on the next call.
      for (int playerIndex = 0; playerIndex < 4; playerIndex++)
      {
        state = GamePad.GetState((PlayerIndex)playerIndex);
        // check start once pressed
        bool pressed = (state.IsButtonDown(Buttons.A) && (prev[playerIndex].IsButtonUp(Buttons.A))) || (state.IsButtonDown(Buttons.Start) && (prev[playerIndex].IsButtonUp(Buttons.Start)));
        prev[playerIndex] = state;
        if (pressed)
        {
          return playerIndex;
        }
      }
      return -1;
    }

    /// <summary>
    /// Menu select and cancel do nothing on this screen, since input is handled in Update.
    /// </summary>
    protected override void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
    {
    }
    protected override void OnCancel(PlayerIndex playerIndex)
    {
    }
  }
}
