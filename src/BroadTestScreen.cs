/*
 * Interactive aiming test: each update the mouse position becomes the target, CalculateTrajectory
 * finds a launch angle from the fixed origin at a fixed speed and gravity, and TraceTrajectory
 * turns that angle into predicted points for Draw. Every 1.5 seconds Fire launches a projectile
 * from the origin along the current angle. Update then steps the projectile with the same fixed
 * 0.1 time step the trace uses, so the blue marker follows the red line.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    /// <summary>
    /// Test screen that plots a ballistic trajectory from a fixed origin
    /// towards the mouse and periodically fires a projectile along it.
    /// </summary>
    class BroadTestScreen : GameScreen
    {
        private Vector2 target;
        private Vector2 origin;
        /// <summary>
        /// Predicted positions, rebuilt by TraceTrajectory each update or cleared when no angle is
        /// found.
        /// </summary>
        private List<Vector2> trajectory;
        /// <summary>
        /// Launch angle in radians in screen space with Y pointing down, shared by the trace and
        /// Fire; 0 when CalculateTrajectory finds no solution.
        /// </summary>
        private float angle;

        /// <summary>
        /// Speeds and gravity are in pixels per time unit; Update and TraceTrajectory advance time
        /// in fixed 0.1 steps rather than by frame time.
        /// </summary>
        private float fireSpeed = 350f;
        private float gravity = 168f;
        private float firingTimer = 1.5f;

        /// <summary>
        /// Projectile state; all zero until the first Fire, so the blue square sits at the top-left
        /// corner until then.
        /// </summary>
        private Vector2 pPos;
        private Vector2 pVel;
        private Vector2 pAcc;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BroadTestScreen()
        {
            // Update and Draw do nothing until Init sets this.
            m_Initialized = false;
        }


        /// <summary>
        /// Initializes the screen.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_Initialized = true;
        }
        public override void LoadContent()
        {
            base.LoadContent();
            // Fixed launch point; both the projectile and the trace start here.
            origin = new Vector2(640, 360);

            target = new Vector2();

            trajectory = new List<Vector2>();

            pPos = Vector2.Zero;
            pVel = Vector2.Zero;
            pAcc = Vector2.Zero;
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        ///  Update the game
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!m_Initialized)
                return;

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            RotorGame.BloomComponent.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];

            target = InputHandler.MousePosition();
            angle = CalculateTrajectory(origin, target, fireSpeed, gravity, false);

            if (angle != 0)
                TraceTrajectory(angle);
            else
                trajectory.Clear();

            // Counts down frame time; on reaching zero Fire resets it to 1.5, so a shot goes out
            // every 1.5 seconds using whatever angle is current.
            if (firingTimer > 0)
            {
                firingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (firingTimer <= 0)
                    Fire();
            }

            // Trapezoidal step with dt 0.1: position moves by the average of the old and new
            // velocity, which is v*0.1 + a*0.005 per update.
            Vector2 prevVel = pVel;
            pVel += pAcc * 0.1f;

            pPos += (prevVel + pVel) * 0.5f * 0.1f;
        }

        /// <summary>
        /// Draws the test screen.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (!m_Initialized)
                return;

            base.Draw(spriteBatch, gameTime);

            PrimitiveLine line = new PrimitiveLine();

            line.Colour = Color.Red;

            spriteBatch.Begin();

            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(origin.X - 4), (int)(origin.Y - 4), 8, 8), Color.Green);
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(target.X - 4), (int)(target.Y - 4), 8, 8), Color.Red);
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle((int)(pPos.X - 4), (int)(pPos.Y - 4), 8, 8), Color.Blue);

            for (int i = 0; i < trajectory.Count; i++)
                line.AddVector(trajectory[i]);

            line.Render(spriteBatch);
            
            spriteBatch.End();
        }

        private void Fire()
        {
            firingTimer = 1.5f;

            pPos = origin;
            pVel = fireSpeed * new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
            pAcc = new Vector2(0, gravity);
        }
        
        private float CalculateTrajectory(Vector2 start, Vector2 end, float speed, float gravity, bool bUseHighArc)
        {
            double discriminant = 0;
            double sqrtDiscriminant = 0;
            double miscDenominator = 0;

            // Vector from start to target in pixels, with Y pointing down.
            Vector2 penTarget = end - start;

            float unitSizeMPS = 100;

            //convert measurements into proper scale for trajectory calculation
            float distanceToTargetM = penTarget.X / unitSizeMPS;
            float heightTargetM = penTarget.Y / unitSizeMPS;
            float fireSpeedMPS = speed / unitSizeMPS;
            // Dividing by 100 keeps intermediate powers small, and the factor cancels in the final
            // ratio, so the angle is unchanged. Negating gravity lets the Y-up launch-angle
            // formula give an angle directly in the Y-down screen frame.
            float accelerationGravityMPS2 = -gravity / unitSizeMPS;

            // A negative value means the target is out of reach at this speed, and the method
            // returns 0. Example: a target 100 px to the right at the same height gives x=1, y=0,
            // v=3.5, g=-1.68, so the value is 150.0625 - 2.8224 = 147.2401.
            discriminant = (System.Math.Pow(fireSpeedMPS, 4) - accelerationGravityMPS2 * (accelerationGravityMPS2 * System.Math.Pow(distanceToTargetM, 2) + 2 * heightTargetM * System.Math.Pow(fireSpeedMPS, 2)));
            if (discriminant >= 0.0) // prevents the square root of a negative number
            {
                // do the math now, since we will need it for both solutions
                sqrtDiscriminant = System.Math.Sqrt(discriminant);
                // This is zero when the target is straight above or below the origin; that case
                // also returns 0.
                miscDenominator = accelerationGravityMPS2 * distanceToTargetM;

                if (miscDenominator != 0.0)
                {
                    if (bUseHighArc)
                        miscDenominator = (System.Math.Pow(fireSpeedMPS, 2) + sqrtDiscriminant) / miscDenominator;
                    else
                        miscDenominator = (System.Math.Pow(fireSpeedMPS, 2) - sqrtDiscriminant) / miscDenominator;

                    // Continuing the example: (12.25 - 12.134) / -1.68 ≈ -0.069, and Atan gives
                    // about -0.069 rad, a slightly upward aim on screen.
                    miscDenominator = System.Math.Atan(miscDenominator);

                    // Atan only returns angles between -π/2 and π/2, which point right; adding π
                    // turns the aim left for targets behind the origin.
                    if(distanceToTargetM < 0)
                        miscDenominator += MathHelper.Pi;

                    return (float)miscDenominator;
                }
            }
            return 0;
        }

        private void TraceTrajectory(float angle)
        {
            trajectory.Clear();

            Vector2 currentPos = origin;
            Vector2 velocity = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * fireSpeed;
            // Adding half a step of gravity first makes each velocity*0.1 move equal v*0.1 +
            // a*0.005. This matches Update's trapezoidal step, so the traced points land on the
            // projectile's positions.
            velocity += new Vector2(0, gravity) * 0.1f * 0.5f;

            trajectory.Add(currentPos);

            // The origin plus 199 steps gives 200 points covering 20 time units.
            for (int i = 1; i < 200; i++)
            {
                currentPos += velocity * 0.1f;
                velocity += new Vector2(0, gravity) * 0.1f;

                trajectory.Add(currentPos);
            }
        }
    }
}
