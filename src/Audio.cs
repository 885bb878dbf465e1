using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace RotorGame
{
	/// <summary>
	/// Static audio hub: every field is static, so the instance properties only expose the shared
	/// engine and banks. Init must run before Update, PlaySound or any state change.
	/// </summary>
	public class Audio
	{
		// Global objects
		public AudioEngine AudioEngine { get { return audioEngine; } }
		public WaveBank WaveBank { get { return waveBank; } }
		public SoundBank SoundBank { get { return soundBank; } }
		static public AudioListener Listener { get { return m_Listener; } set { m_Listener = value; } }

		// Private objects
		static AudioEngine		audioEngine;
		static WaveBank			waveBank;
		static SoundBank		soundBank;

		// Categories - used in the audio content file, allows us to control mixed music/sound volumes.
		static AudioCategory	musicCategory;
		static AudioCategory	soundCategory;

		// Music & Env State Management - these variables control crossfade transitions, etc.
		static MusicState m_CurrentState;
		static MusicState m_DesiredState;
		static MusicState m_PreviousState;
		static EnvState m_CurrentEnvState;
		static EnvState m_DesiredEnvState;
		static EnvState m_PreviousEnvState;

		// These are the cues we play on the various states of the game.
		public static Cue MenuMusic;
		public static Cue LevelMusic;
		public static Cue MountainCue;
		public static Cue UndergroundCue;
		public static Cue ColdCue;
		public static Cue ForestCue;
		public static Cue TechCue;

		// Music Cross-fading Variables
		static bool m_MusicCrossfadeEnabled;		// Is Cross-fading enabled in general?
		static float m_MusicCrossfadeSpeed;			// How fast is the cross-fade occurring?
		static float m_MusicCrossfadeOut;			// Track variable for fading out old state's music
		static float m_MusicCrossfadeIn;			// Track variable for fading in new state's music

		// Env Cross-fading Variables
		static bool m_EnvCrossfadeEnabled;		// Is Cross-fading enabled in general?
		static float m_EnvCrossfadeSpeed;			// How fast is the cross-fade occurring?
		static float m_EnvCrossfadeOut;			// Track variable for fading out old state's ambient
		static float m_EnvCrossfadeIn;			// Track variable for fading in new state's ambient
		
		// Listener object for calculating volume, spatial awareness
		static AudioListener m_Listener;

		/// <summary>
		/// Creation order matters: the wave and sound banks both need the engine, and the
		/// categories are looked up by the names used in the audio content file.
		/// </summary>
		public static void Init(string audioEngineLocation, string waveBankLocation, string soundBankLocation)
		{
			// We call this at Game startup to initialize all of our components.
			audioEngine = new AudioEngine(audioEngineLocation);
			waveBank = new WaveBank(audioEngine, waveBankLocation);
			soundBank = new SoundBank(audioEngine, soundBankLocation);

			musicCategory = audioEngine.GetCategory("Music");
			soundCategory = audioEngine.GetCategory("Default");

			m_CurrentState = MusicState.NULL;
			m_DesiredState = MusicState.NULL;
			m_PreviousState = MusicState.NULL;

			m_CurrentEnvState = EnvState.NULL;
			m_DesiredEnvState = EnvState.NULL;
			m_PreviousEnvState = EnvState.NULL;

			m_MusicCrossfadeOut = 0.0f;
			// Starting with the fade-in at 1 and the fade-out at 0 means no crossfade runs until
			// the first state change.
			m_MusicCrossfadeIn = 1.0f;
			m_MusicCrossfadeEnabled = true;
			m_MusicCrossfadeSpeed = 1.0f;

			m_EnvCrossfadeOut = 0.0f;
			m_EnvCrossfadeIn = 1.0f;
			m_EnvCrossfadeEnabled = true;
			m_EnvCrossfadeSpeed = 1.0f;

			// PlaySound reads this listener's position, so it must exist before any cue is played.
			m_Listener = new AudioListener();
		}

		/// <summary>
		/// A state change is applied here, not in SetState, so exit and enter run at most once per
		/// frame. The previous state is recorded before entering the new one so that TickState can
		/// fade it out.
		/// </summary>
		public static void Update(GameTime gameTime)
		{
			// Keep updated with outside influences on Music and Env state; call update traversal in appropriate order.
			if (m_DesiredState != m_CurrentState)
			{
				OnExitState(m_CurrentState);
				m_PreviousState = m_CurrentState;
				OnEnterState(m_DesiredState);
				m_CurrentState = m_DesiredState;
			}

			// TickState runs after the switch so a cue started in OnEnterState is already playing
			// on its first tick. Before any state is set, this is called with NULL and does no cue
			// work.
			TickState(m_CurrentState, gameTime);

			if (m_DesiredEnvState != m_CurrentEnvState)
			{
				// A fade-out still running is ended first, so its cue is stopped before the
				// previous state is replaced and nothing is left playing.
				m_EnvCrossfadeOut = 0.0f;
				TickState(m_CurrentEnvState, gameTime);
				OnExitState(m_CurrentEnvState);
				m_PreviousEnvState = m_CurrentEnvState;
				OnEnterState(m_DesiredEnvState);
				m_CurrentEnvState = m_DesiredEnvState;
			}

			TickState(m_CurrentEnvState, gameTime);

			// Set volumes directly to reflect user options (may be mutable in game)
			musicCategory.SetVolume(Globals.MUSIC_VOLUME);
			soundCategory.SetVolume(Globals.SOUND_VOLUME);

			// XACT needs one engine update a frame to apply cue variables and free finished cues.
			audioEngine.Update();
		}

		#region Music State Management
		/// <summary>
		/// Resets both fade values to restart the crossfade, even when the new cue is already
		/// playing. The cue is only restarted if it is missing or has stopped, so the same track
		/// resumes instead of doubling up.
		/// </summary>
		public static void OnEnterState(MusicState state)
		{
			// Called when we enter a new Music State.
			if (m_MusicCrossfadeEnabled)
			{
				m_MusicCrossfadeIn = 0.0f;
				m_MusicCrossfadeOut = 1.0f;
			}

			switch (state)
			{
				case (MusicState.MenuMusic):
				{
					if ((MenuMusic == null) || (!MenuMusic.IsPlaying))
					{
						// If we are in a Menu state, play the menu music.
						MenuMusic = PlaySound("menu_music", Vector2.Zero);
					}
					break;
				}
				case (MusicState.LevelMusic):
				{
					if ((LevelMusic == null) || (!LevelMusic.IsPlaying))
					{
						// If we are in a gameplay state, play level music.
						LevelMusic = PlaySound("main_music", Vector2.Zero);
					}
					break;
				}
			}
		}
		public static void TickState(MusicState state, GameTime gameTime)
		{
			// Called when we are updating a Music State's cues/transition
			switch (state)
			{
				case (MusicState.MenuMusic):
				{
					// Assumes OnEnterState already created the cue. A null MenuMusic here would
					// throw.
					if (!MenuMusic.IsPlaying)
					{
						// Make sure we are still looping the main menu music.
						MenuMusic = PlaySound("menu_music", Vector2.Zero);
					}
					break;
				}
				case (MusicState.LevelMusic):
				{
					if (!LevelMusic.IsPlaying)
					{
						// Make sure we are still looping the level music.
						LevelMusic = PlaySound("main_music", Vector2.Zero);
					}
					break;
				}
			}

			// Cross-fading between states.
			if (m_MusicCrossfadeEnabled)
			{
				// Example: at speed 1.0 and 60 fps each value moves by about 0.0167 per frame, so
				// a full crossfade takes about one second. The values can overshoot past 1 or
				// below 0 before this check stops them.
				if ((m_MusicCrossfadeIn < 1.0f) || (m_MusicCrossfadeOut > 0.0f))
				{
					// If we are still fading in/out...
					if (m_MusicCrossfadeIn < 1.0f)
					{
						// ... Keep fading in our new music state's music.
						m_MusicCrossfadeIn += (float)gameTime.ElapsedGameTime.TotalSeconds * m_MusicCrossfadeSpeed;
					}

					if (m_MusicCrossfadeOut > 0.0f)
					{
						// ... Keep fading out our previous music state's music.
						m_MusicCrossfadeOut -= (float)gameTime.ElapsedGameTime.TotalSeconds * m_MusicCrossfadeSpeed;
					}

					// Enacting transition by state
					switch (state)
					{
						case (MusicState.MenuMusic):
						{
							if (MenuMusic.IsPlaying)
							{
								// Update relevant Cue variable with our crossfade value, which controls volume.
								MenuMusic.SetVariable("Volume", m_MusicCrossfadeIn);
							}
							break;
						}
						case (MusicState.LevelMusic):
						{
							if (LevelMusic.IsPlaying)
							{
								// Update relevant Cue variable with our crossfade value, which controls volume.
								LevelMusic.SetVariable("Volume", m_MusicCrossfadeIn);
							}
							break;
						}
					}

					// Enacting using variable from the previous state - note this won't happen if there was no previous state.
					switch (m_PreviousState)
					{
						case (MusicState.MenuMusic):
						{
							if (MenuMusic.IsPlaying)
							{
								// Also fading out old playing cues as well.
								MenuMusic.SetVariable("Volume", m_MusicCrossfadeOut);
								// Stop and Dispose leave the field pointing at a disposed cue.
								// OnEnterState and TickState replace it only because IsPlaying
								// reports false.
								if (m_MusicCrossfadeOut <= 0.0f)
								{
									// If we are finished fading out cue, stop it.
									MenuMusic.Stop(AudioStopOptions.Immediate);
									MenuMusic.Dispose();
								}
							}
							break;
						}
						case (MusicState.LevelMusic):
						{
							if (LevelMusic.IsPlaying)
							{
								// Also fading out old playing cues as well.
								LevelMusic.SetVariable("Volume", m_MusicCrossfadeOut);
								if (m_MusicCrossfadeOut <= 0.0f)
								{
									// If we are finished fading out cue, stop it.
									LevelMusic.Stop(AudioStopOptions.Immediate);
									LevelMusic.Dispose();
								}
							}
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Left empty on purpose: with crossfading on, the old music is stopped by TickState when
		/// its fade-out reaches zero.
		/// </summary>
		public static void OnExitState(MusicState state)
		{
			// Definite design decision to leave cleaning up Music cross-fade to Update function
		}
		#endregion
		#region Env State Management
		/// <summary>
		/// Same fade reset and restart-if-stopped rule as for music, applied to the ambient cues.
		/// </summary>
		public static void OnEnterState(EnvState state)
		{
			// Called when we enter a new Env State.
			if (m_EnvCrossfadeEnabled)
			{
				m_EnvCrossfadeIn = 0.0f;
				m_EnvCrossfadeOut = 1.0f;
			}

			switch (state)
			{
				case (EnvState.Mountain):
				{
					if ((MountainCue == null) || (!MountainCue.IsPlaying))
					{
						// If we are in a mountain environment, play mountain ambient.
						MountainCue = PlaySound("ambient_mountain", Vector2.Zero);
					}
					break;
				}
				case (EnvState.Underground):
				{
					if ((UndergroundCue == null) || (!UndergroundCue.IsPlaying))
					{
						// If we are in an underground environment, play underground ambient.
						UndergroundCue = PlaySound("ambient_underground", Vector2.Zero);
					}
					break;
				}
                case (EnvState.Cold):
                    {
                        if ((ColdCue == null) || (!ColdCue.IsPlaying))
                        {
                            // If we are in a cold environment, play cold ambient.
                            ColdCue = PlaySound("ambient_cold", Vector2.Zero);
                        }
                        break;
                    }
                case (EnvState.Forest):
                    {
                        if ((ForestCue == null) || (!ForestCue.IsPlaying))
                        {
                            // If we are in a forest environment, play forest ambient.
                            ForestCue = PlaySound("ambient_forest", Vector2.Zero);
                        }
                        break;
                    }
                case (EnvState.Tech):
                    {
                        if ((TechCue == null) || (!TechCue.IsPlaying))
                        {
                            // If we are in a tech environment, play tech ambient.
                            TechCue = PlaySound("ambient_tech", Vector2.Zero);
                        }
                        break;
                    }
			}
		}
		/// <summary>
		/// Each case assumes OnEnterState already created the cue, so a null cue field here would
		/// throw.
		/// </summary>
		public static void TickState(EnvState state, GameTime gameTime)
		{
			// Called when we are updating an Env State's cues/transition
			switch (state)
			{
				case (EnvState.Mountain):
				{
					// Restarting here gives looping even if the cue itself does not loop. The new
					// cue starts at its default volume until the crossfade code sets Volume again.
					if (!MountainCue.IsPlaying)
					{
						// Make sure we are still looping the mountain ambient.
						MountainCue = PlaySound("ambient_mountain", Vector2.Zero);
					}
					break;
				}
				case (EnvState.Underground):
				{
					if (!UndergroundCue.IsPlaying)
					{
						// Make sure we are still looping the underground ambient.
						UndergroundCue = PlaySound("ambient_underground", Vector2.Zero);
					}
					break;
				}
                case (EnvState.Cold):
                    {
                        if (!ColdCue.IsPlaying)
                        {
                            ColdCue = PlaySound("ambient_cold", Vector2.Zero);
                        }
                        break;
                    }
                case (EnvState.Forest):
                    {
                        if (!ForestCue.IsPlaying)
                        {
                            ForestCue = PlaySound("ambient_forest", Vector2.Zero);
                        }
                        break;
                    }
                case (EnvState.Tech):
                    {
                        if (!TechCue.IsPlaying)
                        {
                            TechCue = PlaySound("ambient_tech", Vector2.Zero);
                        }
                        break;
                    }
			}

			// Cross-fading between states.
			if (m_EnvCrossfadeEnabled)
			{
				if ((m_EnvCrossfadeIn < 1.0f) || (m_EnvCrossfadeOut > 0.0f))
				{
					// If we are still fading in/out...
					if (m_EnvCrossfadeIn < 1.0f)
					{
						// ... Keep fading in our new Env state's Env.
						m_EnvCrossfadeIn += (float)gameTime.ElapsedGameTime.TotalSeconds * m_EnvCrossfadeSpeed;
					}

					if (m_EnvCrossfadeOut > 0.0f)
					{
						// ... Keep fading out our previous Env state's Env.
						m_EnvCrossfadeOut -= (float)gameTime.ElapsedGameTime.TotalSeconds * m_EnvCrossfadeSpeed;
					}

					// Enacting transition by state
					switch (state)
					{
						case (EnvState.Mountain):
						{
							if (MountainCue.IsPlaying)
							{
								// Update relevant Cue variable with our crossfade value, which controls volume.
								MountainCue.SetVariable("Volume", m_EnvCrossfadeIn);
							}
							break;
						}
						case (EnvState.Underground):
						{
							if (UndergroundCue.IsPlaying)
							{
								// Update relevant Cue variable with our crossfade value, which controls volume.
								UndergroundCue.SetVariable("Volume", m_EnvCrossfadeIn);
							}
							break;
						}
                        case (EnvState.Cold):
                            {
                                if (ColdCue.IsPlaying)
                                {
                                    // Update relevant Cue variable with our crossfade value, which controls volume.
                                    ColdCue.SetVariable("Volume", m_EnvCrossfadeIn);
                                }
                                break;
                            }
                        case (EnvState.Forest):
                            {
                                if (ForestCue.IsPlaying)
                                {
                                    // Update relevant Cue variable with our crossfade value, which controls volume.
                                    ForestCue.SetVariable("Volume", m_EnvCrossfadeIn);
                                }
                                break;
                            }
                        case (EnvState.Tech):
                            {
                                if (TechCue.IsPlaying)
                                {
                                    // Update relevant Cue variable with our crossfade value, which controls volume.
                                    TechCue.SetVariable("Volume", m_EnvCrossfadeIn);
                                }
                                break;
                            }
					}

					// Enacting using variable from the previous state - note this won't happen if there was no previous state.
					switch (m_PreviousEnvState)
					{
						case (EnvState.Mountain):
						{
							if (MountainCue.IsPlaying)
							{
								// Also fading out old playing cues as well.
								MountainCue.SetVariable("Volume", m_EnvCrossfadeOut);
								if (m_EnvCrossfadeOut <= 0.0f)
								{
									// If we are finished fading out cue, stop it.
									MountainCue.Stop(AudioStopOptions.Immediate);
									MountainCue.Dispose();
								}
							}
							break;
						}
						case (EnvState.Underground):
						{
							if (UndergroundCue.IsPlaying)
							{
								// Also fading out old playing cues as well.
								UndergroundCue.SetVariable("Volume", m_EnvCrossfadeOut);
								if (m_EnvCrossfadeOut <= 0.0f)
								{
									// If we are finished fading out cue, stop it.
									UndergroundCue.Stop(AudioStopOptions.Immediate);
									UndergroundCue.Dispose();
								}
							}
							break;
						}
                        case (EnvState.Cold):
                            {
                                if (ColdCue.IsPlaying)
                                {
                                    // Also fading out old playing cues as well.
                                    ColdCue.SetVariable("Volume", m_EnvCrossfadeOut);
                                    if (m_EnvCrossfadeOut <= 0.0f)
                                    {
                                        // If we are finished fading out cue, stop it.
                                        ColdCue.Stop(AudioStopOptions.Immediate);
                                        ColdCue.Dispose();
                                    }
                                }
                                break;
                            }
                        case (EnvState.Forest):
                            {
                                if (ForestCue.IsPlaying)
                                {
                                    // Also fading out old playing cues as well.
                                    ForestCue.SetVariable("Volume", m_EnvCrossfadeOut);
                                    if (m_EnvCrossfadeOut <= 0.0f)
                                    {
                                        // If we are finished fading out cue, stop it.
                                        ForestCue.Stop(AudioStopOptions.Immediate);
                                        ForestCue.Dispose();
                                    }
                                }
                                break;
                            }
                        case (EnvState.Tech):
                            {
                                if (TechCue.IsPlaying)
                                {
                                    // Also fading out old playing cues as well.
                                    TechCue.SetVariable("Volume", m_EnvCrossfadeOut);
                                    if (m_EnvCrossfadeOut <= 0.0f)
                                    {
                                        // If we are finished fading out cue, stop it.
                                        TechCue.Stop(AudioStopOptions.Immediate);
                                        TechCue.Dispose();
                                    }
                                }
                                break;
                            }
						
					}
				}
			}
		}
		public static void OnExitState(EnvState state)
		{
			// Only when crossfading is off does leaving a state stop its cue at once. Otherwise
			// the cue is left for TickState to fade out and stop.
			if (!m_EnvCrossfadeEnabled)
			{
				switch (state)
				{
					case (EnvState.Mountain):
					{
						// Throws if the cue was never created, for example when leaving a state
						// that was never entered.
						MountainCue.Stop(AudioStopOptions.Immediate);
						MountainCue.Dispose();
						break;
					}
					case (EnvState.Underground):
					{
						UndergroundCue.Stop(AudioStopOptions.Immediate);
						UndergroundCue.Dispose();
						break;
					}
                    case (EnvState.Cold):
                        {
                            ColdCue.Stop(AudioStopOptions.Immediate);
                            ColdCue.Dispose();
                            break;
                        }
                    case (EnvState.Forest):
                        {
                            ForestCue.Stop(AudioStopOptions.Immediate);
                            ForestCue.Dispose();
                            break;
                        }
                    case (EnvState.Tech):
                        {
                            TechCue.Stop(AudioStopOptions.Immediate);
                            TechCue.Dispose();
                            break;
                        }
					
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns a cue that is already playing. Callers keep it so they can change its variables,
		/// stop it or restart it.
		/// </summary>
		public static Cue PlaySound(string cueName, Vector2 location)
		{
			// Sound-effects helper
			var cue = soundBank.GetCue(cueName);

			var emitter = new AudioEmitter();
			// Vector2.Zero means "no position": the emitter sits on the listener, so the sound has
			// no panning or distance. Otherwise the 2D point is placed at depth 50.
			emitter.Position = (location == Vector2.Zero) ? m_Listener.Position : new Vector3(location, 50.0f);
			
			// Apply environmental variables to the cue, and play
			cue.Apply3D(m_Listener, emitter);
			cue.Play();

			return cue;
		}

		/// <summary>
		/// Only records the request; Update applies it on the next frame. Asking for the current
		/// state, or the one already pending, changes nothing.
		/// </summary>
		public static void SetState(MusicState state)
		{
			// Tell the Audio system it needs to change states.
			if ((m_CurrentState != state) && (m_DesiredState != state))
			{
				m_DesiredState = state;
			}
		}
        public static void SetEnvState(EnvState state)
		{
			// Tell the Audio system it needs to change states.
			if ((m_CurrentEnvState != state) && (m_DesiredEnvState != state))
			{
				m_DesiredEnvState = state;
			}
		}
	}
}
