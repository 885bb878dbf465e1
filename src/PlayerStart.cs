using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
	/// <summary>
	/// Launch tube that drops in, settles at the spawn point, then slides the ship out above it and
	/// hands over control.
	/// </summary>
	class PlayerStart : SceneObject
	{
    bool m_PlayingIntro;
    bool m_IntroFalling;
    bool m_Launching;
    Vector2 m_IntroStartPosition;
    Vector2 m_BasePosition;

    /// <summary>
    /// The player ship this start belongs to
    /// </summary>
    public PlayerShip playerShip;

    /// <summary>
    /// Constructor
    /// </summary>
    public PlayerStart()
    {
        m_PlayingIntro = false;
    }

		/// <summary>
		/// Initializes defaults
		/// </summary>
		public override bool Init()
		{
			base.Init();

			m_Immovable = true;
			m_NoParallax = true;
			m_Layer = 0.01f; // Place behind the player
			SaveSpriteParts = false;
			SpritePart tube = new SpritePart("tube", this);
			tube.m_Origin = new Vector2(70, 65.5f);
			m_SpriteParts.Add(tube);

        // Start in air
        m_IntroStartPosition = m_Position + new Vector2(0, 256);
        m_IntroFalling = false;

        m_Active = true;

			return true;
		}

		/// <summary>
		/// Updates the object stuff
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

        // Handle intro
        if (m_PlayingIntro)
        {
            if (!m_IntroFalling)
            {
                // Handle turning in air
                m_Position.X = MathHelper.Lerp(m_BasePosition.X, m_Position.X, 0.92f);
                m_Position.Y = MathHelper.Lerp(m_BasePosition.Y, m_Position.Y, 0.92f);
                m_Angle += 0.003f;

                if (Vector2.Distance(m_Position, m_BasePosition) < 3)
                {
                    // Start falling
                    m_IntroFalling = true;
                    // When settled, the target moves 128 down to the spawn point for the fall
                    // stage, which eases faster at 30% per frame.
                    m_BasePosition.Y += 128;
                }
            }
            else
            {
                // Handle falling
                m_Position.X = MathHelper.Lerp(m_Position.X, m_BasePosition.X, 0.30f);
                m_Position.Y = MathHelper.Lerp(m_Position.Y, m_BasePosition.Y, 0.30f);
                m_Angle += 0.003f;

                if (Vector2.Distance(m_Position, m_BasePosition) < 3)
                {
                    m_PlayingIntro = false;
                    Launch();
                }
            }
        }
        // Handle launch
        else if (m_Launching)
        {
            // Eases the ship toward 128 units above the tube at 4% per frame; control returns
            // within 3 units.
            playerShip.Position = new Vector2(MathHelper.Lerp(Position.X, playerShip.Position.X, 0.96f), MathHelper.Lerp(Position.Y - 128, playerShip.Position.Y, 0.96f));
            if (Vector2.Distance(playerShip.Position, Position + new Vector2(0, -128)) < 3)
            {
                m_Launching = false;
                playerShip.UnderPlayerControl = true;
                // The ship drew behind the tube (0.015) during launch and comes back in front at
                // 0.
                playerShip.Layer = 0.0f;
            }
        }
		}

		/// <summary>
		/// Draws the object
		/// </summary>
		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			base.Draw(gameTime, spriteBatch);
		}

    /// <summary>
    /// Plays intro animation
    /// </summary>
    public void StartIntro()
    {
        // Must be called after Init, since it uses m_IntroStartPosition, and with playerShip set.
        m_PlayingIntro = true;

        // Get base position (where tube will settle)
        m_BasePosition = Position;
        m_Position = m_IntroStartPosition;

        // Hide ship
        playerShip.Visible = false;
       
        // Keep ship somewhat above spawn point
        m_BasePosition.Y -= 128;
    }

    /// <summary>
    /// Shoot me out!
    /// </summary>
    public void Launch()
    {
        m_Launching = true;
        playerShip.Layer = 0.015f;
        playerShip.Visible = true;
        playerShip.Position = Position;

        // Ship control
        playerShip.UnderPlayerControl = false;

        // Add shadow caster
        m_SceneManager.AddShadowCaster(playerShip.ShadowCasters[0]);
    }
}
}
