// Plain stand-in for the outside GIF decoder library: the decoding itself is handed to SixLabors.ImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace RBGifDecoder
{
    /// <summary>
    /// One fully composited frame: RGBA32 bytes, rows bottom-up as Texture2D.LoadRawTextureData takes them.
    /// </summary>
    public class RBGifFrame
    {
        public byte[] Image;
        public int Width;
        public int Height;
        /// <summary>Display time in seconds.</summary>
        public float Delay;
    }

    public class RBGifDecoder
    {
        private readonly List<RBGifFrame> frames = new List<RBGifFrame>();
        private int width;
        private int height;
        private int current = -1;

        public void ReadGif(Stream s)
        {
            this.frames.Clear();
            this.current = -1;
            using (Image<Rgba32> image = SixLabors.ImageSharp.Image.Load<Rgba32>(s))
            {
                this.width = image.Width;
                this.height = image.Height;
                int rowBytes = this.width * 4;
                byte[] topDown = new byte[rowBytes * this.height];
                for (int i = 0; i < image.Frames.Count; i++)
                {
                    ImageFrame<Rgba32> frame = image.Frames[i];
                    frame.CopyPixelDataTo(new Span<byte>(topDown));
                    byte[] bottomUp = new byte[topDown.Length];
                    for (int y = 0; y < this.height; y++)
                    {
                        Buffer.BlockCopy(topDown, y * rowBytes, bottomUp, (this.height - 1 - y) * rowBytes, rowBytes);
                    }
                    // A delay of 0 is shown as 1/10 s, as browsers do.
                    int delay = frame.Metadata.GetGifMetadata().FrameDelay;
                    this.frames.Add(new RBGifFrame
                    {
                        Image = bottomUp,
                        Width = this.width,
                        Height = this.height,
                        Delay = delay > 0 ? delay / 100f : 0.1f
                    });
                }
            }
        }

        /// <summary>
        /// Moves to the next frame, wrapping after the last; the first call gives frame 0.
        /// </summary>
        public void NextFrame()
        {
            if (this.frames.Count > 0)
            {
                this.current = (this.current + 1) % this.frames.Count;
            }
        }

        public RBGifFrame GetCurrentFrame()
        {
            return this.current >= 0 ? this.frames[this.current] : null;
        }

        public int GetFrameCount()
        {
            return this.frames.Count;
        }

        public int GetFrameWidth()
        {
            return this.width;
        }

        public int GetFrameHeight()
        {
            return this.height;
        }
    }
}
