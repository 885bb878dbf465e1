/*
 * Defines a scene object that marks itself active in Init before running the base initialisation,
 * and otherwise updates exactly as its base SceneObject does.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RotorGame
{
    class Enemy : SceneObject
    {
        public Enemy()
        {
        }

        public override bool Init()
        {
            m_Active = true;
            return base.Init();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
