using System;
using System.IO;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using EasyStorage;

namespace RotorGame
{
    /// <summary>
    /// Static shared state for the whole game: screen size, audio and rumble settings, the storage
    /// device, the current save and the blur resources, plus helper methods for each.
    /// </summary>
    class Globals
    {
        #region Declarations

        public static bool PC_CONTROLS = false;

        public static bool DEBUG = false;
        public static bool TRIAL = false;
        public static int SCREEN_WIDTH = 1280;
        public static int SCREEN_HEIGHT = 720;
        /// <summary>
        /// Built once from the initial width and height, so changing SCREEN_WIDTH or SCREEN_HEIGHT
        /// later does not resize this rectangle.
        /// </summary>
        public static Rectangle SCREEN_RECT = new Rectangle(0, 0, SCREEN_WIDTH, SCREEN_HEIGHT);

        public static int NUMBER_OF_PLAYERS = 1;
        public static bool BIG_BUTTON_HIT = false;

        public static float MUSIC_VOLUME = 0.3f;
        public static float SOUND_VOLUME = 0.5f;
        public static bool RUMBLE_ACTIVE = true;

        public static GraphicsDevice GraphicsDevice;

        public static PlayerSaveDevice saveDevice;
        public static bool SaveGamesEnabled = true;
        public static bool SaveDeviceInitialized = false;
        public static SaveGameData CurrentSave;

        public static RenderTarget2D screenshotTarget;
        public static RenderTarget2D blurTarget;
        public static Texture2D screenShot;
        public static Texture2D buffer;
        public static Texture2D transitionBuffer;
        public static Effect blurEffect;

        private static Random Random = new Random();
        #endregion

        #region Save and Load

        /// <summary>
        /// Creates the storage component for one player and registers it with the game, so the
        /// device is only usable once the game updates its components.
        /// </summary>
        public static void InitSaveDevice(PlayerIndex player, Game game)
        {
            PlayerSaveDevice device = new PlayerSaveDevice(player);
            game.Components.Add(device);
            saveDevice = device;

            // If the player cancels device selection, nothing further is done and saving stays
            // unavailable until IsReady becomes true.
            saveDevice.DeviceSelectorCanceled += (object s, SaveDeviceEventArgs e) =>
                {
                    e.Response = SaveDeviceEventResponse.Nothing;
                    e.PlayerToPrompt = player;
                };
            // If the storage device is removed, the player is forced to choose a device again.
            saveDevice.DeviceDisconnected += (object s, SaveDeviceEventArgs e) =>
                {
                    e.Response = SaveDeviceEventResponse.Force;
                    e.PlayerToPrompt = player;
                };

            // The Save and Load completion handlers are attached only after the prompt is shown;
            // both handlers are empty.
            saveDevice.PromptForDevice();
            saveDevice.SaveCompleted += new SaveCompletedEventHandler(saveDevice_SaveCompleted);
            saveDevice.LoadCompleted += new LoadCompletedEventHandler(saveDevice_LoadCompleted);
            SaveDeviceInitialized = true;
        }

        static void saveDevice_SaveCompleted(object sender, FileActionCompletedEventArgs args)
        {
        }

        static void saveDevice_LoadCompleted(object sender, FileActionCompletedEventArgs args)
        {
        }

        /// <summary>
        /// Copies the current rumble and volume settings into data before writing it, so the
        /// caller's object is changed as well. Returns false when saving is disabled, there is no
        /// device, the device is not ready, or any exception is thrown.
        /// </summary>
        public static bool SaveGame(SaveGameData data)
        {
            EasyStorage.FileAction saveAction = null;

            if (!SaveGamesEnabled || saveDevice == null)
                return false;

            try
            {
                if (saveDevice == null)
                    return false;

                if (saveDevice.IsReady)
                {
                    //Save Variables
                    data.rumbleEnabled = RUMBLE_ACTIVE;
                    data.musicVolume = MUSIC_VOLUME;
                    data.soundVolume = SOUND_VOLUME;

                    //Create Save Action
                    if (saveAction == null)
                        saveAction = new FileAction(stream =>
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                            serializer.Serialize(stream, data);
                        });

                    //Save
                    saveDevice.Save("RotoSaveData", "RotoSaveGame01", saveAction);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Trial mode never loads a save. On every failing path data is set to a fresh SaveGameData
        /// and false is returned.
        /// </summary>
        public static bool LoadGame(out SaveGameData data)
        {
            if (!SaveGamesEnabled || saveDevice == null || TRIAL)
            {
                data = new SaveGameData();
                return false;
            }

            try
            {
                if (saveDevice.IsReady)
                {
                    //Create Holder
                    SaveGameData holder = new SaveGameData();

                    // On first run no save file exists yet, so default data is written to create
                    // it, and false tells the caller nothing was loaded.
                    if (!saveDevice.FileExists("RotoSaveData", "RotoSaveGame01"))
                    {
                        data = new SaveGameData();
                        SaveGame(data);
                        return false;
                    }

                    // holder is assigned inside the callback, so it is read only after Load has
                    // returned.
                    saveDevice.Load("RotoSaveData", "RotoSaveGame01", stream =>
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        holder = (SaveGameData)serializer.Deserialize(stream);
                    });

                    data = holder;

                    // A successful load also overwrites the global audio and rumble settings with
                    // the saved values.
                    MUSIC_VOLUME = data.musicVolume;
                    SOUND_VOLUME = data.soundVolume;
                    RUMBLE_ACTIVE = data.rumbleEnabled;

                    return true;
                }
                else
                {
                    data = new SaveGameData();
                    return false;
                }
            }
            catch
            {
                data = new SaveGameData();
                return false;
            }
        }
        /// <summary>
        /// Any failure, such as a missing file or invalid XML, is rethrown rather than returned as
        /// false.
        /// </summary>
        public static bool LoadLevel(string levelname, out Level level)
        {
            try
            {
                Level levelholder = new Level();
                XmlSerializer serializer = new XmlSerializer(typeof(Level));
                // Reads through TitleContainer, so levelname is a path inside the title's deployed
                // files.
                using Stream infile = TitleContainer.OpenStream(levelname);
                levelholder = (Level)serializer.Deserialize(infile);
                level = levelholder;

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        /// <summary>
        /// Writes with a plain FileStream to levelname and overwrites any existing file. Any
        /// exception returns false.
        /// </summary>
        public static bool SaveLevel(string levelname, Level level)
        {
            try
            {
                using Stream outfile = new FileStream(levelname, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(Level));
                serializer.Serialize(outfile, level);

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Stores savestring as one text line. Saving runs asynchronously, so true means the save
        /// was queued, not that it has finished.
        /// </summary>
        public static bool Save(string containerName, string filename, string savestring)
        {
            EasyStorage.FileAction saveAction = null;
            if (saveDevice.IsReady)
            {
                //Create Save Action
                if (saveAction == null)
                    saveAction = new FileAction(stream =>
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                            writer.WriteLine(savestring);
                    });

                //Save
                saveDevice.SaveAsync(containerName, filename, saveAction);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads back only the first line of the file, matching what Save writes.
        /// </summary>
        public static bool Load(string containerName, string filename, out string loadstring)
        {
            if (saveDevice.IsReady)
            {
                loadstring = "";

                string holder = "";

                saveDevice.Load(containerName, filename, stream =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                        holder = reader.ReadLine();
                });
                loadstring = holder;

                return true;
            }
            else
            {
                loadstring = "";
                return false;
            }
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Opens the marketplace so the player can buy the full game. Returns false on every path.
        /// </summary>
        public static bool UnlockGame(PlayerIndex index)
        {
            try
            {
                if(!Guide.IsVisible)
                    Guide.ShowMarketplace(index);
            }
            catch (Exception)
            {
                // If the marketplace cannot be shown for this account, a message box is shown
                // instead, and only when the Guide is not already open.
                try
                {
                    if (!Guide.IsVisible)
                    {
                        int? returned = null;
                        Guide.BeginShowMessageBox("Unlock",
                        "Unable to unlock full game with the current gamer account.",
                        new string[] { "OK" }, 0, MessageBoxIcon.Alert,
                        result => returned = Guide.EndShowMessageBox(result), null);
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Every target and texture is a fixed 1280x720 and must match the back buffer size that
        /// CreateBlurScreenTexture reads.
        /// </summary>
        public static void InitBlur(GraphicsDevice graphics, ContentManager content)
        {
            screenshotTarget = new RenderTarget2D(graphics, 1280, 720);
            blurTarget = new RenderTarget2D(graphics, 1280, 720);

            screenShot = new Texture2D(graphics, 1280, 720);
            buffer = new Texture2D(graphics, 1280, 720);
            transitionBuffer = new Texture2D(graphics, 1280, 720);

            blurEffect = content.Load<Effect>("Shaders/GaussianBlur");
        }


        /// <summary>
        /// Must be called after the scene has been drawn. It reads the back buffer, so the back
        /// buffer has to be exactly 1280x720 pixels.
        /// </summary>
        public static Texture2D CreateBlurScreenTexture(SpriteBatch spriteBatch)
        {
            // Resolve the so-far-rendered scene into a texture.
            Color[] screenShotData = new Color[1280 * 720];
            GraphicsDevice.GetBackBufferData<Color>(screenShotData);
            buffer.SetData<Color>(screenShotData);

            // Copy the bitmap into the GaussianBlurEffect's render target. In theory
            // we could just set the target at the start of this method instead of
            // needing to do the ResolveBackBuffer, but that formulation triggers a
            // bug in the current XNA 4.0 code drop. If we move to a different XNA
            // update where that bug is fixed, we should switch to using the guide's
            // documented approach.
            GraphicsDevice.SetRenderTarget(screenshotTarget);
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.Draw(buffer, Vector2.Zero, Color.White);
            spriteBatch.End();

            // Perform the first of the two Gaussian blur passes.
            GraphicsDevice.SetRenderTarget(blurTarget);
            GraphicsDevice.Clear(Color.Black);
            // Horizontal pass: each step is one texel across the 1280-pixel width, so dx = 1/1280.
            SetBlurEffectParameters(1.0f / screenshotTarget.Width, 0);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            blurEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(screenshotTarget, new Rectangle(0, 0, 1280, 720), Color.White);
            spriteBatch.End();

            // Perform the second Gaussian blur pass.
            GraphicsDevice.SetRenderTarget(screenshotTarget);
            GraphicsDevice.Clear(Color.Black);
            // Vertical pass reads blurTarget and writes back into screenshotTarget, so the result
            // ends up in screenshotTarget.
            SetBlurEffectParameters(0, 1.0f / blurTarget.Height);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            blurEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(blurTarget, new Rectangle(0, 0, 1280, 720), Color.White);
            spriteBatch.End();

            // Pull the finished blur texture back out.
            GraphicsDevice.SetRenderTarget(null);
            // The returned texture is the render target itself, so the next call overwrites its
            // contents.
            screenShot = screenshotTarget;
            return screenShot;
        }


        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        public static void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = blurEffect.Parameters["SampleWeights"];
            offsetsParameter = blurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }


        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        public static float ComputeGaussian(float n)
        {
            // theta acts as the standard deviation. With theta 10, tap 7 still has about 78% of
            // the centre weight, so the blur is wide.
            float theta = 10.0f;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        /// <summary>
        /// The maximum is excluded, and the cast truncates toward zero. Example: min 0, max 3 gives
        /// 0, 1 or 2. Negative ranges lean toward zero.
        /// </summary>
        public static int RandIntRange(int min, int max)
        {
            return (int)(Random.NextDouble() * (max - min) + min);
        }

        public static float RandFloatRange(float min, float max)
        {
            return (float)Random.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Wraps r into the range 0 to 2π. Exactly 2π is left unchanged. A very large input needs
        /// one loop pass per turn.
        /// </summary>
        public static float NormalizeAngle(float r)
        {
            while (r < 0)
            {
                r += MathHelper.TwoPi;
            }
            while (r > MathHelper.TwoPi)
            {
                r -= MathHelper.TwoPi;
            }

            return r;
        }
        #endregion
    }
}
