/*
 * Starts the game with gamepad controls and applies command-line switches for fullscreen, debug,
 * trial mode and disabled saves. It adds a virtual gamepad component when ROTOR_VIRTUAL_PAD is 1,
 * then runs the game.
 */
namespace RotorGame
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (RotorGame game = new RotorGame())
            {
                Globals.PC_CONTROLS = false;
                
                // Arguments are matched exactly, and unknown ones are ignored.
                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "-fullscreen": game.Graphics.IsFullScreen = true; break;
                        case "-debug": Globals.DEBUG =true; break;
                        case "-trial": Globals.TRIAL = true; break;
                        case "-nosave": Globals.SaveGamesEnabled = false; break;
                    }
                }

                // The gamepad stand-in is added only when asked for; a real pad needs nothing.
                if (System.Environment.GetEnvironmentVariable("ROTOR_VIRTUAL_PAD") == "1")
                    game.Components.Add(new RotorStubs.VirtualGamePad(game));

                // Run returns when the game exits, after which the using block disposes it.
                game.Run();
            }
        }
    }
}
