/*
 * Keeps GIF textures and decoded frame lists in a global singleton, keyed by hash, so callers can
 * check, fetch and store results. After each scene load it waits a second, clears both caches and
 * forces garbage collections. It repeats that pass a second later. Each pass does nothing while
 * KBaseEnviromentManager reports it is running. Two static helpers sum int or byte arrays into an
 * additive checksum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RBGifDecoder;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GalnoVo
{
  public class RBGifGlobalController : GlobalSingletonBehaviour<RBGifGlobalController>
  {
    //NOTE: it's a well known problem that holding textures references avoids them from being collected, so we need to separate all references to avoid overflowing memory
    private Dictionary<int, Texture2D> cachedTextures = new Dictionary<int, Texture2D>();
    private Dictionary<string, List<RBGifFrame>> cachedFrames = new Dictionary<string, List<RBGifFrame>>();
    public HashSet<int> GenerationsGifs = new HashSet<int>();

    public override void DoAwake()
    {
      // Subscribed here and removed in DoDestroy, so a destroyed controller is not called on later
      // scene loads.
      SceneManager.sceneLoaded += SceneManager_SceneLoaded;
      this.OnToggleRunningState(true);
    }

    private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
      StartCoroutine(this.IEGarbageCollect());
    }

    /// <summary>
    /// Only a false state schedules the delayed cleanup.
    /// </summary>
    private void OnToggleRunningState(bool state)
    {
      if (!state)
      {
        StartCoroutine(this.IEGarbageCollect());
      }
    }

    /// <summary>
    /// Runs the cleanup twice, one second apart, and each pass rechecks the running state.
    /// </summary>
    private IEnumerator IEGarbageCollect()
    {
      yield return new WaitForSeconds(1);
      this.GarbageCollect();
      yield return new WaitForSeconds(1);
      this.GarbageCollect();
    }

    private void GarbageCollect()
    {
      if (KBaseEnviromentManager.GetInstance().IsRunning)
      {
        return;
      }
      // The generations are read before ClearData, so the forced collections target the
      // generations the dictionaries have reached.
      int cachedTexturesGeneration = GC.GetGeneration(this.cachedTextures);
      int cachedFramesGeneration = GC.GetGeneration(this.cachedFrames);
      this.ClearData();
      GC.Collect(cachedTexturesGeneration, GCCollectionMode.Forced);
      GC.Collect(cachedFramesGeneration, GCCollectionMode.Forced);
      // Runs five rounds of forced collections: one for each generation listed in GenerationsGifs,
      // then a full collection. After that, Unity unloads assets that nothing references any more.
      for (int i = 0; i < 5; i++)
      {
        foreach (int generation in this.GenerationsGifs)
        {
          GC.Collect(generation, GCCollectionMode.Forced);
        }
        GC.Collect();
      }
      Resources.UnloadUnusedAssets();
    }

    private void ClearData()
    {
      this.cachedTextures.Clear();
      this.cachedFrames.Clear();
    }

    public bool ExistCachedGifTexture(int hash)
    {
      if (this.cachedTextures.ContainsKey(hash))
      {
        return true;
      }
      return false;
    }

    public Texture2D GetCachedGifTexture(int hash)
    {
      if (this.cachedTextures.ContainsKey(hash))
      {
        return this.cachedTextures[hash];
      }
      return null;
    }

    /// <summary>
    /// An existing entry is replaced only when overrideTexture is true, and a new hash is always
    /// added.
    /// </summary>
    public void SaveCachedGifTexture(Texture2D texture, int hash, bool overrideTexture = false)
    {
      if (this.cachedTextures.ContainsKey(hash))
      {
        if (overrideTexture)
        {
          this.cachedTextures[hash] = texture;
        }
      }
      else
      {
        this.cachedTextures.Add(hash, texture);
      }
    }

    /// <summary>
    /// Never returns null, because a missing hash gets an empty list stored first, so callers get
    /// the cached list itself.
    /// </summary>
    public List<RBGifFrame> GetCachedGifFrames(string hash)
    {
      if (!this.cachedFrames.ContainsKey(hash))
      {
        this.cachedFrames.Add(hash, new List<RBGifFrame>());
      }
      return this.cachedFrames[hash];
    }

    public void SaveCachedGifFrameIntoList(RBGifFrame frame, string hash)
    {
      if (this.cachedFrames.ContainsKey(hash))
      {
        this.cachedFrames[hash].Add(frame);
      }
      else
      {
        this.cachedFrames.Add(hash, new List<RBGifFrame> { frame });
      }
    }

    public override void DoDestroy()
    {
      SceneManager.sceneLoaded -= SceneManager_SceneLoaded;
    }

    /// <summary>
    /// Adds the values in the default unchecked context, so large totals wrap around; {1, 2, 3}
    /// gives 6 and an empty array gives 0.
    /// </summary>
    public static int ComputeAdditionChecksum(int[] data)
    {
      int checksum = 0;

      foreach (int value in data)
      {
        checksum += value;
      }

      return checksum;
    }

    public static int ComputeAdditionChecksumBytes(byte[] data)
    {
      int checksum = 0;

      foreach (int value in data)
      {
        checksum += value;
      }

      return checksum;
    }
  }
}
