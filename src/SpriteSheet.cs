using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RotorGame
{
	/// <summary>
	/// Animated sprite texture
	/// </summary>
	public class SpriteSheet : SpritePart
	{
		#region Members

		private List<Animation>	    m_Animations;			//list of animations in the sprite sheet
		private int				    m_CurrentAnimation;		//current animation
		private int				    m_FrameWidth;			//width of one individual frame
		private int				    m_FrameHeight;			//height of one individual frame
        private bool                m_MotionBlur;           //motion blur effect?
        private float               m_MotionBlurFadeSpeed;  //speed at which motion blur fades away
        private List<float>         m_BlurAlpha;            //alpha level of each frame of the motion blur
        private List<Rectangle>     m_BlurFrames;           //source rects of each frame of the motion blur
	    private bool                m_KillWhenFinished;     // kill parent when animation is finished?

        public bool m_SourceXOverride;
        public bool m_SourceYOverride;
        public int m_SourceX;
        public int m_SourceY;
		#endregion

        #region Accessors

        public int TextureWidth		    { get { return m_Texture.Width; } }
        public int TextureHeight		{ get { return m_Texture.Height; } }
        public AnimationState CurrentState  { get { return m_Animations[m_CurrentAnimation].CurrentState; } }
        public Animation CurrentAnimation	{ get { return m_Animations[m_CurrentAnimation]; } }
        public bool MotionBlur              { get { return m_MotionBlur; } set { m_MotionBlur = value; } }
        public float MotionBlurFadeSpeed    { get { return m_MotionBlurFadeSpeed; } set { m_MotionBlurFadeSpeed = value; } }
        public bool KillWhenFinished        { get { return m_KillWhenFinished; } set { m_KillWhenFinished = value; } }
        #endregion

		#region Constructors

        /// <summary>
        /// Constructor for a sprite sheet
        /// </summary>
        /// <param name="textureName">Texture for the sheet</param>
        /// <param name="frameWidth">Width of each frame</param>
        /// <param name="frameHeight">Height of each frame</param>
        /// <param name="parent">Parent of this object in the scene's hierarchy</param>
		public SpriteSheet(string textureName, int frameWidth, int frameHeight, SceneObject parent)
            : base(textureName, parent)
		{
			//set current animation
			m_CurrentAnimation = -1;

			//create animation list
			m_Animations = new List<Animation>();

			//set frame width and height
			m_FrameWidth = frameWidth;
			m_FrameHeight = frameHeight;

            //set up frames for the motion blur
            m_BlurFrames = new List<Rectangle>();
            m_BlurAlpha = new List<float>();
            m_MotionBlur = false;
            m_MotionBlurFadeSpeed = 7.0f;

            m_KillWhenFinished = false;

			//set the current source frame to the first frame on the sprite sheet
			m_Source = new Rectangle(0, 0, m_FrameWidth, m_FrameHeight);
		}

        /// <summary>
        /// Constructor for a sprite sheet, for subclasses to use
        /// </summary>
        public SpriteSheet()
            : base("", null)
        {
            //set current animation
            m_CurrentAnimation = -1;
            //create animation list
            m_Animations = new List<Animation>();
            //set frame width and height
            m_FrameWidth = 0;
            m_FrameHeight = 0;
            //set up frames for the motion blur
            m_BlurFrames = new List<Rectangle>();
            m_BlurAlpha = new List<float>();
            m_MotionBlurFadeSpeed = 7.0f;

            m_KillWhenFinished = false;
        }
		#endregion

		#region Public Methods

		//uses the Game Time to update the spritesheet's animation
		public override void Update(GameTime gameTime)
		{
			// Index -1 means no animation is selected, and StopAnimation sets it back to -1. An
			// index past the end of the list is also skipped, so the frame never advances.
			if (m_CurrentAnimation > -1 && m_CurrentAnimation < m_Animations.Count)
			{
				// Read the frame index before the animation updates, so a frame change can be seen
				// below and only then does a new blur frame get added.
				int last = m_Animations[m_CurrentAnimation].CurrentFrameIndex;
				m_Animations[m_CurrentAnimation].Update(gameTime);
			
				//Kill if finished
				if(m_KillWhenFinished && m_Animations[m_CurrentAnimation].CurrentState == AnimationState.Stopped){
					// This only flags the parent for removal and does not remove it. Drawing and
					// blur fading carry on for the rest of this frame.
					m_Parent.ToBeRemoved = true;
				}

                //add a new motion blur frame if the animation has updated
                if (m_MotionBlur)
                {
                    //fade out old frames
                    for (int i = 0; i < m_BlurFrames.Count; i++)
                    {
                        // Alpha starts at 1 and drops by seconds times fade speed. With the
                        // default speed of 7 and a frame of 1/60 s, each step takes about 0.117
                        // off, so a blur frame lasts roughly 9 frames.
                        m_BlurAlpha[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds * m_MotionBlurFadeSpeed;
                        //remove faded out blur frames
                        if (m_BlurAlpha[i] <= 0)
                        {
                            // Both lists are removed at the same index so they stay parallel:
                            // entry i of m_BlurAlpha is the alpha of entry i of m_BlurFrames.
                            m_BlurFrames.RemoveAt(i);
                            m_BlurAlpha.RemoveAt(i);
                            // Step back so the element that moved into slot i after RemoveAt is
                            // not skipped.
                            i--;
                        }
                    }

                    // A new trail frame is only added when the displayed frame index has changed.
                    // A held frame adds nothing.
                    if (last != m_Animations[m_CurrentAnimation].CurrentFrameIndex)
					{
						//this algorithm will take a frame index and move to the appropriate element in the source rect
						int newSourceX = m_FrameWidth * m_Animations[m_CurrentAnimation].CurrentFrameOnSheet;
						int newSourceY = 0;
						// This wraps a linear frame position into rows of the sheet. For example,
						// with 64-wide frames, a 256-wide texture and sheet frame 5, x = 320
						// becomes y = 64 and x = 64. One pass is enough because x % width is
						// always below the width.
						while (newSourceX >= TextureWidth)
						{
							newSourceY += m_FrameHeight * (newSourceX / TextureWidth);
							newSourceX %= TextureWidth;
						}

						// This uses the raw sheet position. Unlike the main frame in Draw, the
						// source X and Y overrides are not applied to trail frames.
						Rectangle newBlurFrame = new Rectangle(newSourceX, newSourceY, m_FrameWidth, m_FrameHeight);

						//add a new motion blur frame at full alpha
						m_BlurFrames.Add(newBlurFrame);
						// The list of blur frames has no cap. Its length depends only on how fast
						// frames change compared with the fade speed.
						m_BlurAlpha.Add(1.0f);
					}
                }
			}
        }

		
        //draw the current source rectangle (frame) of the sheet (animation)

        public override void Draw(SceneObject parent, SpriteBatch spriteBatch)
        {
            // Draw needs a selected animation. A negative index would throw when m_Animations is
            // indexed below.
            if (!m_Visible) { return; }
            if (m_Texture == null) { return; }
            if (m_CurrentAnimation < 0) { return; }

            SpriteEffects sEffect = (m_FlipX ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | (m_FlipY ? SpriteEffects.FlipVertically : SpriteEffects.None); //Sprite effects;

            Vector2 SceneParallax = Vector2.Zero;
            //Provide Parallax unless this object opts out or it's absurd
            if (!parent.NoParallax)
            {
                // Parallax is skipped for layers between 0 and 0.1 inclusive. Only layers below 0
                // or above 0.1 get the camera offset.
                if (parent.Layer < 0 || parent.Layer > .1f)
                    SceneParallax = parent.SceneManager.Camera.GetParallaxOffset(parent.Position, parent.Layer);
            }


            //Source rectangle
            int newSourceX = m_FrameWidth * m_Animations[m_CurrentAnimation].CurrentFrameOnSheet;
            int newSourceY = 0;
            // White counts as "no own tint", so the parent's tint is used in its place.
            Color Tint = m_Tint == Color.White ? parent.Tint : m_Tint;

            // This uses the same row wrapping as in Update, so the trail frames and the live frame
            // come from the same sheet coordinates.
            while (newSourceX >= TextureWidth)
            {
                newSourceY += m_FrameHeight * (newSourceX / TextureWidth);
                newSourceX %= TextureWidth;
            }
            //the frame must be updated as it can be changed at runtime
            m_Source = new Rectangle(m_SourceXOverride ? (m_SourceX + newSourceX) : newSourceX, 
                m_SourceYOverride ? (m_SourceY + newSourceY) : newSourceY, m_Source.Width == m_FrameWidth ? m_FrameWidth : m_Source.Width, m_Source.Height == m_FrameHeight ? m_FrameHeight : m_Source.Height);

            //Layer
            float layerDepth = parent.Layer + m_LayerAdjust;
            // The layer is normalised from -1..1 to the 0..1 range SpriteBatch expects. For
            // example, a layer of -1 becomes 0, 0 becomes 0.5, and 1 becomes 1.
            if (parent.UseLayerAdjustment)
            {
                layerDepth += parent.LayerAdjustment;
            }
            //normalize layer depth to 0 - 1 range
			layerDepth = (layerDepth + 1) / 2;

            //Offset
            Vector2 fOffset = m_Offset;
            // The offset is rotated with the parent's angle. A zero offset has no direction, and
            // Normalize would produce NaN, so it is skipped.
            if (m_DynamicAngle && parent.Angle != 0)
            {
                if (m_Offset.X != 0 || m_Offset.Y != 0)
                {
                    // Unfortunately we need to recalculate the offset if the parent has changed its angle

                    if (parent.Angle != m_PreviousParentAngle)
                    {
                        m_PreviousParentAngle = parent.Angle;
                        float mag = m_Offset.Length();
                        Vector2 n = m_Offset;
                        n.Normalize();
                        // Rotate by adding the parent angle to the offset's own angle, keeping its
                        // length. For example, (10,0) rotated by π/2 becomes about (0,10).
                        float ang = (float)Math.Atan2(n.Y, n.X) + m_PreviousParentAngle;
                        fOffset = mag * new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));
                        //Cache
                        m_CachedAngleOffset = fOffset;
                    }
                    else
                        fOffset = m_CachedAngleOffset;
                }

            }
            //motion blur

            if (m_MotionBlur)
            {
                // Trail frames are drawn before the live frame, at the same position and depth.
                // Their colour is tint alpha times blur alpha, premultiplied across RGB.
                for(int i=0; i < m_BlurFrames.Count; i++){
                    spriteBatch.Draw(m_Texture,
                        parent.Position + fOffset + SceneParallax,
                        m_BlurFrames[i],
                        new Color(Tint.R, Tint.G, Tint.B) * ((Tint.A * m_BlurAlpha[i] / 255f)), parent.Angle + m_Angle, m_Origin,
                        parent.Scale * m_Scale, sEffect, layerDepth);
                }
            }

            spriteBatch.Draw(m_Texture,
                parent.Position + fOffset + SceneParallax,
                m_Source,
                new Color(Tint.R, Tint.G, Tint.B) * (Tint.A/255f), parent.Angle + m_Angle, m_Origin,
                parent.Scale * m_Scale, sEffect, layerDepth);

        }
		//add an animation to this sprite sheet
		public void AddAnimation(string name, int[] frames, int framesPerSecond, OnFinishAnimation finishAction, bool overwrite)
		{
			//create an animation
			Animation anim = new Animation(name, frames, framesPerSecond, finishAction);

			//see if the animation already exists
			for (int i = 0; i < m_Animations.Count; i++)
			{
				// Names are treated as unique. A duplicate is either replaced or the new animation
				// is dropped.
				if (m_Animations[i].Name == name)
				{
					if (overwrite)
					{
						//remove the old one if we're overwriting
						m_Animations.RemoveAt(i);
						// The replacement is appended at the end, not put back at i, so the
						// indices of later animations shift; a current one among them is followed.
						if (m_CurrentAnimation > i)
							m_CurrentAnimation--;
						break;
					}
					else
					{
						//don't add the animation if it is already there
						return;
					}
				}
			}

			//finally, add the newly created animation
			m_Animations.Add(anim);
		}

		//play a specific animation. Reset the animation timer, and the animation itself if restart is set to true
		//alternatively, if restart is set to false, the animation will resume from where it left off
		public void PlayAnimation(string name, bool restart)
		{
			// An unknown name leaves the current animation and its state unchanged.
			for (int i = 0; i < m_Animations.Count; i++)
			{
				if (m_Animations[i].Name == name)
				{
                    // Without restart, only the state changes, and the animation resumes from its
                    // stored frame.
                    if (restart)
                    {
                        m_Animations[i].ResetTimer();
                        m_Animations[i].CurrentFrameIndex = 0; //reset frame to first on restart - otherwise frame will be 
                        //left to whatever state it was just after animation was last played and then stopped.
                    }

                    m_Animations[i].CurrentState = AnimationState.Playing;
					m_CurrentAnimation = i;
					return;
				}
			}
		}
		//stop a specific animation
		public void StopAnimation(string name)
		{
			// Stopping by name clears the current selection even if a different animation was
			// playing. Draw then renders nothing.
			for (int i = 0; i < m_Animations.Count; i++)
			{
				if (m_Animations[i].Name == name)
				{
					m_Animations[i].CurrentState = AnimationState.Stopped;
					m_CurrentAnimation = -1;
					return;
				}
			}
		}
		//plays an an animation in reverse
		public void RewindAnimation(string name)
		{
			// Rewinding does not reset the timer or the frame. It plays backwards from wherever
			// the animation currently is.
			for (int i = 0; i < m_Animations.Count; i++)
			{
				if (m_Animations[i].Name == name)
				{
					m_Animations[i].CurrentState = AnimationState.Rewinding;
					m_CurrentAnimation = i;
					return;
				}
			}
		}

		#endregion
	}
}
