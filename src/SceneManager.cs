/*
 * Keeps the game's scene objects, lights and shadow casters in lists and runs them each frame.
 * Init must be called first: until then Update, Draw, DrawFromEditor, DrawHandles, Destroy and the
 * Add/Remove methods return without doing anything. Update ticks the camera, objects and
 * explosions, then destroys and prunes flagged entries. Draw renders every visible light and its
 * shadows into an off-screen summation target, then draws the scene in several passes and
 * multiplies that lighting over it between the background and foreground passes. DrawFromEditor
 * and DrawHandles repeat this for an editing view, with layer filtering, shadow caster outlines
 * and handles.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace RotorGame
{
    /// <summary>
    /// Holds the scene's objects, lights and shadow casters, and updates and draws them
    /// </summary>
    public class SceneManager
    {
        bool m_ShadowMode = true;

        /// <summary>
        /// Set only by Init, and checked at the top of most public methods so that calls made
        /// before the lists, content and render targets exist do nothing.
        /// </summary>
        bool m_Initialized;
        bool m_BloomEnabled;

        public Texture2D BlankTexture
        {
            get { return m_BlankTexture; }
            set { m_BlankTexture = value; }
        }

        public SpriteFont Font
        {
            get { return m_Font; }
        }

        public Camera Camera
        {
            get { return m_SceneCamera; }
            set { m_SceneCamera = value; }
        }

        public bool LightingEnabled
        {
            get { return m_LightingEnabled; }
            set { m_LightingEnabled = value; }
        }

        public bool ShadowsEnabled
        {
            get { return m_ShadowsEnabled; }
            set { m_ShadowsEnabled = value; }
        }

        public GraphicsDevice Graphics
        {
            // Read through the game on every access rather than stored, so it always returns the
            // game's current device.
            get { return m_Game.GraphicsDevice; }
        }

        public ContentManager Content
        {
            get { return content; }
        }

        public List<SceneObject> SceneObjects
        {
            get { return m_SceneObjects; }
        }

        public List<Light> Lights
        {
            get { return m_Lights; }
        }

        public List<ShadowCaster> ShadowCasters
        {
            get { return m_ShadowCasters; }
        }

        public Color AmbientLight
        {
            get { return m_AmbientLight; }
            set { m_AmbientLight = value; }
        }

        Microsoft.Xna.Framework.Game m_Game;

        List<SceneObject> m_SceneObjects;
        List<ShadowCaster> m_ShadowCasters;
        List<Light> m_Lights;
        
        bool m_LightingEnabled;
        bool m_ShadowsEnabled;

        /// <summary>
        /// Scratch target for one light at a time; RenderShadowTargets clears it to black for each
        /// light.
        /// </summary>
        RenderTarget2D m_LightTarget;
        /// <summary>
        /// Holds the ambient colour plus every light's contribution; DrawShadowMap multiplies it
        /// over the scene.
        /// </summary>
        RenderTarget2D m_SummationTarget;
        Color m_AmbientLight;

        Texture2D m_BlankTexture;
        Texture2D m_Vignette;
        Texture2D m_Sky;

        SpriteFont m_Font;

        Camera m_SceneCamera;

        ContentManager content;

        /// <summary>
        /// These three lists are created in Init, not in the constructor, so they are null until
        /// Init runs.
        /// </summary>
        public List<Projectile> m_Projectiles;
        public List<SceneObject> m_Enemies;
        public List<Explosion> m_Explosions;

        Color clearColor = new Color(54, 138, 187);

        Clouds clouds;

        /// <summary>
        /// Public, and set by Draw to whatever batch was last passed in.
        /// </summary>
        public SpriteBatch spriteBatch;

        //Used for multiplying the light and shadow map over the scene.
        BlendState m_MultiplyBlend;


        /// <summary>
        /// Only the object, caster and light lists are built here; content, camera, render targets
        /// and the other lists wait for Init.
        /// </summary>
        public SceneManager(Microsoft.Xna.Framework.Game game)
        {
            m_Initialized = false;
            m_SceneObjects = new List<SceneObject>();
            m_ShadowCasters = new List<ShadowCaster>();
            m_Lights = new List<Light>();

            m_Game = game;
        }

        public bool Init()
        {
            m_Initialized = true;

            m_Projectiles = new List<Projectile>();
            m_Enemies = new List<SceneObject>();
            m_Explosions = new List<Explosion>();

            // Init replaces the camera on every call, so a camera assigned earlier is lost when
            // Init runs again.
            m_SceneCamera = new Camera(Globals.SCREEN_WIDTH, Globals.SCREEN_HEIGHT);

            // A new ContentManager is made on each call, and Clear calls Init, so every Clear
            // loads textures, font and clouds through a fresh manager.
            content = new ContentManager(m_Game.Services, "Content");

            m_BlankTexture = content.Load<Texture2D>("Textures/blank");
            m_Vignette = content.Load<Texture2D>("Textures/vig");
            m_Sky = content.Load<Texture2D>("Textures/sky");

            m_Font = content.Load<SpriteFont>("Fonts/HUDfont");

            m_LightingEnabled = true;
            m_ShadowsEnabled = true;

            // Both targets use the back buffer's format and the fixed screen size, with no depth
            // buffer.
            SurfaceFormat format = Graphics.PresentationParameters.BackBufferFormat;

            // PreserveContents matters because RenderShadowTargets switches from the summation
            // target to the light target and back once per light; the sum must survive each
            // switch.
            m_LightTarget = new RenderTarget2D(Graphics, Globals.SCREEN_WIDTH, Globals.SCREEN_HEIGHT, false, format, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            m_SummationTarget = new RenderTarget2D(Graphics, Globals.SCREEN_WIDTH, Globals.SCREEN_HEIGHT, false, format, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

            // The clouds get their manager reference only after Init and Load have run.
            clouds = new Clouds();
            clouds.Init();
            clouds.Load(content);
            clouds.SceneManager = this;

            Spawner spawner = new Spawner(false, false);
            spawner.Init();
            spawner.Load(content);
            spawner.ToBeRemoved = true;

            return true;
        }

        


        /// <summary>
        /// Call Init first. With tickObjects false, scene objects are frozen, but the camera,
        /// explosions, pruning and clouds still update.
        /// </summary>
        public void Update(GameTime gameTime, bool tickObjects)
        {
            if (!m_Initialized)
                return;

            m_SceneCamera.Update(gameTime);

            if (tickObjects)
            {
                for (int i = 0; i < m_SceneObjects.Count; i++)
                    m_SceneObjects[i].Update(gameTime);

            }

            for (int i = 0; i < m_Explosions.Count; i++)
                m_Explosions[i].Update(gameTime);

            // Destroy is called on every flagged object before any removal, and removal then keys
            // off Destroyed, so an object that sets Destroyed by itself is also dropped.
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].ToBeRemoved)
                    m_SceneObjects[i].Destroy();
            }

            // RemoveAt shifts later items down, so i-- makes the loop check the same index again.
            // Example: [A, B, C] with B destroyed; at i = 1, B is removed and i becomes 0, then 1
            // again, which now holds C.
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].Destroyed)
                    m_SceneObjects.RemoveAt(i--);
            }

            // Projectiles are only pruned here when Destroyed; they are not updated here.
            for (int i = 0; i < m_Projectiles.Count; i++)
            {
                if (m_Projectiles[i].Destroyed)
                    m_Projectiles.RemoveAt(i--);
            }

            for (int i = 0; i < m_Explosions.Count; i++)
            {
                if (m_Explosions[i].ToBeRemoved)
                    m_Explosions.RemoveAt(i--);
            }

            for (int i = 0; i < m_Lights.Count; i++)
            {
                if (m_Lights[i].ToBeRemoved)
                    m_Lights.RemoveAt(i--);
                
            }

            clouds.Update(gameTime);
        }

        /// <summary>
        /// The lighting is rendered first because RenderShadowTargets changes the render target;
        /// the scene target is chosen only after it returns.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, bool clearScreen, bool activeScreen, bool bloom, bool drawClouds)
        {

            if (!m_Initialized)
                return;

            this.spriteBatch = spriteBatch;

            if (activeScreen)
                RenderShadowTargets(spriteBatch, false, false);


            // With bloom, the scene goes to the bloom component's target. Otherwise an active
            // screen draws to the back buffer (null). When neither is set, drawing continues on
            // whatever target is currently bound.
            if (bloom)
            {
                m_Game.GraphicsDevice.SetRenderTarget(RotorGame.BloomComponent.sceneRenderTarget);                
            }
            else if (activeScreen)
                m_Game.GraphicsDevice.SetRenderTarget(null);


            if (clearScreen)
            {
                m_Game.GraphicsDevice.Clear(clearColor);
            }

            // Objects with RelativeToCamera false are drawn without the view matrix, so their
            // positions are screen coordinates; clouds go in this same batch.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise);

            if (drawClouds)
                clouds.Draw(gameTime, spriteBatch); //draw 'em all - always FIRST

            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (!m_SceneObjects[i].RelativeToCamera)
                    m_SceneObjects[i].Draw(gameTime, spriteBatch);
            }

            spriteBatch.End();

            // Camera-space, alpha-blended objects with Layer above 0 are drawn before the lighting
            // pass, so the shadow map darkens or brightens them.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].BlendState == BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera && m_SceneObjects[i].Layer > 0.0f)
                    m_SceneObjects[i].Draw(gameTime, spriteBatch);
            }
            spriteBatch.End();

            // Anything drawn after this point is not affected by the lighting multiply.
            if (activeScreen)
            {
                DrawShadowMap(spriteBatch);
            }

            // Camera-space, alpha-blended objects with Layer 0 or below come after the shadow map,
            // so they appear unlit on top of it.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].BlendState == BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera && m_SceneObjects[i].Layer <= 0.0f)
                    m_SceneObjects[i].Draw(gameTime, spriteBatch);
            }
            spriteBatch.End();

            // Each object with its own BlendState gets its own Immediate batch, because a
            // SpriteBatch uses one blend state per Begin. LinearWrap lets their textures tile.
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].BlendState != BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera)
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, m_SceneObjects[i].BlendState, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
                    m_SceneObjects[i].Draw(gameTime, spriteBatch);
                    spriteBatch.End();
                }
            }

            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].BlendState != BlendState.AlphaBlend && !m_SceneObjects[i].RelativeToCamera)
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, m_SceneObjects[i].BlendState, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise);
                    m_SceneObjects[i].Draw(gameTime, spriteBatch);
                    spriteBatch.End();
                }
            }

            // Multiplying White by .5f halves all four channels, so under premultiplied AlphaBlend
            // the vignette is applied at half strength.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(m_Vignette, Globals.SCREEN_RECT, Color.White * .5f);
            spriteBatch.End();
        }

        /// <summary>
        /// An editor view: only objects whose Layer is at least layerMaskDepth pass the layer
        /// checks. Example: with a mask of 0.5, an object on layer 0.3 is hidden and one on 0.7 is
        /// drawn.
        /// </summary>
        public void DrawFromEditor(SpriteBatch spriteBatch, GameTime gameTime, bool clearScreen, bool sceneObjects, bool lights, bool shadows, bool casters, float layerMaskDepth, bool drawCasterNodes)
        {
            if (!m_Initialized)
                return;

            // The flags are inverted into RenderShadowTargets' noLights/noShadows parameters, so
            // showing only shadows passes noLights = true.
            if (lights || shadows)
                RenderShadowTargets(spriteBatch, !lights, !shadows);

            
            // Unlike Draw, the editor always draws into the bloom scene target and clears it to a
            // fixed colour, whatever clearScreen says.
            m_Game.GraphicsDevice.SetRenderTarget(RotorGame.BloomComponent.sceneRenderTarget);
            m_Game.GraphicsDevice.Clear(new Color (77, 167, 219));

            if (sceneObjects)
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise);

                for (int i = 0; i < m_SceneObjects.Count; i++)
                {
                    if (m_SceneObjects[i].Layer >= layerMaskDepth && !m_SceneObjects[i].RelativeToCamera)
                        m_SceneObjects[i].Draw(gameTime, spriteBatch);
                }

                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
                for (int i = 0; i < m_SceneObjects.Count; i++)
                {
                    if (m_SceneObjects[i].Layer >= layerMaskDepth && m_SceneObjects[i].BlendState == BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera && m_SceneObjects[i].Layer > 0.0f)
                        m_SceneObjects[i].Draw(gameTime, spriteBatch);
                }
                spriteBatch.End();

                if (lights || shadows)
                    DrawShadowMap(spriteBatch);

                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
                for (int i = 0; i < m_SceneObjects.Count; i++)
                {
                    if(m_SceneObjects[i].Layer >= layerMaskDepth &&  m_SceneObjects[i].BlendState == BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera && m_SceneObjects[i].Layer <= 0.0f)
                        m_SceneObjects[i].Draw(gameTime, spriteBatch);
                }
                spriteBatch.End();

                for (int i = 0; i < m_SceneObjects.Count; i++)
                {
                    if (m_SceneObjects[i].Layer >= layerMaskDepth && m_SceneObjects[i].BlendState != BlendState.AlphaBlend && !m_SceneObjects[i].RelativeToCamera)
                    {
                        spriteBatch.Begin(SpriteSortMode.Immediate, m_SceneObjects[i].BlendState, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise);
                        m_SceneObjects[i].Draw(gameTime, spriteBatch);
                        spriteBatch.End();
                    }
                }

                for (int i = 0; i < m_SceneObjects.Count; i++)
                {
                    if (m_SceneObjects[i].BlendState != BlendState.AlphaBlend && m_SceneObjects[i].RelativeToCamera)
                    {
                        spriteBatch.Begin(SpriteSortMode.Immediate, m_SceneObjects[i].BlendState, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
                        m_SceneObjects[i].Draw(gameTime, spriteBatch);
                        spriteBatch.End();
                    }
                }
            }

            // Casters are drawn last, opaque and in camera space, so their outlines sit over
            // everything else.
            if (casters)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);
                DrawShadowCasters(spriteBatch, drawCasterNodes);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// One camera-space batch holds all handles; light icons are drawn when either flag is set.
        /// </summary>
        public void DrawHandles(SpriteBatch spriteBatch, GameTime gameTime, bool objectHandles, bool lightHandles)
        {
            if (!m_Initialized)
                return;

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, m_SceneCamera.ViewMatrix);            

            if (objectHandles)
            {
                for (int i = 0; i < m_SceneObjects.Count; i++)
                    m_SceneObjects[i].DrawHandle(gameTime, spriteBatch);
            }

            if (lightHandles || objectHandles)
            {
                for (int i = 0; i < m_Lights.Count; i++)
                    m_Lights[i].DrawIcon(spriteBatch);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Needs a batch already begun by the caller, as DrawFromEditor does; this method does not
        /// call Begin or End.
        /// </summary>
        public void DrawShadowCasters(SpriteBatch spriteBatch, bool drawNodes)
        {
            for (int i = 0; i < m_ShadowCasters.Count; i++)
            {
                m_ShadowCasters[i].Draw(spriteBatch, drawNodes);
            }
        }

        /// <summary>
        /// Leaves the summation target bound when it returns, so callers must set their own target
        /// afterwards.
        /// </summary>
        private void RenderShadowTargets(SpriteBatch spriteBatch, bool noLights, bool noShadows)
        {
            //render all the lights and shadows to the summation target
            Graphics.SetRenderTarget(m_SummationTarget);
            // Clearing to the ambient colour sets the lowest light level; areas that no light
            // reaches keep this colour.
            Graphics.Clear(m_AmbientLight);

            //for each light
            for (int i = 0; i < m_Lights.Count; i++)
            {
                //draw the light to the light target
               if (Camera.InFrustum ((m_Lights[i] as PointLight).Position, (m_Lights[i] as PointLight).Radius))
               {
                    // Only lights whose radius touches the camera frustum are rendered; the others
                    // add nothing to the sum.
                    Graphics.SetRenderTarget(m_LightTarget);
                    Graphics.Clear(Color.Black);

                    if (!noLights && m_ShadowsEnabled)
                    {
                        // The light is drawn at half brightness and its old value is restored
                        // straight after, so the light's stored Brightness is unchanged.
                        float oldBrightness = m_Lights[i].Brightness;
                        m_Lights[i].Brightness *= .5f;
                        m_Lights[i].Draw(Graphics);
                        m_Lights[i].Brightness = oldBrightness;
                    }


                    //second, draw the shadows
                    if (!noShadows && m_LightingEnabled && m_Lights[i].CastShadows)

                        //for each shadow caster
                        for (int j = 0; j < m_ShadowCasters.Count; j++)
                        {
                            //cast the shadow
                            if (m_ShadowCasters[j].Active)
                            {
                                // A caster casts a shadow only if at least one of its nodes,
                                // offset by the caster's Position, lies within 512 units of the
                                // frustum; the loop stops at the first such node.
                                bool inView = false;

                                for (int k = 0; k < m_ShadowCasters[j].Nodes.Count; k++)
                                {
                                    if (Camera.InFrustum(m_ShadowCasters[j].Nodes[k] + m_ShadowCasters[j].Position,512))
                                    {
                                        inView = true;
                                        break;
                                    }
                                }

                                if (inView)
                                    m_ShadowCasters[j].CastShadow(m_Lights[i] as PointLight, Graphics);
                            }
                        }




                    //put all the drawn lights and shadows on the summation target
                    Graphics.SetRenderTarget(m_SummationTarget);
                    // With premultiplied AlphaBlend the result is src + dest × (1 − srcAlpha). A
                    // tint alpha of 0 makes srcAlpha 0, so the light target is added onto the sum:
                    // ambient 0.2 plus a light texel of 0.3 gives 0.5.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    spriteBatch.Draw(m_LightTarget, Globals.SCREEN_RECT, new Color(255, 255, 255, 0));
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Returns early when lighting or shadows are off, so the scene is then shown without any
        /// lighting multiply.
        /// </summary>
        private void DrawShadowMap(SpriteBatch spriteBatch)
        {
            if (!m_LightingEnabled || !m_ShadowsEnabled)
                return;


            // Built lazily on first use and reused after that.
            if (m_MultiplyBlend == null)
            {
                m_MultiplyBlend = new BlendState();
                m_MultiplyBlend.ColorSourceBlend = Blend.DestinationColor;
                m_MultiplyBlend.ColorDestinationBlend = Blend.SourceColor;
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, m_MultiplyBlend);
            // The blend gives src × dest + dest × src = 2 × src × dest. So a summation texel of
            // 0.5 leaves the scene unchanged, 0.25 halves it, and 1.0 doubles it, clamped at
            // white.
            spriteBatch.Draw(m_SummationTarget, Globals.SCREEN_RECT, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, .1f);
            spriteBatch.End();
        }

        /// <summary>
        /// Only objects with at least one collider are asked to solve collisions.
        /// </summary>
        public void SolveCollisions(GameTime gameTime)
        {
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i].m_Colliders.Count != 0)
                {
                    m_SceneObjects[i].SolveCollisions(gameTime);
                }
            }
        }

        public void UpdateColliderPositions()
        {
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                m_SceneObjects[i].UpdateColliderPositions();
            }
        }

        /// <summary>
        /// Destroy is called on each object before the lists are emptied. Init then rebuilds the
        /// lists, the camera, the content manager and the render targets (the old targets are
        /// disposed first), so the camera set just above is replaced. Shadow casters are not
        /// cleared here.
        /// </summary>
        public void Clear()
        {
            foreach (SceneObject obj in m_SceneObjects)
                obj.Destroy();

            m_SceneObjects.Clear();
            m_Projectiles.Clear();
            m_Enemies.Clear();
            m_Explosions.Clear();
            
            
            m_Lights.Clear();

            Camera = new Camera(Globals.SCREEN_WIDTH,Globals.SCREEN_HEIGHT);
            m_LightTarget.Dispose();
            m_SummationTarget.Dispose();
            Init();
        }

        /// <summary>
        /// Calls Destroy on every object but leaves all the lists as they are.
        /// </summary>
        public void Destroy()
        {
            if (!m_Initialized)
                return;

            foreach (SceneObject obj in m_SceneObjects)
                obj.Destroy();
        }

        /// <summary>
        /// The object gets this manager and loads through its ContentManager before it joins the
        /// list, so it is loaded before its first Update or Draw. Before Init the object is
        /// ignored.
        /// </summary>
        public void AddSceneObject(SceneObject obj)
        {
            if (!m_Initialized)
                return;

            obj.SceneManager = this;
            obj.Load(content);

            m_SceneObjects.Add(obj);
        }

        /// <summary>
        /// Compares references, and calls Destroy on each match before removing it.
        /// </summary>
        public void RemoveSceneObject(SceneObject obj)
        {
            if (!m_Initialized)
                return;
            
            for (int i = 0; i < m_SceneObjects.Count; i++)
            {
                if (m_SceneObjects[i] == obj)
                {
                    m_SceneObjects[i].Destroy(); 
                    m_SceneObjects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Lights load their content like scene objects do before being listed; Update later drops
        /// any light flagged ToBeRemoved.
        /// </summary>
        public void AddLight(Light light)
        {
            if (!m_Initialized)
                return;

            light.SceneManager = this;
            light.Load(content);
            m_Lights.Add(light);
        }

        /// <summary>
        /// Removes only the first matching entry and does not call any teardown on the light.
        /// </summary>
        public void RemoveLight(Light light)
        {
            if (!m_Initialized)
                return;

            m_Lights.Remove(light);
        }

        /// <summary>
        /// Unlike objects and lights, a caster loads no content here; it only gets this manager and
        /// joins the list.
        /// </summary>
        public void AddShadowCaster(ShadowCaster shadowCaster)
        {
            if (!m_Initialized)
                return;

            shadowCaster.SceneManager = this;
            m_ShadowCasters.Add(shadowCaster);
        }

        public void RemoveShadowCaster(ShadowCaster shadowCaster)
        {
            if (!m_Initialized)
                return;

            m_ShadowCasters.Remove(shadowCaster);
        }
    }
}
