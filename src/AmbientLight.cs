/*
 * A light type whose overrides do nothing: loading, drawing and icon drawing are empty, and
 * HandleIntersects returns false for every point, so it never registers a hit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    public class AmbientLight : Light
    {
        public AmbientLight()
        {
        }

        public override void Load(ContentManager content)
        {
            
        }
        public override void Draw(GraphicsDevice graphics)
        {
        }

        public override void DrawIcon(SpriteBatch spriteBatch)
        {
            
        }

        public override bool HandleIntersects(Vector2 p)
        {
            return false;
        }
    }
}
