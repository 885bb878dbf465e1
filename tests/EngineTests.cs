/*
 * Drives single parts of the game and checks what can be observed of them: input edges and player
 * filtering, an explosion's lifetime, draw paths, particles and doors, a polyline circle, the
 * bloom and blur passes, audio cross-fades, collision pairs, and spring and camera edge cases.
 * Most tests are iterator scripts handed to Run from GameHarness. They begin with NoScreens, so
 * the screen stack is empty and only the test reacts to input. Pad buttons and sticks are set
 * through Pad's HeldButtons and LeftStick, and keyboard and mouse events are sent with Xdo. The
 * remaining tests build their objects directly and call Update by hand with the fixed Frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BloomPostprocess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static RotorGame.Tests.GameHarness;

namespace RotorGame.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Zero total time and a 1/60 s step. Every hand-made Update or Draw call in these tests is
        /// given this same step.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        /// <summary>
        /// The started game with its screens taken away, so nothing but the test reacts to input.
        /// </summary>
        static IEnumerable<object> NoScreens()
        {
            foreach (object o in Until(() => Screen<SplashScreen>() != null)) yield return o;
            // Screen removal goes through the screen manager's own RemoveScreen for every screen
            // it reports.
            foreach (GameScreen s in Screens.GetScreens()) Screens.RemoveScreen(s);
            yield return null;
        }

        [Fact]
        public void InputNewPressesPlayerFilterSelectCancelAndWheel()
        {
            // The variable needs a value up front. It is written only inside lambdas and local
            // iterators, which the compiler does not count as definite assignment for the asserts
            // that follow.
            PlayerIndex p = PlayerIndex.Four;
            Run(Script());
            // Sets the pad's held buttons and waits through Until, with a limit of 30 and the
            // button's name as the label, until the rule holds. The buttons stay held when it
            // returns.
            IEnumerable<object> Hold(Buttons b, Func<bool> rule)
            {
                Pad.HeldButtons = b;
                foreach (object o in Until(rule, 30, b.ToString())) yield return o;
            }
            IEnumerable<object> Script()
            {
                foreach (object o in NoScreens()) yield return o;
                // With no controlling player, the loop in IsNewButtonPress searches pads from
                // index 0, and the press is expected from pad One.
                foreach (object o in Hold(Buttons.B, () => InputHandler.IsNewButtonPress(Buttons.B, null, out p))) yield return o;
                Assert.Equal(PlayerIndex.One, p);
                // Filtered to player Two, no pad matches, so the out value falls back to the
                // controlling player itself.
                Assert.False(InputHandler.IsNewButtonPress(Buttons.B, PlayerIndex.Two, out p));
                Assert.Equal(PlayerIndex.Two, p);
                // In the same frame B is still a new press, so cancel holds for player One. Select
                // stays false because nothing bound to it is pressed.
                Assert.True(InputHandler.IsMenuCancel(PlayerIndex.One, out p) && !InputHandler.IsMenuSelect(null, out p));
                yield return null;
                // After one more step B is still held, so the previous snapshot also shows it down
                // and no edge is seen.
                Assert.False(InputHandler.IsMenuCancel(null, out p), "held is no new press");
                foreach (Buttons b in new[] { Buttons.A, Buttons.Start, Buttons.Back, Buttons.DPadDown })
                {
                    // Each button is first released for six waits, so the previous snapshot shows
                    // it up and the next hold gives a fresh edge. Back must count as cancel,
                    // DPadDown as menu down, and A and Start as select.
                    Pad.HeldButtons = 0;
                    foreach (object o in Wait(6)) yield return o;
                    foreach (object o in Hold(b, () => b == Buttons.Back ? InputHandler.IsMenuCancel(null, out p)
                        : b == Buttons.DPadDown ? InputHandler.IsMenuDown(null) : InputHandler.IsMenuSelect(null, out p))) yield return o;
                }
                Pad.HeldButtons = 0;
                // Y of +1 is up in XNA's convention. IsMenuUp only sees it if the pad reports it
                // as LeftThumbstickUp.
                Pad.LeftStick = new Vector2(0, 1);
                foreach (object o in Until(() => InputHandler.IsMenuUp(PlayerIndex.One), 30, "stick up")) yield return o;
                Pad.LeftStick = Vector2.Zero;

                // Keyboard and mouse, through the X server xvfb-run started.
                Xdo("keydown Escape");
                // No pad presses B or Back, so the failed pad search sets the out value to the
                // controlling player, Three, and the Escape key then makes the cancel true.
                foreach (object o in Until(() => InputHandler.IsMenuCancel(PlayerIndex.Three, out p), 60, "Escape")) yield return o;
                Assert.Equal(PlayerIndex.Three, p);
                yield return null;
                // Held through one more step, Escape is down but no longer a new press.
                Assert.True(InputHandler.IsKeyDown(Keys.Escape) && !InputHandler.IsNewKeyPress(Keys.Escape));
                Xdo("keyup Escape mousemove 100 200 mousedown 1");
                // The click alone makes select true. Both key-or-button checks fail first, leaving
                // the out value at Two.
                foreach (object o in Until(() => InputHandler.IsMenuSelect(PlayerIndex.Two, out p), 60, "click")) yield return o;
                Assert.Equal(new Vector2(100, 200), InputHandler.MousePosition());
                yield return null;
                // One step later the button is still down, so IsLeftDown holds while IsLeftClick
                // does not.
                Assert.True(InputHandler.IsLeftDown() && !InputHandler.IsLeftClick());
                // X button 4 is one notch of the wheel turning up, which reads as a change of
                // +120.
                Xdo("mouseup 1 click 4");
                foreach (object o in Until(() => InputHandler.WheelDelta() != 0, 60, "wheel")) yield return o;
                Assert.Equal(120, InputHandler.WheelDelta());
                yield return null;
                // On the next snapshot the wheel value has not moved, so the delta is back to 0.
                Assert.Equal(0, InputHandler.WheelDelta());
            }
        }

        [Fact]
        public void ExplosionShowsWhilePlayingThenLeavesTheScene()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NoScreens()) yield return o;
                SceneManager scene = new SceneManager(Pad.Game);
                scene.Init();
                SpriteSheet sheet = new SpriteSheet("splode", 128, 128, null);
                // Eleven frames at 24 a second, set to stop when finished. Explosion.Update only
                // flags removal once the sheet reports Stopped.
                sheet.AddAnimation("explode", Enumerable.Range(0, 11).ToArray(), 24, OnFinishAnimation.Stop, true);
                PointLight light = new PointLight();
                // No collision manager and a force of 0, so Trigger pushes nothing.
                Explosion explosion = new Explosion(new Vector2(50), light, sheet, scene, null, 0);
                // The explosion is added to m_Explosions before Trigger is called. The loop below
                // counts updates until the scene no longer lists it.
                scene.m_Explosions.Add(explosion);
                explosion.Trigger();
                // Trigger made one host object carrying the sheet, and Single fails unless exactly
                // one scene object holds it.
                SceneObject host = scene.SceneObjects.Single(so => so.m_SpriteParts.Contains(sheet));
                Assert.Equal(new Vector2(50), host.Position);
                Assert.NotNull(sheet.m_Texture);
                Assert.Contains(light, scene.Lights);
                int updates = 0;
                // The loop is capped at 100 updates, so a sheet that never stops ends the loop and
                // then fails the range check.
                for (; scene.m_Explosions.Count > 0 && updates < 100; updates++)
                    scene.Update(Frame, true);
                // 11 frames at 24 a second, one a frame: about 33 updates at 60.
                Assert.InRange(updates, 30, 36);
                Assert.DoesNotContain(host, scene.SceneObjects);
                Assert.DoesNotContain(light, scene.Lights);
            }
        }

        [Fact]
        public void UnbloomedDrawCloudsParticlesAndAutoDoorHoldTheirRules()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NoScreens()) yield return o;
                SceneManager scene = new SceneManager(Pad.Game);
                scene.Init();
                SpriteBatch batch = ((RotorGame)Pad.Game).SpriteBatch;
                // Lit but without bloom, the scene ends up on the back buffer, not in the light map.
                scene.Draw(batch, Frame, true, true, false, false);
                // No render target is bound, which means the pass finished on the back buffer.
                Assert.Empty(Globals.GraphicsDevice.GetRenderTargets());
                // Drawing the clouds black keeps their own tints.
                Clouds clouds = new Clouds();
                clouds.Init();
                clouds.Load(scene.Content);
                clouds.SceneManager = scene;
                // ToArray copies the Color values before DrawBlack, so any tint it changes shows
                // up in the comparison.
                Color[] tints = clouds.m_SpriteParts.Select(p => p.m_Tint).ToArray();
                batch.Begin();
                clouds.DrawBlack(Frame, batch);
                batch.End();
                Assert.Equal(tints, clouds.m_SpriteParts.Select(p => p.m_Tint));

                // A spark shot up with a trail: the trail starts on the head at its own scale, and
                // the spark bounces where it was emitted, not at the top of its arc.
                SceneObject parent = new SceneObject { Position = new Vector2(400, 300) };
                parent.SceneManager = scene;
                Emitter emitter = new Emitter(new[] { "particle" }, false, 16, 16, true, parent);
                emitter.Load(scene.Content);
                emitter.NewType("spark", new int[0], false);
                emitter.SetMotion("spark", -MathHelper.PiOver2, 200, 1, 0, 0, 0, 0, 0, false);
                // Positive Y is down on screen, so this gravity pulls the spark back toward where
                // it started.
                emitter.SetGravity("spark", new Vector2(0, 10));
                emitter.Emit("spark", true);
                // Head and trail alike start at the parent's position.
                Assert.All(emitter.m_Particles, p => Assert.Equal(new Vector2(400, 300), p.position));
                Particle head = emitter.m_Particles[0], last = emitter.m_Particles[3];
                batch.Begin();
                emitter.Draw(parent, batch);
                batch.End();
                for (int i = 0; i < 60 && !head.hitGround; i++)
                {
                    emitter.Update(Frame);
                    if (i == 20)
                        Assert.Equal(0.25f, last.scale, 3);
                }
                Assert.True(head.hitGround);
                // A landing between 290 and 310 puts the bounce within 10 pixels of the emission
                // height of 300.
                Assert.InRange(head.position.Y, 290, 310);
                batch.Begin();
                // Drawn again with no parent while the particles are in flight.
                emitter.Draw(null, batch);
                batch.End();

                // An auto door's delay holds the locks shut instead of winding them backwards.
                Door door = new Door { m_Auto = true, m_Delay = 1 };
                door.Init();
                scene.AddSceneObject(door);
                // Ninety updates of 1/60 s cover 1.5 s. On every one of them, the first sprite
                // part's source width must stay within 0 to 73.
                for (int i = 0; i < 90; i++)
                {
                    scene.Update(Frame, true);
                    Assert.InRange(door.m_SpriteParts[0].m_Source.Width, 0, 73);
                }
            }
        }

        [Fact]
        public void CircleCloses()
        {
            PrimitiveLine line = new PrimitiveLine();
            // A stray point is added first, so the count below also shows that CreateCircle drops
            // the old points.
            line.AddVector(new Vector2(99));
            line.CreateCircle(10, 8);
            // The list is private and PrimitiveLine has no getter for it, so reflection reads it.
            var points = (List<Vector2>)typeof(PrimitiveLine).GetField("m_Vectors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(line);
            // Eight sides give nine points: i runs 0 to 8, and 8 % 8 brings the last point back to
            // angle 0, the same value as the first.
            Assert.Equal(9, points.Count);
            Assert.Equal(points[0], points[8]);
            Assert.All(points, v => Assert.Equal(10, v.Length(), 3));
        }

        /// <summary>
        /// Moves a colour toward its luminance grey: s = 0 gives the grey, 1 the colour, and above
        /// 1 pushes further from the grey. For (0.9, 0.6, 0.3) the grey is 0.27 + 0.354 + 0.033 =
        /// 0.657.
        /// </summary>
        static Vector3 Saturate(Vector3 c, float s) => Vector3.Lerp(new Vector3(Vector3.Dot(c, new Vector3(0.3f, 0.59f, 0.11f))), c, s);

        [Fact]
        public void BloomEndGivesTheFormulasAndPauseBlurSpreads()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NoScreens()) yield return o;
                BloomComponent bloom = RotorGame.BloomComponent;
                Assert.Same(BloomSettings.PresetSettings[6], bloom.Settings);
                Assert.InRange(bloom.Settings.BloomThreshold, 0, 0.95f);
                // These test values replace the game's preset only for this one pass, and the
                // preset is put back right after End.
                BloomSettings s = bloom.Settings = new BloomSettings(0.5f, 4, 1.5f, 0.8f, 0.5f, 1.5f);
                Vector3 scene = new Vector3(0.9f, 0.6f, 0.3f);
                bloom.BeginDraw();
                // The frame is a single flat colour, so the centre pixel, far from every edge, can
                // be checked against a per-pixel formula.
                Globals.GraphicsDevice.Clear(new Color(scene));
                bloom.End();
                bloom.Settings = BloomSettings.PresetSettings[6];
                Color[] px = new Color[1280 * 720];
                bloom.finalTarget.GetData(px);
                // With a threshold of 0.5, (0.9, 0.6, 0.3) becomes (0.8, 0.2, 0). Desaturated by
                // half toward its grey of 0.358 and scaled by 1.5, that gives a glow of about
                // (0.87, 0.42, 0.27).
                Vector3 glow = Saturate(Vector3.Clamp((scene - new Vector3(s.BloomThreshold)) / (1 - s.BloomThreshold), Vector3.Zero, Vector3.One), s.BloomSaturation) * s.BloomIntensity;
                // The base is pushed to 1.5 saturation, about (1.02, 0.57, 0.12), then scaled by
                // 0.8 and by one minus the glow. Adding the glow gives roughly (0.98, 0.68, 0.34).
                Vector3 expected = Saturate(scene, s.BaseSaturation) * s.BaseIntensity * (Vector3.One - Vector3.Clamp(glow, Vector3.Zero, Vector3.One)) + glow;
                // Row 360, column 640 is the centre of the 1280 by 720 target, and the 0.02
                // distance allows for 8-bit rounding.
                Assert.InRange(Vector3.Distance(px[360 * 1280 + 640].ToVector3(), expected), 0, 0.02f);

                // A white square on black: the blurred copy spreads it both ways.
                Globals.InitBlur(Globals.GraphicsDevice, Pad.Game.Content);
                SpriteBatch batch = ((RotorGame)Pad.Game).SpriteBatch;
                Globals.GraphicsDevice.Clear(Color.Black);
                batch.Begin();
                // A 20 by 20 white square centred on (640, 360).
                batch.Draw(Screens.BlankTexture, new Rectangle(630, 350, 20, 20), Color.White);
                batch.End();
                Globals.CreateBlurScreenTexture(batch).GetData(px);
                Func<int, int, byte> at = (x, y) => px[y * 1280 + x].R;
                // Blurring dims the centre but leaves it lit, between 20 and 200 out of 255.
                Assert.InRange(at(640, 360), 20, 200);
                // Pixels five past each edge of the square, across and down, must have picked up
                // some light.
                Assert.True(at(655, 360) > 0 && at(625, 360) > 0 && at(640, 375) > 0 && at(640, 345) > 0);
                // Pixels 50 above the square and 50 to its left stay black, so the spread is
                // bounded.
                Assert.Equal(0, at(640, 300) + at(580, 360));
            }
        }

        [Fact]
        public void MusicAndAmbientCrossFadeAndOneShotsEnd()
        {
            Run(Script());
            IEnumerable<object> Script()
            {
                foreach (object o in NoScreens()) yield return o;
                Audio.SetState(MusicState.MenuMusic);
                foreach (object o in Wait(90)) yield return o;
                Cue menu = Audio.MenuMusic;
                Audio.SetState(MusicState.LevelMusic);
                foreach (object o in Wait(30)) yield return o;
                // Thirty waits into the cross-fade both cues are still playing, each at a middle
                // volume between 0.3 and 0.7.
                Assert.True(menu.IsPlaying && Audio.LevelMusic.IsPlaying);
                Assert.InRange(menu.GetVariable("Volume"), 0.3f, 0.7f);
                Assert.InRange(Audio.LevelMusic.GetVariable("Volume"), 0.3f, 0.7f);
                foreach (object o in Until(() => !menu.IsPlaying, 60, "menu music faded out")) yield return o;
                Assert.True(Audio.LevelMusic.IsPlaying);

                // A trigger sets the ambient only while the player is inside its area.
                EnvSoundTrigger trigger = new EnvSoundTrigger { State = EnvState.Tech };
                trigger.Init();
                trigger.Area = new Rectangle(0, 0, 100, 100);
                // (150, 50) lies outside the 100 by 100 area at the origin, so no tech cue is
                // made.
                trigger.Player = new PlayerShip(PlayerIndex.One) { Position = new Vector2(150, 50) };
                trigger.Update(Frame);
                foreach (object o in Wait(3)) yield return o;
                Assert.Null(Audio.TechCue);
                // (50, 50) lies inside the area, so the next Update starts the tech ambient.
                trigger.Player.Position = new Vector2(50);
                trigger.Update(Frame);
                foreach (object o in Until(() => Audio.TechCue != null && Audio.TechCue.IsPlaying, 5, "tech ambient")) yield return o;
                foreach (object o in Wait(90)) yield return o;
                Cue tech = Audio.TechCue;
                // The cold ambient replaces tech, which must fade to a stop while the cold cue
                // plays.
                Audio.SetEnvState(EnvState.Cold);
                foreach (object o in Until(() => !tech.IsPlaying, 90, "tech ambient faded out")) yield return o;
                Assert.True(Audio.ColdCue.IsPlaying);

                Cue click = Audio.PlaySound("click_01", Vector2.Zero);
                Assert.True(click.IsPlaying);
                foreach (object o in Until(() => click.IsStopped, 120, "one-shot end")) yield return o;
            }
        }

        [Fact]
        public void CollisionsReachBothSidesAndOpposingPushesStayFinite()
        {
            CollisionManager manager = new CollisionManager(null) { Camera = new Camera(1280, 720) };
            manager.Init();
            // Every collider has radius 20 and sits on the x axis. Centres 30 apart overlap by 10,
            // so the ship touches both spikes and rock, while spikes and rock, 60 apart, do not
            // touch.
            CircleCollider Add(float x, CollisionGroup group, int tag)
            {
                CircleCollider c = new CircleCollider { Center = new Vector2(x, 0), Radius = 20, GroupID = group, Tag = tag };
                c.CalculateBroadPhaseAreas();
                manager.AddCollider(c);
                return c;
            }
            // The later collider is side A of the pair, so the ship, added first, gets the inverse.
            CircleCollider ship = Add(0, CollisionGroup.PLAYER, -1);
            CircleCollider spikes = Add(30, CollisionGroup.TERRAIN, 99);
            CircleCollider rock = Add(-30, CollisionGroup.TERRAIN, -1);
            manager.DoCollision();
            // The ship records the tag of the collider that hit it: 99 from the spikes, since the
            // rock's tag is -1.
            Assert.Equal(99, ship.LastCollisionTag);
            Assert.True(ship.IsCollidingWith(spikes.ColliderID) && spikes.IsCollidingWith(ship.ColliderID));
            // Squeezed between the two, the pushes cancel.
            Assert.False(float.IsNaN(ship.LastCollisionNormal.X));
            // A global force from a collider's own centre has no direction.
            manager.ApplyGlobalForce(rock.Center, 100);
            // The rock's stored normal must stay a number after a force applied from its own
            // centre.
            Assert.False(float.IsNaN(rock.LastCollisionNormal.X));
        }

        [Fact]
        public void SpringWithMassesAtOnePointAndCameraWithoutSpringHoldTheirPlace()
        {
            // Both masses start at the origin, so the spring has zero length. After one update the
            // end mass must still be at the origin.
            Spring spring = new Spring(10, 10, 10, 1) { StartNode = new Mass(), EndNode = new Mass() };
            spring.Update(Frame);
            Assert.Equal(Vector2.Zero, spring.EndNode.Position);
            // With the spring off the camera snaps to where SetPosition would put it.
            Camera camera = new Camera(1280, 720) { SpringLength = 0 };
            camera.SetTarget(new Vector2(300, 200));
            camera.Update(Frame);
            // The camera's position is the negated target: (300, 200) gives (-300, -200).
            Assert.Equal(new Vector2(-300, -200), camera.Position);
        }
    }
}
