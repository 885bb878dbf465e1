using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    class MenuEntry
    {
        string text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        Vector2 position;
        float scale = 1.0f;
        Color color;
        public Alignment alignment;
        float overrideWidth;
        float overrideHeight;

        // Public properties for encapsulation
        public string Text {
        	get { return text; }
        	set { text = value; }
        }
        
        public Vector2 Position {
        	get { return position; }
        	set { position = value; }
        }
        
        public float Scale {
        	get { return scale; }
        	set { scale = value; }
        }
        
        public Color Color {
        	get { return color; }
        	set { color = value; }
        }
        
        public float OverrideHeight {
        	get { return overrideHeight; }
        	set { overrideHeight = value; }
        }
        
        public float OverrideWidth {
        	get { return overrideWidth; }
        	set { overrideWidth = value; }
        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;


        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
            color = Color.White;
            alignment = Alignment.TopLeft;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // At 4 per second, a full fade between states takes 0.25 s.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(GameScreen screen, bool isSelected, GameTime gameTime)
        {
            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            //DRAW ALIGNMENT
            Vector2 origin = new Vector2(0, 0);
            // The alignment is used as the draw origin, so it picks which point of the text sits
            // at position. It always uses measured size, never the override values.
            switch (alignment) {
                case Alignment.TopLeft:
                    origin = new Vector2(0, 0);
                    break;
                case Alignment.TopCenter:
                    origin = new Vector2((float)GetWidth(screen,false) / 2f, 0);
                    break;
                case Alignment.TopRight:
                    origin = new Vector2((float)GetWidth(screen,false), 0);
                    break;
                case Alignment.MiddleLeft:
                    origin = new Vector2(0, (float)GetHeight(screen,false) / 2f);
                    break;
                case Alignment.MiddleCenter:
                    origin = new Vector2((float)GetWidth(screen,false) / 2f, (float)GetHeight(screen,false) / 2f);
                    break;
                case Alignment.MiddleRight:
                    origin = new Vector2((float)GetWidth(screen,false), (float)GetHeight(screen,false) / 2f);
                    break;
                case Alignment.BottomLeft:
                    origin = new Vector2(0, (float)GetHeight(screen,false));
                    break;
                case Alignment.BottomCenter:
                    origin = new Vector2((float)GetWidth(screen,false) / 2f, (float)GetHeight(screen,false));
                    break;
                case Alignment.BottomRight:
                    origin = new Vector2((float)GetWidth(screen,false), (float)GetHeight(screen,false));
                    break;
            }

            // Draw shadow
            spriteBatch.DrawString(font, text,
                position + new Vector2(0, 4), new Color(255-Color.R, 255-Color.G, 255-Color.B),
                0f, origin, scale, SpriteEffects.None, 0f);

            spriteBatch.DrawString(font, text,
                position, Color, 0f, origin, scale, SpriteEffects.None, 0f);
        }

        public virtual int GetHeight(GameScreen screen, bool useOverride)
        {
            // The override is used only when the caller asks for it and it is nonzero; zero means
            // none.
            if (overrideHeight != 0 && useOverride)
                return (int)overrideHeight;
            else
                return screen.ScreenManager.Font.LineSpacing;
        }

        public virtual int GetWidth(GameScreen screen, bool useOverride)
        {
            if (overrideWidth != 0 && useOverride)
                return (int)overrideWidth;
            else
                return (int)screen.ScreenManager.Font.MeasureString(Text).X;
        }
    }
}
