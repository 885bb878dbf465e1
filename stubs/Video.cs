// Stand-in for XNA's Video and VideoPlayer, which MonoGame DesktopGL lacks. A video asset holds
// only its size and duration; playing it shows a blank frame of that size (the art is missing)
// and stops by itself when the duration has passed.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        internal Texture2D m_Frame;
        internal TimeSpan m_Duration;
    }

    /// <summary>
    /// Reads the Video asset: Int32 width, Int32 height, Single duration in seconds.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            GraphicsDevice device = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider
                .GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            Video video = new Video();
            video.m_Duration = TimeSpan.FromSeconds(input.ReadSingle());
            video.m_Frame = new Texture2D(device, width, height);
            Color[] black = new Color[width * height];
            Array.Fill(black, Color.Black);
            video.m_Frame.SetData(black);
            return video;
        }
    }

    public class VideoPlayer : IDisposable
    {
        Video m_Video;
        Stopwatch m_Clock = new Stopwatch();

        public float Volume { get; set; }

        public MediaState State
        {
            get { return m_Video != null && m_Clock.Elapsed < m_Video.m_Duration ? MediaState.Playing : MediaState.Stopped; }
        }

        public void Play(Video video)
        {
            m_Video = video;
            m_Clock.Restart();
        }

        public Texture2D GetTexture()
        {
            return m_Video.m_Frame;
        }

        /// <summary>Stops playback; the clip's frame belongs to the content manager.</summary>
        public void Dispose()
        {
            m_Video = null;
        }
    }
}
