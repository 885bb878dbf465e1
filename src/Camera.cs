/*
 * Tracks a 2D view that follows a target point through a damped spring, eases its zoom and angle
 * toward targets, adds a fading random shake, and rebuilds a view matrix from all of it in Update.
 * Position holds the negated world point shown at the screen centre, while the target is stored
 * offset by minus half the screen, so the two match once m_HalfScreen is added to Position. Move,
 * SetTarget, Shake and the setters only change state; Update must run each frame for any of it to
 * reach ViewMatrix, which InFrustum and ScreenToWorld then read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RotorGame
{
    // We need a custom camera class to scale our view
    public class Camera
    {
        // Screen properties
        private int             m_ScreenWidth;
        private int             m_ScreenHeight;
        private Vector2         m_ScreenDimensions;
        /// <summary>
        /// Minus half the screen size, e.g. (-640, -360) for a 1280 by 720 screen; adding it to
        /// m_Position gives a point in the same frame as m_TargetPosition.
        /// </summary>
        private Vector2         m_HalfScreen;

	    // Global camera data
	    private Vector2			m_Velocity;
	    private Vector2			m_Position;		// Camera position
	    /// <summary>
	    /// Negated world target minus half the screen, as written by SetTarget, SetPosition and
	    /// Init and shifted by Move.
	    /// </summary>
	    private Vector2			m_TargetPosition;
        private float           m_Angle;
        private float           m_AngularVelocity;
        private float           m_TargetAngle;

        // Camera effect settings
        bool                    m_xParallax;
        bool                    m_yParallax;
        float                   m_ParallaxScale;
        float                   m_SpringStrength;
        float                   m_SpringLength;
        float                   m_Zoom;
        /// <summary>
        /// Weight the current zoom keeps on each update; 0.99 closes 1% of the gap to the target
        /// zoom per update.
        /// </summary>
        float                   m_ZoomLerp;
        float                   m_TargetZoom;

	    Matrix				    m_ViewMatrix;

        // Camera shaking effects
        float                   m_ShakeTimer;
        /// <summary>
        /// Length of the current shake; m_ShakeTimer counts down from it, and their ratio fades the
        /// shake toward zero.
        /// </summary>
        float                   m_ShakeTime;
        float                   m_ShakeMagnitude;
        Vector2                 m_ShakeOffset;

        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Vector2 Velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float Zoom
        {
            get { return m_Zoom; }
            set { m_Zoom = value; }
        }

        public float ZoomLerp
        {
            get { return m_ZoomLerp; }
            set { m_ZoomLerp = value; }
        }

        public Matrix ViewMatrix
        {
            get { return m_ViewMatrix; }
            set { m_ViewMatrix = value; }
        }

        public bool XParallax
        {
            get { return m_xParallax; }
            set { m_xParallax = value; }
        }

        public bool YParallax
        {
            get { return m_yParallax; }
            set { m_yParallax = value; }
        }

        public float ParallaxScale
        {
            get { return m_ParallaxScale; }
            set { m_ParallaxScale = value; }
        }

        public float SpringStrength
        {
            get { return m_SpringStrength; }
            set { m_SpringStrength = value; }
        }

        public float SpringLength
        {
            get { return m_SpringLength; }
            set { m_SpringLength = value; }
        }

        public float AngularVelocity
        {
            get { return m_AngularVelocity; }
            set {
                m_AngularVelocity = value; }
        }

        public float Angle
        {
            get { return m_Angle; }
            set { 
                m_Angle = value; 
            }
        }

        public Camera(int screenWidth, int screenHeight)
        {
            m_ScreenWidth = screenWidth;
            m_ScreenHeight = screenHeight;

            m_ScreenDimensions = new Vector2(m_ScreenWidth, m_ScreenHeight);
            m_HalfScreen = m_ScreenDimensions *  -0.5f;
            Init();
        }

        public void	Init()
        {
            m_Velocity = Vector2.Zero;
            m_Position = Vector2.Zero;
            // With Position at zero, this target makes the spring distance zero, so the camera
            // starts at rest.
            m_TargetPosition = m_Position + new Vector2(-m_ScreenWidth/2f, -m_ScreenHeight/2f);
            m_Angle = 0.0f;
            m_AngularVelocity = 0.0f;
            m_TargetAngle = 0.0f;
            m_SpringStrength = 0.010f;
            m_SpringLength = 64.0f;
            m_Zoom = 1.0f;
            m_ZoomLerp = 0.99f;
            m_TargetZoom = 1.0f;
            m_ParallaxScale = 0.3f;
            m_xParallax = false;
            m_yParallax = false;
            m_ViewMatrix = Matrix.Identity;
        }

        public void Update(GameTime gameTime)
        {
            if (m_ShakeTimer > 0.0f)
            {
                m_ShakeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // The random offset is scaled by the remaining fraction of the shake, so a shake
                // of magnitude 10 over 0.5 s reaches at most 5 units per axis when 0.25 s remain.
                m_ShakeOffset.X = Globals.RandFloatRange(-1.0f, 1.0f) * m_ShakeMagnitude * (m_ShakeTimer / m_ShakeTime);
                m_ShakeOffset.Y = Globals.RandFloatRange(-1.0f, 1.0f) * m_ShakeMagnitude * (m_ShakeTimer / m_ShakeTime);
            }
            else
            { 
                m_ShakeOffset = Vector2.Zero;
            }
            // A spring length of zero turns the spring off: velocity is cleared and the camera
            // jumps to its target every frame, so Position + m_HalfScreen equals m_TargetPosition.
            if (m_SpringLength != 0.0f)
            {
                float distance = Vector2.Distance(m_Position + m_HalfScreen, m_TargetPosition);

                if (distance != 0.0f)
                {
                    // The spring pulls only once the gap exceeds its length scaled by zoom; inside
                    // that slack the camera coasts and slows by friction. With length 64, zoom 1,
                    // strength 0.01 and a gap of 100, the stretch is 36 and 0.36 is added to
                    // velocity toward the target.
                    if (distance > m_SpringLength * m_Zoom)
                    {
                        distance = distance - m_SpringLength * m_Zoom;
                        float springforce = -m_SpringStrength * m_Zoom * distance;

                        Vector2 dir = (m_Position + m_HalfScreen) - m_TargetPosition;
                        dir.Normalize();

                        m_Velocity += dir * springforce;
                    }
                }

                // Clears a NaN velocity component before it is added to Position, where it would
                // otherwise stay.
                if (float.IsNaN(m_Velocity.X))
                    m_Velocity.X = 0.0f;

                if (float.IsNaN(m_Velocity.Y))
                    m_Velocity.Y = 0.0f;

                m_Position += m_Velocity;

                // Velocity keeps 90% per update, so spring motion is counted per frame and not
                // scaled by elapsed time.
                float friction = 0.90f;
                m_Velocity *= friction;
            }
            else
            {
                m_Velocity = Vector2.Zero;
                m_Position = m_TargetPosition - m_HalfScreen;
            }

            m_Zoom = MathHelper.Lerp(m_TargetZoom, m_Zoom, m_ZoomLerp);

            // A nonzero angular velocity spins the camera freely and overrides the target angle;
            // only when it is zero does the angle step toward m_TargetAngle by 0.0005 radians per
            // update, clamped so it never overshoots.
            if (m_AngularVelocity != 0.0f)
            {
                m_Angle += m_AngularVelocity;
            }
            else if (m_TargetAngle != m_Angle)
            {
                if (m_TargetAngle < m_Angle)
                {
                    m_Angle -= 0.0005f;
                    if (m_TargetAngle > m_Angle)
                        m_Angle = m_TargetAngle;
                }
                else
                {
                    m_Angle += 0.0005f;
                    if (m_TargetAngle < m_Angle)
                        m_Angle = m_TargetAngle;
                }
            }

            // Applied left to right: move by Position (the negated centre point), add the shake,
            // rotate and zoom about the origin, then shift the origin to the screen centre, so the
            // world point equal to minus Position lands at the screen centre.
            m_ViewMatrix = Matrix.CreateTranslation(m_Position.X, m_Position.Y, 0) *
                            Matrix.CreateTranslation(m_ShakeOffset.X, m_ShakeOffset.Y, 0) *
                            Matrix.CreateRotationZ(m_Angle) *
                            Matrix.CreateScale(m_Zoom, m_Zoom, 1) *
                            Matrix.CreateTranslation(m_ScreenWidth* 0.5f, m_ScreenHeight * 0.5f, 0);
        }

	    public void	Move(Vector2 direction, float magnitude)
        {
            m_TargetPosition += direction * magnitude;
        }

        /// <summary>
        /// Sets the current and target zoom together, so no easing follows; SmoothZoom sets only
        /// the target.
        /// </summary>
        public void SetZoom(float amount)
        {
            m_Zoom = m_TargetZoom = amount;
        }

        public void SmoothZoom(float amount)
        {
            m_TargetZoom = amount;
        }

        public void SetTarget(Vector2 target)
        {
            // Stores the negated target minus half the screen, the frame the spring in Update
            // uses; a target of (100, 50) on a 1280 by 720 screen becomes (-740, -410).
            m_TargetPosition = target * -1.0f - (m_ScreenDimensions * 0.5f);
        }

        public void SetPosition(Vector2 position)
        {
            // Jumps straight to the point and puts the target on it with zero velocity, so the
            // spring starts at rest there.
            m_Position = position * -1.0f;
            m_TargetPosition = (position * -1.0f) - new Vector2(m_ScreenWidth, m_ScreenHeight)  * 0.5f;
            m_Velocity = Vector2.Zero;
        }

        public void SetParallaxScale(float parallaxScale)
        {
            m_ParallaxScale = parallaxScale;
        }

        public void SetTargetRotation(float rotation)
        {
            m_TargetAngle = rotation;
        }

        public void SetRotation(float rotation)
        {
            m_TargetAngle = rotation;
            m_Angle = rotation;
        }

        public bool InFrustum(Vector2 position, float radius)
        {
            // Maps the point to screen space with the last view matrix and keeps it if a box of
            // the given half-size around it overlaps the screen; the radius is in screen units and
            // is not scaled by zoom.
            Vector2 vRes = Vector2.Transform(position, m_ViewMatrix);

            if ((vRes.X + radius >= 0) && (vRes.X - radius <= m_ScreenWidth) && 
                (vRes.Y + radius >= 0) && (vRes.Y - radius <= m_ScreenHeight))
            {
                return true;
            }
            return false;
        }

        public bool InFrustum(Vector2 position, Vector2 radius)
        {
            Vector2 vRes = Vector2.Transform(position, m_ViewMatrix);

            if ((vRes.X + radius.X >= 0) && (vRes.X - radius.X <= m_ScreenWidth) &&
                (vRes.Y + radius.Y >= 0) && (vRes.Y - radius.Y <= m_ScreenHeight))
            {
                return true;
            }
            return false;
        }

        public void Shake(float time, float magnitude)
        {
            m_ShakeTime = time;
            m_ShakeTimer = time;
            m_ShakeMagnitude = magnitude;
        }

        /// <summary>
        /// Uses the view matrix from the last Update, so changes made since then are not reflected.
        /// </summary>
        public Vector2 ScreenToWorld(Vector2 screen)
        {
            Vector2 vRes = screen;

            Matrix m = m_ViewMatrix;
            m = Matrix.Invert(m);
            vRes = Vector2.Transform(vRes, m);

            return vRes;
        }

        // Calculates the offset for parallax scrolling elements
        public Vector2 GetParallaxOffset(Vector2 p, float layer)
        {
            // With Position (-100, 0), p (50, 0), layer 2, scale 0.3 and only x parallax on, the
            // offset is (150 × 0.6, 0) = (90, 0).
            if (layer == 0.0f)
                return Vector2.Zero;

            Vector2 result = Position - p;
            return -result * QueryParallaxForLayer(layer);
        }

        // How far an object in a specific layer should scroll
        public Vector2 QueryParallaxForLayer(float layer)
        {
            if (layer == 0.0f)
                return Vector2.Zero;

            // Each axis gives layer times ParallaxScale when its parallax flag is on, and zero
            // otherwise.
            return layer * m_ParallaxScale * new Vector2(XParallax ? 1 : 0, YParallax ? 1 : 0);
        }
    }

}
