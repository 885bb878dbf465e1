/*
 * Drives the running game through scripted input to check the main, options, about, pause and sell
 * menus, the command-line flags and the save file these menus touch. Each test passes a local
 * iterator to Play, which deletes the save folder and hands the script to the harness. The script
 * yields input and waiting steps and asserts on game state between them. Small helpers read
 * private menu fields by reflection and find the top screen or the player ship, and Loaded and
 * Exited are reusable waiting steps that SaveTests also imports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static RotorGame.Tests.GameHarness;

namespace RotorGame.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Path of the save file under the harness save folder; tests check whether it exists to
        /// tell when the game has saved.
        /// </summary>
        internal static readonly string SaveFile = Path.Combine(SaveDir, "RotoSaveData", "RotoSaveGame01");

        /// <summary>Runs a script whose yields may be whole steps (Press, Until, ...), with the save folder emptied.</summary>
        internal static void Play(IEnumerable<object> script, params string[] args)
        {
            // The whole folder is deleted so every script starts with no save file; a script that
            // needs one, such as the Continue test, writes it itself after this point.
            if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
            Run(script, args);
        }

        /// <summary>
        /// Private index of the highlighted entry, where 0 is the first text returned by Entries.
        /// </summary>
        static int Selected(MenuScreen m) => Field<int>(m, "selectedEntry");
        /// <summary>
        /// Entry texts in display order, taken from the private list so a test can compare the
        /// whole menu layout at once.
        /// </summary>
        static string[] Entries(MenuScreen m) => Field<List<MenuEntry>>(m, "menuEntries").Select(e => e.Text).ToArray();
        /// <summary>
        /// The last screen in the manager's list is treated as the one on top.
        /// </summary>
        static GameScreen Top() => Screens.GetScreens().Last();
        /// <summary>
        /// First PlayerShip among the scene objects; First throws if there is none, so call this
        /// only once gameplay has loaded.
        /// </summary>
        static PlayerShip Ship() => Screens.SceneManager.SceneObjects.OfType<PlayerShip>().First();
        /// <summary>
        /// A T screen that exists while a LoadingScreen is still present does not count. 1200 is
        /// the limit passed to the harness, and the type name labels the wait.
        /// </summary>
        internal static IEnumerable<object> Loaded<T>() where T : GameScreen =>
            Until(() => Screen<T>() != null && Screen<LoadingScreen>() == null, 1200, typeof(T).Name);
        /// <summary>
        /// The condition is never true, so this step can only end with the game exiting; the text
        /// names what was awaited.
        /// </summary>
        internal static IEnumerable<object> Exited() => Until(() => false, 300, "the game to exit");

        [Fact]
        public void TrialNoSaveDebugAndFullscreenOptionsTakeEffect()
        {
            // All four flags are passed at once, and the missing save file after the run shows
            // that -nosave held even though the game ran.
            Play(Script(), "-trial", "-nosave", "-debug", "-fullscreen");
            Assert.False(File.Exists(SaveFile));
            IEnumerable<object> Script()
            {
                yield return ToMainMenu();
                Assert.True(((RotorGame)Pad.Game).Graphics.IsFullScreen);
                Assert.True(Globals.TRIAL);
                yield return Press(Buttons.A);
                yield return Loaded<GameplayScreen>();
                Assert.True(Field<bool>(Screen<GameplayScreen>(), "m_DebugMode"));
                // F1 toggles debug mode back off.
                yield return Key(Keys.F1, 0x4000003A);
                Assert.False(Field<bool>(Screen<GameplayScreen>(), "m_DebugMode"));
            }
        }

        [Fact]
        public void MainMenuMovesWithUpDownIgnoresBUnlockStaysTrialAndExitGoesThroughSellScreenAndSaves()
        {
            // Play returns after the game has exited. The file was still absent on the sell
            // screen, so it was written on the way out.
            Play(Script());
            Assert.True(File.Exists(SaveFile));
            IEnumerable<object> Script()
            {
                yield return ToMainMenu();
                MainMenuScreen menu = Screen<MainMenuScreen>();
                Assert.Equal(new[] { "Unlock full game", "New Game", "Options", "About", "Exit" }, Entries(menu));
                // In trial with no save, the selection starts on New Game at index 1, not on the
                // unlock entry.
                Assert.Equal(1, Selected(menu));
                // B on the main menu does nothing: the same menu stays on top.
                yield return Press(Buttons.B);
                Assert.Same(menu, Top());
                yield return Press(Buttons.DPadDown);
                Assert.Equal(2, Selected(menu));
                // From Options (2), two Ups land on Unlock full game (0); choosing it leaves the
                // game in trial with the menu still on top.
                yield return Press(Buttons.DPadUp);
                yield return Press(Buttons.DPadUp);
                yield return Press(Buttons.A);
                yield return Wait(10);
                Assert.True(Globals.TRIAL);
                Assert.Same(menu, Top());
                // Up from index 0 wraps to the last entry, Exit at index 4.
                yield return Press(Buttons.DPadUp);
                Assert.Equal(4, Selected(menu));
                yield return Press(Buttons.A);
                // Exit first asks for confirmation in a message box, and accepting leads to the
                // sell screen rather than quitting at once.
                Assert.IsType<MessageBoxScreen>(Top());
                yield return Press(Buttons.A);
                yield return Loaded<SellScreen>();
                yield return Wait(30);
                Assert.False(File.Exists(SaveFile));
                yield return Press(Buttons.B);
                yield return Exited();
            }
        }

        [Fact]
        public void OptionsSetVolumesAndRumbleAndSaveOnLeavingThenAboutShowsAndBReturns()
        {
            Play(Script());
            IEnumerable<object> Script()
            {
                yield return ToMainMenu();
                MainMenuScreen menu = Screen<MainMenuScreen>();
                // Down moves from New Game (1) to Options (2).
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                Assert.IsType<OptionsMenuScreen>(Top());
                // The main menu hides its entries while a child screen covers it, and shows them
                // again once that screen closes.
                Assert.False(menu.ShowEntries);
                yield return Wait(30);
                // Right on the first option raises the sound volume, then Down and Left lower the
                // music volume. The globals and the audio categories must both end at 0.6 and 0.2.
                yield return Press(Buttons.DPadRight);
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.DPadLeft);
                Assert.Equal(0.6f, Globals.SOUND_VOLUME, 3);
                Assert.Equal(0.2f, Globals.MUSIC_VOLUME, 3);
                Assert.Equal(0.6f, CategoryVolume("soundCategory"), 3);
                Assert.Equal(0.2f, CategoryVolume("musicCategory"), 3);
                // Rumble off: the menu's pulse is queued but never runs.
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.DPadLeft);
                // The event is taken right after rumble is switched off, so this same object can
                // be watched over the following frames.
                RumbleEvent pulse = RumbleManager.QueryRumbleEvent("MenuRumble");
                yield return Wait(20);
                Assert.False(Globals.RUMBLE_ACTIVE);
                Assert.Equal(RumbleState.Waiting, pulse.CurrentState);
                // Rumble on: the pulse drives the motors at 0.5, then ends.
                Pad.HeldButtons = Buttons.DPadRight;
                yield return Until(() => pulse.LeftMotor == 0.5f && pulse.RightMotor == 0.5f, 30, "rumble pulse");
                Pad.HeldButtons = 0;
                // The query returning a different object shows that the earlier pulse has
                // finished.
                yield return Until(() => RumbleManager.QueryRumbleEvent("MenuRumble") != pulse, 60, "pulse end");
                Assert.True(Globals.RUMBLE_ACTIVE);
                // The settings are not written while the options screen is still open.
                Assert.False(File.Exists(SaveFile));
                yield return Key(Keys.Escape, 27);
                yield return Until(() => Screen<OptionsMenuScreen>() == null);
                // Leaving options wrote the file, which is read back here as SaveGameData XML.
                SaveGameData saved;
                using (FileStream f = File.OpenRead(SaveFile))
                    saved = (SaveGameData)new XmlSerializer(typeof(SaveGameData)).Deserialize(f);
                Assert.Equal(0.6f, saved.soundVolume, 3);
                Assert.Equal(0.2f, saved.musicVolume, 3);
                Assert.True(saved.rumbleEnabled);
                Assert.True(menu.ShowEntries);
                // Down moves from Options (2) to About (3).
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                Assert.IsType<AboutScreen>(Top());
                yield return Wait(30);
                Assert.NotNull(Field<object>(Top(), "creditsTexture"));
                Assert.False(menu.ShowEntries);
                yield return Press(Buttons.B);
                yield return Until(() => Screen<AboutScreen>() == null);
                Assert.True(menu.ShowEntries);
            }
            // Reads the first element of the private _volume array inside a private static field
            // of Audio. If either field is missing, GetField returns null and the next call
            // throws.
            static float CategoryVolume(string name)
            {
                object category = typeof(Audio).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return ((float[])category.GetType().GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(category))[0];
            }
        }

        [Fact]
        public void ContinueStartsAtSavedCheckpointOneReachedInPlayIsOfferedNextAndNewGameAsksToReset()
        {
            Play(Script());
            IEnumerable<object> Script()
            {
                // Set before the first step so that the game starts as purchased. The file written
                // here survives because the iterator body runs only when the harness enumerates
                // it, after Play has cleared the folder.
                Guide.Purchased = true;
                Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
                using (FileStream f = File.Create(SaveFile))
                    new XmlSerializer(typeof(SaveGameData)).Serialize(f, new SaveGameData { checkpoint = 3 });
                yield return ToMainMenu();
                // With a purchase and a save, Continue replaces the unlock entry and is selected,
                // since a single A starts play.
                Assert.Equal(new[] { "Continue", "New Game", "Options", "About", "Exit" }, Entries(Screen<MainMenuScreen>()));
                yield return Press(Buttons.A);
                yield return Loaded<GameplayScreen>();
                PlayerShip ship = Ship();
                // Checkpoint 3 puts the ship back at this position, and every turret in the scene
                // is already dead.
                Assert.Equal(new Vector2(5300, -200), ship.LastCheckpoint);
                Assert.All(Screens.SceneManager.SceneObjects.Where(o => o is GroundTurret || o is GunTurret),
                    t => Assert.False(Field<bool>(t, "m_Alive")));
                // Waits until the ship is back near the checkpoint and under player control.
                yield return Until(() => ship.UnderPlayerControl && Vector2.Distance(ship.Position, ship.LastCheckpoint) < 64);
                // The ship is pinned at x 6400 on every check until the game records checkpoint 4.
                yield return Until(() => { ship.Position = new Vector2(6400, -200); return Globals.CurrentSave.checkpoint == 4; });
                yield return Key(Keys.Escape, 27);
                Assert.IsType<PauseMenuScreen>(Top());
                // Two Downs and two A presses leave the level through the pause menu and return to
                // the main menu.
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                yield return Press(Buttons.A);
                yield return Loaded<MainMenuScreen>();
                yield return Wait(10);
                // The checkpoint reached in play survives the return, and Continue is still
                // offered.
                Assert.Equal(4, Globals.CurrentSave.checkpoint);
                Assert.Equal("Continue", Entries(Screen<MainMenuScreen>())[0]);
                // Down moves from Continue to New Game. New Game asks before discarding progress,
                // and accepting resets the checkpoint to 0 and starts at the single PlayerStart
                // near x 0.
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                Assert.Equal("Reset your game progress?", Field<string>(Assert.IsType<MessageBoxScreen>(Top()), "message"));
                yield return Press(Buttons.A);
                yield return Loaded<GameplayScreen>();
                Assert.Equal(0, Globals.CurrentSave.checkpoint);
                Assert.Single(Screens.SceneManager.SceneObjects.OfType<PlayerStart>());
                Assert.Equal(0f, Ship().Position.X, 1);
            }
        }

        [Fact]
        public void PauseMenuUnlocksOptionsResumesAndTrialEndsAtCheckpointSixInSellScreen()
        {
            // Cleared first, so the non-null check after Start shows that pausing captured the
            // screenshot itself.
            RotorGame.m_BlurScreenshot = null;
            Play(Script());
            IEnumerable<object> Script()
            {
                yield return ToMainMenu();
                yield return Press(Buttons.A);
                yield return Loaded<GameplayScreen>();
                yield return Wait(30);
                yield return Press(Buttons.Start);
                PauseMenuScreen pause = Screen<PauseMenuScreen>();
                Assert.Same(pause, Top());
                Assert.NotNull(RotorGame.m_BlurScreenshot);
                // In trial the pause menu has an unlock entry above RESUME, and Up from RESUME
                // selects it.
                Assert.Equal(new[] { "UNLOCK FULL GAME", "RESUME", "OPTIONS", "QUIT" }, Entries(pause));
                yield return Press(Buttons.DPadUp);
                yield return Press(Buttons.A);
                yield return Wait(10);
                Assert.Same(pause, Top());
                Assert.True(Globals.TRIAL);
                // From 0, two Downs reach OPTIONS; B closes it and the pause menu is on top again.
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                Assert.IsType<OptionsMenuScreen>(Top());
                yield return Press(Buttons.B);
                yield return Until(() => Screen<OptionsMenuScreen>() == null);
                Assert.Same(pause, Top());
                // Up from OPTIONS back to RESUME, then A closes the pause menu.
                yield return Press(Buttons.DPadUp);
                yield return Press(Buttons.A);
                yield return Until(() => Screen<PauseMenuScreen>() == null);
                Assert.IsType<GameplayScreen>(Top());
                PlayerShip ship = Ship();
                // Pinning the ship at x 8300 on every check reaches checkpoint 6, where the trial
                // game opens the sell screen.
                yield return Until(() => { ship.Position = new Vector2(8300, -200); return Screen<SellScreen>() != null; });
                Assert.Equal(6, Globals.CurrentSave.checkpoint);
                yield return Loaded<SellScreen>();
                yield return Wait(30);
                // A on the sell screen returns to the main menu without leaving trial.
                yield return Press(Buttons.A);
                yield return Loaded<MainMenuScreen>();
                Assert.True(Globals.TRIAL);
            }
        }
    }
}
