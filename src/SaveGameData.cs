/*
 * Holds saved settings and checkpoint; defaults are 0.75 for both volumes, rumble on, checkpoint
 * 0.
 */
using Microsoft.Xna.Framework;
namespace RotorGame
{
    public class SaveGameData
    {
        public float musicVolume;
        public float soundVolume;


        public bool rumbleEnabled;
        public int checkpoint;

        public SaveGameData()
        {
            musicVolume = 0.75f;
            soundVolume = 0.75f;
            rumbleEnabled = true;
            checkpoint = 0;
        }
    }
}
