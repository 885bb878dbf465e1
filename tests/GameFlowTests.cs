/*
 * Drives the real game with virtual gamepad presses, checking that a Start pressed during the
 * intro signs no one in, that a Start after the wait signs one gamer in, and that a third Start
 * reaches the main menu with the save device ready.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static RotorGame.Tests.GameHarness;

namespace RotorGame.Tests
{
    public class GameFlowTests
    {
        [Fact]
        public void TitleSignsInThenReachesMainMenuWithSaveDevice()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in Until(() => Screen<SplashScreen>() != null)) yield return o;
                foreach (object o in Press(Buttons.Start)) yield return o;
                Assert.Empty(Gamer.SignedInGamers);
                // The 180 frames let the intro stop, so the next Start signs in.
                foreach (object o in Wait(180)) yield return o;
                foreach (object o in Press(Buttons.Start)) yield return o;
                Assert.Single(Gamer.SignedInGamers);
                // Signing in alone does not open the menu; one more Start is needed.
                Assert.Null(Screen<MainMenuScreen>());
                foreach (object o in Press(Buttons.Start)) yield return o;
                foreach (object o in Until(() => Screen<MainMenuScreen>() != null)) yield return o;
                Assert.True(Globals.saveDevice.IsReady);
            }
        }
    }
}
