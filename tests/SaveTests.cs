/*
 * Checks that settings and the checkpoint persist across two game runs sharing one save folder,
 * and covers LoadGame and SaveGame with saving disabled or with no file. The first run starts
 * through Play, which clears the folder. The second run uses Run directly, so the first run's file
 * stays.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static RotorGame.Tests.GameHarness;
using static RotorGame.Tests.MenuTests;

namespace RotorGame.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SettingsAndCheckpointSurviveARestartAndNoSaveTrialAndMissingFileBranchesHold()
        {
            Play(FirstRun());
            Run(SecondRun());
            IEnumerable<object> FirstRun()
            {
                yield return Wait(2);
                Assert.True(Globals.TRIAL);
                yield return ToMainMenu();
                // In trial, LoadGame reports no save and does not create the file.
                Assert.False(Globals.LoadGame(out SaveGameData none));
                Assert.False(File.Exists(SaveFile));
                // Once purchased, the game writes a save without further input.
                Guide.Purchased = true;
                yield return Until(() => File.Exists(SaveFile));
                yield return Wait(5);
                // Set directly so these values are in the save written at exit.
                Globals.MUSIC_VOLUME = 0.9f;
                Globals.SOUND_VOLUME = 0.1f;
                Globals.RUMBLE_ACTIVE = false;
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.DPadDown);
                yield return Press(Buttons.A);
                // Changed between the two A presses, so the save written when the game exits holds
                // 5.
                Globals.CurrentSave.checkpoint = 5;
                yield return Press(Buttons.A);
                yield return Exited();
            }
            IEnumerable<object> SecondRun()
            {
                Guide.Purchased = true;
                yield return ToMainMenu();
                Assert.Equal(5, Globals.CurrentSave.checkpoint);
                Assert.Equal((0.9f, 0.1f, false), (Globals.MUSIC_VOLUME, Globals.SOUND_VOLUME, Globals.RUMBLE_ACTIVE));
                // With saving disabled, both calls return false, and the load yields a default
                // object with checkpoint 0.
                Globals.SaveGamesEnabled = false;
                Assert.False(Globals.SaveGame(new SaveGameData()));
                Assert.False(Globals.LoadGame(out SaveGameData none));
                Assert.Equal(0, none.checkpoint);
                Globals.SaveGamesEnabled = true;
                // With saving on but the file gone, LoadGame still returns false with defaults,
                // yet a new file exists afterwards.
                File.Delete(SaveFile);
                Assert.False(Globals.LoadGame(out SaveGameData fresh));
                Assert.Equal(0, fresh.checkpoint);
                Assert.True(File.Exists(SaveFile));
            }
        }
    }
}
