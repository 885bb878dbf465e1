/*
 * A sell screen that draws four images, each in turn rising into view from the bottom edge and
 * sinking back, in front of a sky-blue fill and drifting clouds. That scene is rendered through
 * the game's bloom component, and then a text image is drawn over the bloomed result. Pressing A
 * unlocks the game for the controlling player and moves to the main menu through LoadingScreen.
 * Pressing B calls the OnExit delegate, so whoever assigned it decides what happens next.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
    class SellScreen : MenuScreen
    {
        ContentManager content;

        float m_Fade = 0.0f;
        float m_FadeSpeed = 1.0f;
        Texture2D sellScreen;

        Texture2D sell01, sell02, sell03, sell04;
        Texture2D sellText;

        Clouds clouds;
        float phase;

        public delegate void OnExitDelegate( );
        public OnExitDelegate OnExit;

        public SellScreen( ) : base( "SellScreen" )
        {
                
        }

        public override void LoadContent( )
        {
            base.LoadContent( );

            // A private ContentManager lets UnloadContent release this screen's textures without
            // touching the game's shared content.
            content = new ContentManager( ScreenManager.Game.Services, "Content" );

            sell01 = content.Load<Texture2D>( "Textures/sell_grass" );
            sell02 = content.Load<Texture2D>( "Textures/sell_cave" );
            sell03 = content.Load<Texture2D>( "Textures/sell_ice" );
            sell04 = content.Load<Texture2D>( "Textures/sell_forest" );

            sellText = content.Load<Texture2D>( "Textures/sell_text" );

            clouds = new Clouds( );
            // The cloud area height is set before Init, and the position is shifted 256 pixels
            // down only after loading.
            clouds.m_Area.Height = 200;
            clouds.Init( );
            clouds.Load( content );
            clouds.SceneManager = ScreenManager.SceneManager;
            clouds.Position += new Vector2( 0, 256 );

            // Reasserted in every Update, so this screen always renders with bloom preset 6
            // whatever the shared setting held before.
            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];
        }

        public override void UnloadContent( )
        {
            base.UnloadContent( );

            content.Unload( );
        }

        public override void Update( GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen )
        {
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

            // Grows at m_FadeSpeed per second and is clamped, so at speed 1.0 it reaches 1 after
            // one second.
            if( m_Fade < 1.0f )
            {
                m_Fade += (float)gameTime.ElapsedGameTime.TotalSeconds * m_FadeSpeed;
                m_Fade = Math.Min( 1.0f, m_Fade );
            }

            // One radian per second, so a full cycle of the four images takes about 2π, or 6.28
            // seconds.
            phase += (float)gameTime.ElapsedGameTime.TotalSeconds;
            phase = Globals.NormalizeAngle( phase );

            clouds.Update( gameTime );

            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];
        }

        public override void Draw( SpriteBatch spriteBatch, GameTime gameTime )
        {
            RotorGame.BloomComponent.BeginDraw( );

            // BackToFront draws higher layer depths first, so the sky fill at depth 1.0 stays
            // behind everything drawn in this batch.
            ScreenManager.SpriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend,
                                     SamplerState.PointWrap, DepthStencilState.Default,
                                     RasterizerState.CullCounterClockwise );

            ScreenManager.SpriteBatch.Draw( ScreenManager.BlankTexture, Globals.SCREEN_RECT, null,
                                     new Color( 54, 138, 187, 255 ), 0.0f, Vector2.Zero, SpriteEffects.None,
                                     1.0f );

            clouds.Draw( gameTime, spriteBatch );

            // The origin is the image's bottom centre, so y = 720 + h − sin·h puts its bottom edge
            // at 720 when sin is 1, and h or 2h lower when sin is 0 or −1.
            ScreenManager.SpriteBatch.Draw( sell01, new Vector2( 640, 720 + sell01.Height - (float)Math.Sin( phase ) * sell01.Height ),
                             null, Color.White, 0.0f, new Vector2( 640, sell01.Height ),
                             1.0f, SpriteEffects.None, 0.4f + ((phase > MathHelper.PiOver2) ? 0.3f : -0.3f) );

            // Each image is offset a quarter turn from the previous one; the depth becomes 0.7
            // (back) when the angle exceeds π/2 and 0.1 (front) otherwise. At phase 1.0, sell01
            // gets 0.1 and sell02 gets 0.7.
            ScreenManager.SpriteBatch.Draw( sell02, new Vector2( 640, 720 + sell02.Height - (float)Math.Sin( phase + MathHelper.PiOver2 ) * sell02.Height ),
                                 null, Color.White, 0.0f, new Vector2( 640, sell02.Height ),
                                 1.0f, SpriteEffects.None, 0.4f + (((phase + MathHelper.PiOver2) > MathHelper.PiOver2) ? 0.3f : -0.3f) );

            ScreenManager.SpriteBatch.Draw( sell03, new Vector2( 640, 720 + sell03.Height - (float)Math.Sin( phase + MathHelper.Pi ) * sell03.Height ),
                             null, Color.White, 0.0f, new Vector2( 640, sell03.Height ),
                             1.0f, SpriteEffects.None, 0.4f + (((phase + MathHelper.Pi) > MathHelper.PiOver2) ? 0.3f : -0.3f) );

            ScreenManager.SpriteBatch.Draw( sell04, new Vector2( 640, 720 + sell04.Height - (float)Math.Sin( phase + 3 * MathHelper.PiOver2 ) * sell04.Height ),
                             null, Color.White, 0.0f, new Vector2( 640, sell04.Height ),
                             1.0f, SpriteEffects.None, 0.4f + (((phase + 3 * MathHelper.PiOver2) > MathHelper.PiOver2) ? 0.3f : -0.3f) );

            ScreenManager.SpriteBatch.End( );

            RotorGame.BloomComponent.End( );
            

            // A second batch outside the bloom pass copies the bloomed frame to the screen and
            // lays sellText over it, so the text itself is not bloomed.
            this.ScreenManager.SpriteBatch.Begin( );

            ScreenManager.SpriteBatch.Draw( RotorGame.BloomComponent.finalTarget, Globals.SCREEN_RECT, Color.White );

            ScreenManager.SpriteBatch.Draw( sellText, new Vector2( 145, 200 ), null, Color.White, 0.0f, new Vector2( 0 ), 1.0f, SpriteEffects.None, 0.0f );

            ScreenManager.SpriteBatch.End( );
        }

        public override void HandleInput( GameTime gameTime )
        {
            // Ignores input once exiting has begun, so a press during the transition cannot
            // trigger a second load or exit.
            if( IsExiting )
                return;

            base.HandleInput( gameTime );

            PlayerIndex index;
            // LoadingScreen.Load exits every current screen, this one included, before
            // MainMenuScreen is added.
            if( InputHandler.IsNewButtonPress( Buttons.A, ControllingPlayer, out index ) )
            {
                Globals.UnlockGame( ControllingPlayer.Value );
                LoadingScreen.Load( ScreenManager, false, ControllingPlayer, new MainMenuScreen( ) );
            }
            else if( InputHandler.IsNewButtonPress( Buttons.B, ControllingPlayer, out index ) )
            {
                OnExit( );
            }
        }
    }
}
