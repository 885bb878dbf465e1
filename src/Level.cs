/*
 * Holds one level's contents as plain lists and pushes them into the scene, collision and
 * height-limit systems through Sync. Init creates empty lists and sets a default ambient light and
 * player start. Sync turns each node chain into terrain line colliders and registers scene
 * objects, lights and shadow casters. It also wraps loose sprite parts in their own scene objects,
 * then copies the height limiters and ambient light across.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace RotorGame
{
    public class Level
    {
        public List<SceneObject> SceneObjects;
        public List<SpritePart> SpriteParts;
        public List<NodeChain> NodeChains;
        public List<HeightLimiter> HeightLimiters;
        public List<Light> Lights;
        public List<ShadowCaster> ShadowCasters;
        public Vector2 PlayerStart;
        public Color AmbientLight;

        public Level()
        {
        }

        /// <summary>
        /// Replaces every list with an empty one, so calling this after filling a level discards
        /// its contents.
        /// </summary>
        public void Init()
        {
            SceneObjects = new List<SceneObject>();
            SpriteParts = new List<SpritePart>();
            NodeChains = new List<NodeChain>();
            HeightLimiters = new List<HeightLimiter>();
            Lights = new List<Light>();
            ShadowCasters = new List<ShadowCaster>();


            AmbientLight = Color.White;
            PlayerStart = Vector2.Zero;
        }

        public void Sync(SceneManager sceneManager, CollisionManager collisionManager, List<HeightLimiter> heightLimits)
        {
            LineCollider col;
            if (NodeChains != null && collisionManager != null)
            {
                foreach (NodeChain chain in NodeChains)
                {
                    // A chain of n nodes yields n-1 segments between consecutive nodes, each
                    // shifted by the chain's position; a chain of 3 nodes gives 2 colliders, and a
                    // single node gives none.
                    for (int i = 0; i < chain.NodeList.Count - 1; i++)
                    {
                        col = new LineCollider();
                        col.V1 = chain.NodeList[i] + chain.Position;
                        col.V2 = chain.NodeList[i + 1] + chain.Position;
                        col.GroupID = CollisionGroup.TERRAIN;

                        // Terrain segments are told to ignore the ENEMY group.
                        col.m_Disregard.Add(CollisionGroup.ENEMY);

                        collisionManager.AddCollider(col);
                    }
                }

                // Runs after all chain segments exist. It marks every collider the manager holds
                // as static for the broad phase and recomputes its areas, including colliders
                // added before this call.
                for (int i = 0; i < collisionManager.Colliders.Count; i++)
                {
                    collisionManager.Colliders[i].BroadPhaseStatic = true;
                    collisionManager.Colliders[i].CalculateBroadPhaseAreas();
                }
            }
            if (SceneObjects != null && sceneManager!= null)
                foreach (SceneObject so in SceneObjects)
                {
                    so.Init();
                    sceneManager.AddSceneObject(so);
                    collisionManager.AddSceneObject(so);
                }

            if (Lights != null && sceneManager != null)
                foreach (Light l in Lights)
                {
                    l.Init();
                    sceneManager.AddLight(l);
                }

            if (ShadowCasters != null && sceneManager != null)
                foreach (ShadowCaster sc in ShadowCasters)
                {
                    sc.Init();
                    sceneManager.AddShadowCaster(sc);
                }

            if (SpriteParts != null && sceneManager != null)
                foreach (SpritePart sp in SpriteParts)
                {
                    // Each loose sprite part gets its own scene object. The part's layer
                    // adjustment and offset move onto that object and are reset on the part, so
                    // the object's layer and position carry them instead.
                    SceneObject so = new SceneObject();
                    so.Layer = sp.m_LayerAdjust;
                    sp.m_LayerAdjust = 0.0f;
                    so.Position = sp.m_Offset;
                    sp.m_Offset = Vector2.Zero;
                    so.m_SpriteParts.Add(sp);
                    so.Init();
                    sceneManager.AddSceneObject(so);
                }

            // Height limiters are appended to the caller's list rather than replacing it, so
            // repeated Sync calls add them again.
            foreach (HeightLimiter hl in HeightLimiters)
                heightLimits.Add(hl);

            sceneManager.AmbientLight = AmbientLight;
        }
    }
}
