/*
 * Plays a GIF as a sprite animation. LoadFromBytes decodes the bytes into frames, or with
 * CacheFrames takes them and their textures from RBGifGlobalController, makes one sprite per frame
 * and shows frame 0 in the Stopped state. Play, Pause, Stop and SetFrame only change State and the
 * shown frame. Update then moves through the frames while State is Playing. A failed load leaves
 * no sprites, so the play controls do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RBGifDecoder;
using UnityEngine;

namespace GalnoVo
{
  /// <summary>
  /// Plays a GIF on the SpriteRenderer of its own object: one sprite per frame, each shown for its
  /// frame delay divided by the speed.
  /// </summary>
  public class RBGifPlayer : MonoBehaviour
  {
    public bool Loop { get; set; }
    public bool AutoPlay { get; set; }
    public bool CacheFrames { get; set; }
    public bool OverrideTimeScale { get; set; }
    /// <summary>
    /// Only used when OverrideTimeScale is true: a value of 2 gets through each frame in half the
    /// time.
    /// </summary>
    public float TimeScale { get; set; } = 1f;
    /// <summary>
    /// Stays PreProcessing until LoadFromBytes is first called.
    /// </summary>
    public RBPlayingGifState State { get; private set; } = RBPlayingGifState.PreProcessing;

    /// <summary>
    /// Sprites are made during LoadFromBytes, so SetPixelPerUnit has to come first. At 100, a frame
    /// 200 pixels wide is 2 units wide.
    /// </summary>
    private int pixelsPerUnit = 100;
    private List<RBGifFrame> frames = new List<RBGifFrame>();
    private List<Sprite> sprites = new List<Sprite>();
    private int currentFrame;
    private float elapsed;
    // Set when a gif without Loop has played to its last frame; Play then does nothing until
    // Stop, SetFrame or Loop starts it over.
    private bool reachedEnd;

    public void SetPixelPerUnit(int ppu)
    {
      this.pixelsPerUnit = ppu;
    }

    public void LoadFromBytes(byte[] gif)
    {
      this.State = RBPlayingGifState.Loading;
      this.sprites.Clear();
      try
      {
        if (this.CacheFrames)
        {
          this.LoadCached(gif);
        }
        else
        {
          this.frames = Decode(gif);
          foreach (RBGifFrame frame in this.frames)
          {
            this.sprites.Add(this.MakeSprite(MakeTexture(frame)));
          }
        }
      }
      catch (Exception)
      {
        // Any failure in decoding or in building textures leaves no sprites and the Error state.
        this.sprites.Clear();
        this.State = RBPlayingGifState.Error;
        return;
      }

      this.State = RBPlayingGifState.Stopped;
      // The first frame is shown straight away, even when the GIF does not play.
      this.ShowFrame(0);
      if (this.AutoPlay)
      {
        this.Play();
      }
    }

    private void LoadCached(byte[] gif)
    {
      RBGifGlobalController controller = RBGifGlobalController.I;
      // The key joins the checksum with the byte length, so two GIFs only share cached frames when
      // both values match.
      string framesHash = RBGifGlobalController.ComputeAdditionChecksumBytes(gif) + "_" + gif.Length;

      // An unknown hash gives an empty list, which is filled here once.
      List<RBGifFrame> cached = controller.GetCachedGifFrames(framesHash);
      if (cached.Count == 0)
      {
        foreach (RBGifFrame frame in Decode(gif))
        {
          controller.SaveCachedGifFrameIntoList(frame, framesHash);
        }
      }
      // Read back from the controller, so the frames used are the cached ones whether they were
      // just decoded or not.
      this.frames = controller.GetCachedGifFrames(framesHash);
      controller.GenerationsGifs.Add(GC.GetGeneration(this.frames));

      int framesHashCode = framesHash.GetHashCode();
      for (int i = 0; i < this.frames.Count; i++)
      {
        // Each texture key is built from the hash code of the frame key and the frame index.
        int textureHash = RBGifGlobalController.ComputeAdditionChecksum(new int[] { framesHashCode, i });
        Texture2D texture;
        if (controller.ExistCachedGifTexture(textureHash))
        {
          texture = controller.GetCachedGifTexture(textureHash);
        }
        else
        {
          texture = MakeTexture(this.frames[i]);
          controller.SaveCachedGifTexture(texture, textureHash);
          controller.GenerationsGifs.Add(GC.GetGeneration(texture));
        }
        this.sprites.Add(this.MakeSprite(texture));
      }
    }

    private static List<RBGifFrame> Decode(byte[] gif)
    {
      RBGifDecoder.RBGifDecoder decoder = new RBGifDecoder.RBGifDecoder();
      decoder.ReadGif(new MemoryStream(gif));
      List<RBGifFrame> result = new List<RBGifFrame>();
      for (int i = 0; i < decoder.GetFrameCount(); i++)
      {
        // Each NextFrame moves the decoder on before its current frame is read.
        decoder.NextFrame();
        result.Add(decoder.GetCurrentFrame());
      }
      return result;
    }

    private static Texture2D MakeTexture(RBGifFrame frame)
    {
      // RGBA32 with no mipmaps, so frame.Image is read as four bytes a pixel: a 10x10 frame needs
      // 400 bytes. Apply uploads the pixels.
      Texture2D texture = new Texture2D(frame.Width, frame.Height, TextureFormat.RGBA32, false);
      texture.LoadRawTextureData(frame.Image);
      texture.Apply();
      return texture;
    }

    private Sprite MakeSprite(Texture2D texture)
    {
      // The pivot is at the centre of the sprite.
      return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), this.pixelsPerUnit);
    }

    public void Play()
    {
      if (this.sprites.Count == 0)
      {
        return;
      }
      if (this.reachedEnd)
      {
        // After a non-looping end, Play only starts over at frame 0 if Loop has been turned on
        // since.
        if (!this.Loop)
        {
          return;
        }
        this.ShowFrame(0);
      }
      // Elsewhere, Play resumes on the current frame with the time already spent on it kept, which
      // is how a pause is resumed.
      this.State = RBPlayingGifState.Playing;
    }

    /// <summary>
    /// The state enum has no paused member: a pause is Stopped on the current frame, and Play
    /// resumes from there.
    /// </summary>
    public void Pause()
    {
      if (this.State == RBPlayingGifState.Playing)
      {
        this.State = RBPlayingGifState.Stopped;
      }
    }

    public void Stop()
    {
      if (this.sprites.Count == 0)
      {
        return;
      }
      this.State = RBPlayingGifState.Stopped;
      this.ShowFrame(0);
    }

    /// <summary>
    /// Jumps to a point of the animation given as a percentage: 0 is the first frame, 100 the last.
    /// </summary>
    public void SetFrame(float percent)
    {
      if (this.sprites.Count == 0)
      {
        return;
      }
      float clamped = Mathf.Clamp(percent, 0f, 100f);
      // For example, with 5 sprites, 30 gives 1.2, which rounds to frame 1, and 150 is clamped to
      // 100, giving frame 4.
      this.ShowFrame(Mathf.RoundToInt(clamped / 100f * (this.sprites.Count - 1)));
    }

    private void ShowFrame(int index)
    {
      this.currentFrame = index;
      this.elapsed = 0f;
      // Any jump clears reachedEnd, so Play works again after SetFrame or Stop.
      this.reachedEnd = false;
      SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
      if (spriteRenderer != null)
      {
        spriteRenderer.sprite = this.sprites[index];
      }
    }

    private void Update()
    {
      if (this.State != RBPlayingGifState.Playing)
      {
        return;
      }
      this.elapsed += Time.deltaTime * (this.OverrideTimeScale ? this.TimeScale : 1f);
      int index = this.currentFrame;
      // One update can pass over several frames. With delays of 0.1 and 0.25 elapsed on frame 0,
      // it lands on frame 2 with 0.05 left over.
      while (this.elapsed >= this.frames[index].Delay)
      {
        this.elapsed -= this.frames[index].Delay;
        if (index + 1 < this.sprites.Count)
        {
          index++;
        }
        else if (this.Loop)
        {
          index = 0;
        }
        else
        {
          this.ShowFrame(index);
          // Set after ShowFrame, because ShowFrame clears the flag.
          this.reachedEnd = true;
          this.State = RBPlayingGifState.Stopped;
          return;
        }
      }
      if (index != this.currentFrame)
      {
        // ShowFrame resets elapsed to zero, so the leftover time is saved and put back to count
        // toward the new frame.
        float rest = this.elapsed;
        this.ShowFrame(index);
        this.elapsed = rest;
      }
    }
  }
}
