using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static RotorGame.Tests.GameHarness;

namespace RotorGame.Tests
{
    public class GameplayTests
    {
        static GameplayScreen Play => Screen<GameplayScreen>();
        static PlayerShip Ship => (PlayerShip)Field<object>(Play, "playerShip");
        static List<SceneObject> Objects => Screens.SceneManager.SceneObjects;
        static T One<T>() => Objects.OfType<T>().First();

        /// <summary>From a clean save to the level, through the main menu's New Game.</summary>
        static IEnumerable<object> NewGame()
        {
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
            foreach (object o in ToMainMenu()) yield return o;
            foreach (object o in Press(Buttons.A)) yield return o;
            foreach (object o in Until(() => Play != null && Screen<LoadingScreen>() == null, 900, "level")) yield return o;
        }

        /// <summary>Waits out the launch, then dismisses both voice panels with A.</summary>
        static IEnumerable<object> TakeControl()
        {
            foreach (string voice in new[] { "m_Voice1Sheet", "m_Voice2Sheet" })
            {
                foreach (object o in Until(() => ((SpriteSheet)Field<object>(Play, voice)).m_Tint.A == 255, 900, voice)) yield return o;
                foreach (object o in Press(Buttons.A)) yield return o;
            }
            foreach (object o in Until(() => Ship.UnderPlayerControl, 60, "control")) yield return o;
        }

        /// <summary>Puts the ship at rest at (x, y); the camera follows it there in about a second.</summary>
        static void Place(float x, float y)
        {
            Ship.Position = new Vector2(x, y);
            Ship.Velocity = Vector2.Zero;
        }

        static bool Alive(object enemy) => (bool)Field<object>(enemy, "m_Alive");

        [Fact]
        public void LevelLoadsShipLaunchesAndTutorialPromptsFollow()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NewGame()) yield return o;
                // Job 12: the level's terrain, objects, light and the player are in the scene.
                CollisionManager collisions = (CollisionManager)Field<object>(Play, "m_CollisionManager");
                Assert.Equal(45, collisions.Colliders.Count(c => c.GroupID == CollisionGroup.TERRAIN));
                Assert.Equal(7, Objects.OfType<Checkpoint>().Count());
                Assert.Single(Objects.OfType<Door>());
                Assert.Contains(Screens.SceneManager.Lights, l => l is PointLight && ((PointLight)l).Radius == 512);
                Assert.Contains(Ship, Objects);
                // The tube drops in with the ship hidden, then slides it out above itself.
                Assert.False(Ship.Visible);
                Assert.False(Ship.UnderPlayerControl);
                // Job 18: voice 1 takes the control the launch handed over.
                foreach (object o in Until(() => (bool)Field<object>(Play, "m_Voice1On"), 900, "voice 1")) yield return o;
                Assert.True(Ship.Visible);
                Assert.InRange(Vector2.Distance(Ship.Position, One<PlayerStart>().Position - new Vector2(0, 128)), 0, 3);
                Assert.False(Ship.UnderPlayerControl);
                foreach (object o in Until(() => ((SpriteSheet)Field<object>(Play, "m_Voice1Sheet")).m_Tint.A == 255)) yield return o;
                foreach (object o in Press(Buttons.A)) yield return o;
                Assert.True((bool)Field<object>(Play, "m_Voice2On"));
                Assert.False(Ship.UnderPlayerControl);
                foreach (object o in Until(() => ((SpriteSheet)Field<object>(Play, "m_Voice2Sheet")).m_Tint.A == 255)) yield return o;
                foreach (object o in Press(Buttons.A)) yield return o;
                Assert.True(Ship.UnderPlayerControl);
                Assert.True((bool)Field<object>(Play, "m_MoveInstructions"));
                Assert.False((bool)Field<object>(Play, "m_ShootInstructions"));
                // Job 13 (flying): the left stick flies the ship right; +512 swaps the prompts, +1280 ends them.
                float start = Ship.Position.X;
                Pad.LeftStick = new Vector2(1, 0);
                foreach (object o in Until(() => Ship.Position.X > start + 520, 600, "+512")) yield return o;
                Assert.False((bool)Field<object>(Play, "m_MoveInstructions"));
                Assert.True((bool)Field<object>(Play, "m_ShootInstructions"));
                foreach (object o in Until(() => Ship.Position.X > start + 1290, 600, "+1280")) yield return o;
                Pad.LeftStick = Vector2.Zero;
                Assert.False((bool)Field<object>(Play, "m_ShootInstructions"));
                Assert.True((bool)Field<object>(Play, "m_ShootInstructionsDone"));
            }
        }

        [Fact]
        public void DebugViewScreenshotAndWheelZoom()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NewGame()) yield return o;
                foreach (object o in Wait(30)) yield return o;
                int[] white = new int[2];
                for (int i = 0; i < 2; i++)
                {
                    // F1 toggles the collider view (on, then off); P writes the screen as a PNG.
                    foreach (object o in Key(Keys.F1, 0x4000003A)) yield return o;
                    foreach (object o in Wait(3)) yield return o;
                    string[] before = Directory.GetFiles(".", "screenshot_*.png");
                    foreach (object o in Key(Keys.P, 'p')) yield return o;
                    string shot = Directory.GetFiles(".", "screenshot_*.png").Except(before).Single();
                    using (Texture2D png = Texture2D.FromFile(Pad.Game.GraphicsDevice, shot))
                    {
                        Assert.Equal(1280, png.Width);
                        Color[] pixels = new Color[png.Width * png.Height];
                        png.GetData(pixels);
                        // Columns white from y 200 to 560: the collider view's broad-phase grid lines.
                        white[i] = Enumerable.Range(0, 1280).Count(x => Enumerable.Range(200, 360).All(y => pixels[y * 1280 + x] == Color.White));
                    }
                    File.Delete(shot);
                }
                Assert.True(white[0] >= 4, "grid lines: " + white[0]);
                Assert.Equal(0, white[1]);
                // The wheel zooms the camera by 0.12 a notch.
                float zoom = Screens.SceneManager.Camera.Zoom;
                Xdo("click 4");
                foreach (object o in Until(() => Screens.SceneManager.Camera.Zoom != zoom, 60, "zoom")) yield return o;
                Assert.Equal(zoom + 0.12f, Screens.SceneManager.Camera.Zoom, 3);
            }
        }

        [Fact]
        public void ShotsHitTerrainWithExplosionAndScorchAlsoInASecondGame()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NewGame()) yield return o;
                for (int game = 1; game <= 2; game++)
                {
                    foreach (object o in TakeControl()) yield return o;
                    // Job 13: the right stick aims down and fires; a shot into the ground explodes and scorches it.
                    // Each game starts at pool slot 0, so the second game's first mark is one the first game used.
                    typeof(Projectile).GetField("decalPoolIterator", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
                    Pad.RightStick = new Vector2(0, -1);
                    foreach (object o in Until(() => Screens.SceneManager.m_Projectiles.Count > 0, 30, "shot")) yield return o;
                    foreach (object o in Until(() => Screens.SceneManager.m_Explosions.Count > 0, 120, "explosion")) yield return o;
                    foreach (object o in Wait(2)) yield return o;
                    Assert.True(Objects.Contains(Projectile.decalPool[0]) && Projectile.decalPool[0].m_ActiveDecal, "scorch in game " + game);
                    Pad.RightStick = Vector2.Zero;
                    if (game == 2)
                        break;
                    // Issue 7 item 5: quit through the pause menu and start a second game.
                    foreach (Buttons b in new[] { Buttons.Start, Buttons.DPadDown, Buttons.DPadDown, Buttons.A, Buttons.A })
                        foreach (object o in Press(b)) yield return o;
                    foreach (object o in Until(() => Play == null && Screen<MainMenuScreen>() != null && Screen<LoadingScreen>() == null, 600, "menu")) yield return o;
                    foreach (object o in Wait(30)) yield return o;
                    foreach (object o in Press(Buttons.A)) yield return o;
                    foreach (object o in Until(() => Play != null && Screen<LoadingScreen>() == null, 900, "level")) yield return o;
                }
            }
        }

        [Fact]
        public void CheckpointIsRecordedAndShipRespawnsThereAfterAirMineKillsIt()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NewGame()) yield return o;
                foreach (object o in TakeControl()) yield return o;
                // Job 16: inside checkpoint 1's area the ship records it as respawn point and save.
                Place(1700, -100);
                foreach (object o in Wait(5)) yield return o;
                Assert.Equal(new Vector2(1800, -200), Ship.LastCheckpoint);
                Assert.Equal(1, Globals.CurrentSave.checkpoint);
                // Job 17 (and job 14, AirMine): flying into the mine blows up both.
                Place(5800, -400);
                foreach (object o in Wait(90)) yield return o;
                AirMine mine = One<AirMine>();
                Ship.Position = mine.Position;
                foreach (object o in Until(() => !Ship.Alive, 60, "ship breaks up")) yield return o;
                Assert.False(Alive(mine));
                // "continue" is drawn with its A button pulsing.
                foreach (object o in Until(() => (float)Field<object>(Play, "m_Sine") != 0, 60, "continue")) yield return o;
                foreach (object o in Press(Buttons.A)) yield return o;
                Assert.True(Ship.Alive);
                Assert.NotEmpty(Objects.OfType<Spawner>());
                foreach (object o in Until(() => !Objects.OfType<Spawner>().Any(), 300, "spawner done")) yield return o;
                Assert.True(Ship.UnderPlayerControl);
                Assert.InRange(Vector2.Distance(Ship.Position, new Vector2(1800, -200)), 0, 20);
            }
        }

        [Fact]
        public void EnemiesAndHazardsActOnTheShipAndCanBeDestroyed()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NewGame()) yield return o;
                foreach (object o in TakeControl()) yield return o;
                // GroundTurret lobs shells at the ship and falls to shots from straight above.
                GroundTurret ground = One<GroundTurret>();
                bool shelled = false;
                Pad.RightStick = new Vector2(0, -1);
                Place(3300, -100);
                foreach (object o in Until(() => (shelled |= Screens.SceneManager.m_Projectiles.Any(p => p.Damage == 35)) && !Alive(ground), 300, "ground turret")) yield return o;
                // GunTurret shoots the ship from below, and falls to shots from just outside its arc.
                GunTurret gun = One<GunTurret>();
                Pad.RightStick = Vector2.Zero;
                Place(2700, -150);
                foreach (object o in Until(() => (float)Field<object>(Ship, "m_Health") < 100, 300, "gun turret hit")) yield return o;
                Place(2556, 44);
                Pad.RightStick = new Vector2(1, -0.1f);
                foreach (object o in Until(() => !Alive(gun), 300, "gun turret")) yield return o;
                Pad.RightStick = Vector2.Zero;
                // Exhaust blows the ship upward.
                Place(4800, 0);
                foreach (object o in Until(() => Ship.Velocity.Y < -200, 400, "exhaust")) yield return o;
                // Gear spins while in view (drawn with parallax, it is in view from about x 6300 on).
                Place(6900, -100);
                foreach (object o in Wait(60)) yield return o;
                float angle = One<Gear>().m_SpriteParts[0].m_Angle;
                foreach (object o in Wait(10)) yield return o;
                Assert.NotEqual(angle, One<Gear>().m_SpriteParts[0].m_Angle);
                // Issue 7 item 2: AirMine shot enough times is destroyed.
                AirMine mine = One<AirMine>();
                Place(mine.Position.X, mine.Position.Y - 200);
                Pad.RightStick = new Vector2(0, -1);
                foreach (object o in Until(() => !Alive(mine), 300, "air mine")) yield return o;
                Pad.RightStick = Vector2.Zero;
                Assert.True(Ship.Alive);
                // Spikes break the ship up.
                Place(4330, 150);
                foreach (object o in Until(() => !Ship.Alive, 200, "spikes")) yield return o;
            }
        }

        [Fact]
        public void HeightLimitDoorSwitchAndBigButtonEnding()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                // A trial ends at checkpoint 6, before the big button: the ending is the full game's.
                Guide.Purchased = true;
                foreach (object o in NewGame()) yield return o;
                foreach (object o in TakeControl()) yield return o;
                // Job 19: above the limiter line (y -450) the ship is pushed back down.
                Place(1000, -550);
                foreach (object o in Until(() => Ship.Position.Y > -450, 120, "knocked down")) yield return o;
                // A limiter's nodes are relative to its Position and its line is interpolated by
                // horizontal gap; one with no nodes lets the ship be.
                new HeightLimiter().CheckPlayer(Ship);
                HeightLimiter slope = new HeightLimiter { Position = new Vector2(0, 100) };
                slope.AddNode(new Vector2(0, -450));
                slope.AddNode(new Vector2(2000, -1450));
                Place(1000, -870);
                float pushed = Ship.Acceleration.Y + 1600;
                slope.CheckPlayer(Ship);
                Place(1000, -830);
                slope.CheckPlayer(Ship);
                Assert.Equal(pushed, Ship.Acceleration.Y);
                // Job 15: landing on the switch opens door 1.
                Door door = One<Door>();
                Assert.Equal(DoorState.Closed, Field<object>(door, "m_CurrentState"));
                Place(6700, 100);
                Pad.LeftStick = new Vector2(0, -1);
                foreach (object o in Until(() => DoorState.Open.Equals(Field<object>(door, "m_CurrentState")), 300, "door open")) yield return o;
                // Job 23: the big button starts the ending, then the end screen, then the main menu.
                Place(9200, 100);
                foreach (object o in Until(() => Globals.BIG_BUTTON_HIT, 120, "big button")) yield return o;
                Pad.LeftStick = Vector2.Zero;
                foreach (object o in Until(() => Screen<EndSequenceScreen>() != null, 900, "end screen")) yield return o;
                Assert.Equal(0, Globals.CurrentSave.checkpoint);
                // Job 27 on the end screen: once the slow zoom-out begins, three wheel notches down
                // take 12% off the zoom each (and shorten the wait).
                foreach (object o in Until(() => Screens.SceneManager.Camera.Zoom < 0.95f, 900, "zoom-out")) yield return o;
                float zoom = Screens.SceneManager.Camera.Zoom;
                Xdo("click --repeat 3 5");
                foreach (object o in Until(() => Screens.SceneManager.Camera.Zoom < zoom * 0.7f, 60, "zoom")) yield return o;
                // The menu is asked for once, not again on each frame of the two-second fade.
                foreach (object o in Until(() => Screen<LoadingScreen>() != null, 1800, "loading")) yield return o;
                LoadingScreen loading = Screen<LoadingScreen>();
                foreach (object o in Wait(5)) yield return o;
                Assert.Same(loading, Screen<LoadingScreen>());
                foreach (object o in Until(() => Screen<MainMenuScreen>() != null && Screen<LoadingScreen>() == null, 1800, "menu")) yield return o;
                Assert.Null(Screen<EndSequenceScreen>());
            }
        }
    }
}
