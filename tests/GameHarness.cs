using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using RotorStubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RotorGame.Tests
{
    /// <summary>
    /// Starts the real game through Program.Main with the gamepad stand-in, and runs a test's
    /// script inside the game loop: each yield waits one frame.
    /// </summary>
    static class GameHarness
    {
        public static VirtualGamePad Pad;
        public static ScreenManager Screens;
        public static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "rotor-tests-" + Environment.ProcessId);

        public static void Run(IEnumerable<object> script, params string[] args)
        {
            Reset();
            Exception failure = null;
            IEnumerator<object> steps = null;
            int frames = 0;
            VirtualGamePad.Stepped = pad =>
            {
                Pad = pad;
                Screens = pad.Game.Components.OfType<ScreenManager>().FirstOrDefault();
                try
                {
                    steps = steps ?? Flat(script).GetEnumerator();
                    if (++frames > 20000)
                        throw new TimeoutException("script still running after 20000 frames");
                    if (!steps.MoveNext())
                        pad.Game.Exit();
                }
                catch (Exception e)
                {
                    failure = failure ?? e;
                    pad.Game.Exit();
                }
            };
            typeof(RotorGame).Assembly.GetType("RotorGame.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            VirtualGamePad.Stepped = null;
            if (failure != null)
                throw new Xunit.Sdk.XunitException("In the game: " + failure);
        }

        /// <summary>
        /// Puts back the static state a game run leaves behind, as a new process would have it.
        /// </summary>
        static void Reset()
        {
            Environment.SetEnvironmentVariable("ROTOR_VIRTUAL_PAD", "1");
            Environment.SetEnvironmentVariable("ROTOR_SAVE_DIR", SaveDir);
            Globals.DEBUG = Globals.TRIAL = Globals.BIG_BUTTON_HIT = Globals.SaveDeviceInitialized = false;
            Globals.SaveGamesEnabled = Globals.RUMBLE_ACTIVE = true;
            Globals.MUSIC_VOLUME = 0.3f;
            Globals.SOUND_VOLUME = 0.5f;
            Globals.saveDevice = null;
            Globals.CurrentSave = null;
            Guide.Purchased = false;
            Gamer.SignedInGamers.Clear();
            Projectile.emitterPool = null;
            Projectile.decalPool = null;
            typeof(MainMenuScreen).GetField("loadedGameData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // Objects tied to the ended game's graphics device, cached in statics, are made anew.
            foreach (Type t in new[] { typeof(Light), typeof(ShadowCaster), typeof(PointLight) })
                t.GetField(t == typeof(PointLight) ? "m_Icon" : "m_Effect", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // MonoGame keeps two things past a game's end: OpenAL's "initialized" flag (the next game
            // would load sounds with no audio context) and the ended game's GL context, queued for a
            // deletion the next game's loop would do after SDL has already dropped it (a crash).
            typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
            ((List<IntPtr>)typeof(Microsoft.Xna.Framework.Graphics.GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // Its pooled sound instances, and the game's music and ambient cues, still hold the
            // ended game's OpenAL sources. They and its waves are disposed now, while no OpenAL
            // context is current: their finalizers would stop and delete the next game's sources
            // and buffers that have the same ids.
            Audio.MenuMusic = Audio.LevelMusic = Audio.MountainCue = Audio.UndergroundCue = null;
            Audio.ColdCue = Audio.ForestCue = Audio.TechCue = null;
            Type pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            foreach (string list in new[] { "_playingInstances", "_pooledInstances" })
            {
                System.Collections.IList instances = (System.Collections.IList)pool.GetField(list, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                foreach (IDisposable instance in instances) instance.Dispose();
                instances.Clear();
            }
            ((IDisposable)typeof(Audio).GetField("waveBank", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.Dispose();
        }

        /// <summary>
        /// A script may also yield whole steps (Press, Until, ...): they run in its place.
        /// </summary>
        static IEnumerable<object> Flat(IEnumerable<object> script)
        {
            foreach (object o in script)
                if (o is IEnumerable<object> steps) foreach (object p in Flat(steps)) yield return p;
                else yield return o;
        }

        delegate int PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Presses a key (its SDL key code) through MonoGame's own event loop until the game has
        /// seen it, then lets go the same way; a loop hands events on once for all its updates.
        /// </summary>
        public static IEnumerable<object> Key(Keys key, int sdlKey)
        {
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
            PushEvent push = Marshal.GetDelegateForFunctionPointer<PushEvent>(NativeLibrary.GetExport(sdl, "SDL_PushEvent"));
            foreach (int type in new[] { 0x300, 0x301 })
            {
                byte[] e = new byte[56];
                BitConverter.GetBytes(type).CopyTo(e, 0);
                BitConverter.GetBytes(sdlKey).CopyTo(e, 20);
                push(e);
                yield return Until(() => Keyboard.GetState().IsKeyDown(key) == (type == 0x300), 60, key.ToString());
                yield return null;
            }
        }

        /// <summary>
        /// Real keyboard and mouse input, through the X server xvfb-run started.
        /// </summary>
        public static void Xdo(string args) => Process.Start("xdotool", args).WaitForExit();

        /// <summary>
        /// Reads a field the game keeps to itself.
        /// </summary>
        public static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        public static T Screen<T>() where T : GameScreen
        {
            return Screens == null ? null : Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        /// <summary>
        /// Waits until the condition holds, failing after the given number of frames.
        /// </summary>
        public static IEnumerable<object> Until(Func<bool> condition, int frames = 1200, string what = "condition")
        {
            for (int i = 0; !condition(); i++)
            {
                if (i > frames)
                    throw new TimeoutException("waited " + frames + " frames for " + what);
                yield return null;
            }
        }

        public static IEnumerable<object> Wait(int frames)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
        }

        /// <summary>
        /// Holds the buttons until the game has seen them for two frames, then lets go the same way
        /// (SDL hands the pad's state on once a loop, which may run several updates).
        /// </summary>
        public static IEnumerable<object> Press(Buttons buttons)
        {
            Pad.HeldButtons = buttons;
            foreach (object o in Until(() => GamePad.GetState(PlayerIndex.One).IsButtonDown(buttons), 60, "press")) yield return o;
            foreach (object o in Wait(2)) yield return o;
            Pad.HeldButtons = 0;
            foreach (object o in Until(() => GamePad.GetState(PlayerIndex.One).IsButtonUp(buttons), 60, "release")) yield return o;
            foreach (object o in Wait(2)) yield return o;
        }

        /// <summary>
        /// From start: once the intro has stopped, Start signs in and the next Start reaches the menu.
        /// </summary>
        public static IEnumerable<object> ToMainMenu()
        {
            while (Gamer.SignedInGamers.Count == 0)
                foreach (object o in Press(Buttons.Start)) yield return o;
            foreach (object o in Press(Buttons.Start)) yield return o;
            foreach (object o in Until(() => Screen<MainMenuScreen>() != null && Screen<LoadingScreen>() == null, 600, "main menu")) yield return o;
            foreach (object o in Wait(30)) yield return o;
        }
    }
}
