/*
 * Loads the content the game names and checks it against the sizes and rules the code relies on,
 * then loads the first level into fresh scene and collision managers and compares what arrived
 * with what the level lists. Each test is an iterator script handed to Run from GameHarness. It
 * first waits until a SplashScreen is on the screen stack, and only then touches the game's
 * content manager or the level types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static RotorGame.Tests.GameHarness;

namespace RotorGame.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Space-separated asset names under Textures/. Each is loaded once and the result is
        /// discarded, so the check is only that every name loads; ContentManager.Load throws on a
        /// missing asset.
        /// </summary>
        const string Textures = "about aButton airMine ArtObjects/boulder ArtObjects/boulder2 ArtObjects/boulder2_blur " +
            "ArtObjects/boulder_blur ArtObjects/flat_ground ArtObjects/flat_ground_blur ArtObjects/piece ArtObjects/piece_blur " +
            "bButton blank button_base button_top chain continue door_lock door_panel exhaust explosion fireball gear gear_blur " +
            "gunBarrel gunBody lightIcon link01 link02 loading logo menuGradient mouseLeft mouseRight move panel_shadow " +
            "panel_shadow_flip panel_shadow_flip_invert panel_shadow_invert particle pause pause_gradient rotor scorch selector " +
            "sell_cave sell_forest sell_grass sell_ice sell_text shell shipBarrel shoot sky smoke smokeEffect spikes splode stars " +
            "steam tempship transparent tube turretBarrel turretBody vig voice1_sheet voice2_sheet";

        // Sprite sheets: frame width, height and the frames the code plays.
        const string Sheets = "splode 128 128 11,explosion 128 128 11,shell 32 32 2,shipBarrel 11 16 5,gunBarrel 11 16 5," +
            "turretBarrel 25 36 5,smokeEffect 64 64 9,panel_shadow 64 128 9,panel_shadow_flip 64 128 9," +
            "panel_shadow_invert 64 128 9,panel_shadow_flip_invert 64 128 9,voice1_sheet 564 343 3,voice2_sheet 564 343 3";

        [Fact]
        public void EveryNamedTextureAndFontLoads()
        {
            Run(Script());
            // A local iterator, so it can yield across frames while keeping its locals between
            // steps.
            IEnumerable<object> Script()
            {
                foreach (object o in Until(() => Screen<SplashScreen>() != null)) yield return o;
                ContentManager content = Pad.Game.Content;
                foreach (string name in Textures.Split(' '))
                    content.Load<Texture2D>("Textures/" + name);
                foreach (string[] sheet in Sheets.Split(',').Select(s => s.Split(' ')))
                {
                    // For each entry, fields 1 to 3 are parsed as the frame width, the frame
                    // height and the number of frames that must exist.
                    Texture2D t = content.Load<Texture2D>("Textures/" + sheet[0]);
                    int w = int.Parse(sheet[1]), h = int.Parse(sheet[2]);
                    // The texture must be a whole number of frames wide, and full frames across
                    // times full rows down must cover the frames needed. For splode at 128 by 128
                    // with 11 frames, a 512 by 384 sheet gives 4 × 3 = 12 ≥ 11 and passes, while a
                    // 600 wide sheet fails because 600 % 128 is 88.
                    Assert.True(t.Width % w == 0 && t.Width / w * (t.Height / h) >= int.Parse(sheet[3]), sheet[0]);
                }
                Texture2D blank = content.Load<Texture2D>("Textures/blank");
                // Sixteen slots cover exactly the 4 × 4 texture, so once the size check holds,
                // every pixel has been compared with white.
                Color[] px = new Color[16];
                blank.GetData(px);
                Assert.True(blank.Width == 4 && blank.Height == 4 && px.All(c => c == Color.White));
                // Characters 32 to 126 are the 95 printable ASCII characters, space included.
                string ascii = new string(Enumerable.Range(32, 95).Select(i => (char)i).ToArray());
                // Both spellings of the HUD font are loaded as separate asset names, so each must
                // resolve.
                foreach (string name in new[] { "menufont", "EndFont", "HUDFont", "HUDfont" })
                {
                    SpriteFont font = content.Load<SpriteFont>("Fonts/" + name);
                    // The result is discarded: the call only checks that every printable character
                    // can be measured, since SpriteFont throws on a character it lacks when it has
                    // no default character.
                    font.MeasureString(ascii);
                    // A space is about half a letter wide, not the one pixel of its empty bitmap.
                    Assert.True(font.MeasureString("a b").X - font.MeasureString("ab").X > font.MeasureString("n").X / 3, name + ": words run together");
                }
                // Wrapping measures the last word too.
                SpriteFont menu = content.Load<SpriteFont>("Fonts/menufont");
                // The width is that of "aaa bbb c", so the first line can hold "aaa bbb" but not
                // "aaa bbb ccc", and the last word wraps. The expected string keeps the separating
                // space at the start of the new line.
                Assert.Equal("aaa bbb\n ccc", Utils.SplitString("aaa bbb ccc", menu, 1, (int)menu.MeasureString("aaa bbb c").X));
            }
        }

        [Fact]
        public void Level01SyncsIntoSceneAndCollisions()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in Until(() => Screen<SplashScreen>() != null)) yield return o;
                // The scene and collision managers are made and initialised here, before Sync
                // receives them.
                SceneManager scene = new SceneManager(Pad.Game);
                scene.Init();
                CollisionManager collisions = new CollisionManager(Pad.Game);
                collisions.Init();
                List<HeightLimiter> limits = new List<HeightLimiter>();
                // LoadLevel reports success through its return value and hands the level out
                // through the out parameter.
                Assert.True(Globals.LoadLevel("Content/Levels/Level01.xml", out Level level));
                level.Sync(scene, collisions, limits);

                List<SceneObject> objects = scene.SceneObjects;
                foreach (Type t in new[] { typeof(GunTurret), typeof(GroundTurret), typeof(AirMine), typeof(Spikes), typeof(Exhaust),
                                           typeof(Gear), typeof(Door), typeof(Button), typeof(EnvSoundTrigger) })
                {
                    // Types are matched exactly, so subclasses are not counted. Each listed type
                    // must appear at least once, and exactly as often as in the level's own list.
                    int count = objects.Count(so => so.GetType() == t);
                    Assert.True(count > 0 && count == level.SceneObjects.Count(so => so.GetType() == t), t.Name);
                }
                // At least one Button must carry the door ID 99999.
                Assert.Contains(objects.OfType<Button>(), b => b.m_DoorID == 99999);
                // Checkpoints are sorted left to right by X. Only the first six are compared, and
                // they must be numbered 1 to 6 in that order; with fewer than six, Take returns a
                // shorter sequence and the equality fails.
                List<int> checkpoints = objects.OfType<Checkpoint>().OrderBy(c => c.Position.X).Select(c => c.checkpointIndex).ToList();
                Assert.Equal(Enumerable.Range(1, 6), checkpoints.Take(6));
                Assert.True(scene.Lights.Count == level.Lights.Count && scene.Lights.OfType<PointLight>().Any());
                // Sync fills the passed list, and Assert.Single requires exactly one height
                // limiter, which must sit at the origin.
                Assert.Equal(Vector2.Zero, Assert.Single(limits).Position);
                Assert.Equal(level.AmbientLight, scene.AmbientLight);
                // The expected count assumes one terrain collider for each segment between
                // neighbouring nodes: chains of 5 and 3 nodes give 4 + 2 = 6.
                int terrain = level.NodeChains.Sum(c => c.NodeList.Count - 1);
                Assert.True(terrain > 0);
                Assert.Equal(terrain, collisions.Colliders.Count(c => c.GroupID == CollisionGroup.TERRAIN));
                Assert.True(collisions.Colliders.Count > terrain, "objects' colliders registered");
            }
        }
    }
}
