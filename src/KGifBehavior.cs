/*
 * Shows an animated GIF, loaded from a Resources text asset by UUID, as a scene object's image,
 * and exposes its look and playback as properties, actions and a condition. BehaviorSetup builds
 * or reuses a child chain (root, "Sprite", "Rotation") that holds the SpriteRenderer and
 * RBGifPlayer, then registers the properties. Property changes reach PropertyUpdated, which
 * applies color, depth, flips, orientation, collider shape and playback settings to those
 * children. SetSprite decodes the first frame as a still image, hands the bytes to the player and
 * records the UUID. While the behavior runs, a per-frame coroutine keeps the player playing or
 * paused to match the Active property.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;
using GalnoVo;

/// <summary>
/// KGif behavior.
/// </summary>
public class KGifBehavior : KBehavior {
    
    
    /// <summary>
          /// The sprite.
          /// </summary>
          protected SpriteRenderer sprite;

          /// <summary>
          /// The UUID for the last gif image that was loaded.
          /// </summary>
          public string lastUUID { get; protected set; }

          /// <summary>
          /// The sprite game object.
          /// </summary>
          protected GameObject spriteGameObject;

          /// <summary>
          /// The rotation game object.
          /// </summary>
          protected GameObject rotationGameObject;

          /// <summary>
          /// Read-only access to the renderer on the "Rotation" child, the same object that carries
          /// the RBGifPlayer.
          /// </summary>
          public SpriteRenderer SpriteRend { get { return sprite; } }

          /// <summary>
          /// The gif change complete delegate.
          /// </summary>
          protected GifChangeCompleteDelegate gifChangeCompleteDelegate;

          /// <summary>
          /// The gif player on the sprite object.
          /// </summary>
          private RBGifPlayer gifPlayer;
          
        /// <summary>
      /// Delegate for when a gif has been changed.
      /// </summary>
      protected delegate void GifChangeCompleteDelegate();
      
      /// <summary>
      /// Setup the specified asset_uuid and scaleIn.
      /// </summary>
      /// <param name="asset_uuid">Asset UUID.</param>
      /// <param name="scaleIn">If set to <c>true</c> scale in.</param>
      protected virtual void SetSprite (string asset_uuid, bool scaleIn, bool recreateCollider) {
          // The UUID is stored before any check, so the property holds the requested value even
          // when loading stops early below; lastUUID is then read back from the property.
          SetProperty("GifUUID", asset_uuid);
          
          // In the editor a small spinner is spawned at the object while the GIF loads, and every
          // exit path below destroys it.
          GameObject spinner = null;
          if(environmentManager.IsEditor()) {
              GameObject spinnerGO = Resources.Load<GameObject>("EditorPrefabs/GUI/Spinner");
              spinner = Instantiate(spinnerGO, transform.position, Quaternion.identity);
              spinner.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
          }
          
          if (string.IsNullOrEmpty(asset_uuid))
          {
              this.lastUUID = (string)GetProperty("GifUUID").value;
              Destroy(spinner);
              return;
          }
          
          // The Equals(null) test also catches a renderer that Unity has destroyed but whose C#
          // reference is still set, since Unity objects compare equal to null once destroyed.
          if (sprite == null || sprite.Equals(null))
          {
              Destroy(spinner);
              return;
          }
          
          TextAsset gifAsset = Resources.Load<TextAsset> (string.Format ("Gifs/{0}", asset_uuid));

          // A gif that is not among the assets leaves the object without an image.
          if (gifAsset == null)
          {
              Destroy(spinner);
              return;
          }
          
          // The asset's raw bytes are read twice: once here to build a still of the first frame,
          // and again by the player in LoadFromBytes.
          Stream gifStream = new MemoryStream (gifAsset.bytes);
          RBGifDecoder.RBGifDecoder decoder = new RBGifDecoder.RBGifDecoder ();
          decoder.ReadGif (gifStream);

          // NextFrame must run before GetCurrentFrame so that the decoder holds the first frame
          // rather than no frame.
          decoder.NextFrame ();
          RBGifDecoder.RBGifFrame firstFrame = decoder.GetCurrentFrame ();

          // The frame image is loaded as raw RGBA32 data, four bytes per pixel, so a 100 by 80
          // frame needs 32000 bytes.
          Texture2D texture = new Texture2D (decoder.GetFrameWidth (), decoder.GetFrameHeight (), TextureFormat.RGBA32, false);
          texture.LoadRawTextureData (firstFrame.Image);
          texture.Apply ();

          // The pivot is the image centre and 300 pixels make one world unit, so a 600 pixel wide
          // frame is 2 units wide; the player is given the same 300 on the next step so its frames
          // match the still's size.
          sprite.sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f), 300f);
          Sprite still = sprite.sprite;

          gifPlayer.SetPixelPerUnit (300);

          gifPlayer.LoadFromBytes (gifAsset.bytes);

          // Once the player shows its own first frame the still is no longer drawn, so it and its
          // texture are released.
          if (sprite.sprite != still) {
              Destroy (still);
              Destroy (texture);
          }
         
          // The UUID is recorded only after a successful load, so lastUUID names the GIF that is
          // actually on screen.
          this.lastUUID = (string)GetProperty("GifUUID").value;
          Destroy(spinner);

          if (scaleIn) {
              StartCoroutine (ScaleIn ());
          }
    }
    
    /// <summary>
    /// Scale in the object.
    /// </summary>
    private IEnumerator ScaleIn()
    {
        // Shrinks the object to 0.8 and eases it back to full size over half a second, then
        // re-enables the collider.
        float time = 0.5f;
        float maxtime = time;
        gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 startScale = this.gameObject.transform.localScale;
        while (time > 0f) {
            time -= Time.deltaTime;
            // The factor goes from 1 down to 0 as time runs out, so the scale moves from
            // startScale to one; halfway, Sample(0.5) is about 0.086, giving a scale near 0.983.
            transform.localScale = Vector3.Lerp(Vector3.one, startScale, Sample(time / maxtime));
            yield return null;
        }
        
        CallRefreshManipulator();
        
        yield break;
    }
    
    /// <summary>
    /// Sample the specified factor.
    /// </summary>
    /// <param name="factor">Factor.</param>
    private float Sample(float factor)
    {
        // Clamping keeps the factor in 0..1 when the last frame pushes time below zero; Sample(1)
        // is 1 and Sample(0) is 0, with a sine ease that is then squared.
        float num = Mathf.Clamp01(factor);
        num = 1f - Mathf.Sin(Mathf.PI / 2f * (1f - num));
        num *= num;
        return num;
    }
    
    /// <summary>
    /// Refreshes the texture atlas.
    /// </summary>
    public void RefreshTextureAtlas(bool initialLoad) {
        // Reloads the GIF named by the stored GifUUID property without the scale-in animation.
        SetSprite((string)GetProperty("GifUUID").value, false, initialLoad);
    }
    

    /// <summary>
    /// Sets the sprite for object.
    /// </summary>
    /// <param name="asset_uuid">Asset_uuid.</param>
    public void SetSpriteForObject (string asset_uuid)
    {
        
        // The delegate is pointed at SpriteChangeComplete, which only clears it again.
        gifChangeCompleteDelegate = new GifChangeCompleteDelegate (SpriteChangeComplete);
        SetSprite(asset_uuid, false, true);
    }
    
    /// <summary>
    /// Handles the change complete.
    /// </summary>
    protected void SpriteChangeComplete ()
    {
        gifChangeCompleteDelegate = null;
    }

    /// <summary>
    /// Enables the collider again once scaling has finished.
    /// </summary>
    private void CallRefreshManipulator()
    {
        // Runs after the scale-in ends; objects without a 2D collider are left as they are.
        if (gameObject.GetComponent<Collider2D>())
        {
            gameObject.GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Setup the behavior.
    /// </summary>
    protected override void BehaviorSetup()
    {
        // The version array is what VersionUpgrade later receives as the deserialized version.
        behaviorName = "Gif";
        attributeMask = (KBehavior.BehaviorAttribute.ObjectBase);
        behaviorClassName = "KGifBehavior";
        version = new int[] { 2, 1, 0 };

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
        AddCategoryIcon("Gif", "Behaviors/Gif.png");

        // Existing children are looked up by name first, so running setup again on a saved or
        // duplicated object reuses its "Sprite" and "Rotation" children instead of adding more.
        if (this.transform.Find("Sprite") == null)
        {
            spriteGameObject = new GameObject("Sprite");
            spriteGameObject.transform.parent = gameObject.transform;
            spriteGameObject.transform.localPosition = Vector3.zero;
            spriteGameObject.transform.localEulerAngles = Vector3.zero;
            spriteGameObject.transform.localScale = Vector3.one;
            spriteGameObject.layer = gameObject.layer;
        }
        else
        {
            spriteGameObject = this.transform.Find("Sprite").gameObject;
        }

        // "Sprite" takes the flips through its scale and "Rotation" takes the image orientation
        // through its z angle; keeping them on separate objects lets each be set without
        // disturbing the other.
        if (spriteGameObject.transform.Find("Rotation") == null)
        {
            rotationGameObject = new GameObject("Rotation");
            rotationGameObject.transform.parent = spriteGameObject.transform;
            rotationGameObject.transform.localPosition = Vector3.zero;
            rotationGameObject.transform.localEulerAngles = Vector3.zero;
            rotationGameObject.transform.localScale = Vector3.one;
            rotationGameObject.layer = gameObject.layer;
        }
        else
        {
            rotationGameObject = spriteGameObject.transform.Find("Rotation").gameObject;
        }

        KSprite kSprite;

        if (rotationGameObject.GetComponent<KSprite>())
        {
            kSprite = rotationGameObject.GetComponent<KSprite>();
        }
        else
        {
            kSprite = (KSprite)rotationGameObject.AddComponent(typeof(KSprite));
        }
        // The KSprite on the rotation child is hooked to the base behavior's camera view delegate
        // by reference.
        kSprite.SetCallback(ref ThisSceneObject.baseBehavior.cameraViewDelegate);

        sprite = rotationGameObject.GetComponent<SpriteRenderer>();

        // The Foreground sorting layer is only set when the renderer is created here, so a reused
        // renderer keeps its layer.
        if (sprite == null)
        {
            sprite = rotationGameObject.AddComponent<SpriteRenderer>();
            sprite.sortingLayerName = "Foreground";
        }

        // The offset material is only assigned in play mode, with its offset reset to zero.
        if (Application.isPlaying && sprite != null)
        {
            sprite.material = Resources.Load<Material>("Materials/SpriteOffset");
            sprite.material.SetVector("_Offset", new Vector4(0, 0, 0, 0));
        }

        #region GalnoVo
        // The player lives on the same object as the renderer, which is why PropertyUpdated and
        // SetFrame can fetch it from the rotation child.
        if (sprite.gameObject.GetComponent<RBGifPlayer>()) {
            gifPlayer = sprite.gameObject.GetComponent<RBGifPlayer>();
        } else {
            gifPlayer = sprite.gameObject.AddComponent<RBGifPlayer>();
        }

        // The player starts with no loop, no autoplay, cached frames and its own time scale of
        // 1.5; playback is started later by the Active checker, not by autoplay.
        gifPlayer.Loop = false;
        gifPlayer.AutoPlay = false;
        gifPlayer.CacheFrames = true;

        gifPlayer.OverrideTimeScale = true;
        gifPlayer.TimeScale = 1.5f;
        #endregion

        KProperty kp;

        // The GIF's UUID is stored as a hidden text property, so it is saved with the object but
        // not shown in the inspector.
        kp = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "GifUUID", null);
        kp.showInInspector = false;
        AddProperty("GifUUID", kp);
        
        // Opacity is a percent from 0 to 100 in steps of 1; PropertyUpdated divides it by 100 to
        // get the alpha.
        Dictionary<string, object> opacityOptions = new Dictionary<string, object>();
        opacityOptions.Add("lowerBound", 0f);
        opacityOptions.Add("upperBound", 100f);
        opacityOptions.Add("stepSize", 1f);

        kp = new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100f, opacityOptions);
        kp.border = KProperty.BorderType.Dotted;
        AddProperty("Opacity", kp);

        // These options serve the ChangeOpacity action registered further down, allowing steps of
        // -10 to 10.
        Dictionary<string, object> changeOpacityOptions = new Dictionary<string, object>();
        changeOpacityOptions.Add("lowerBound", -10f);
        changeOpacityOptions.Add("upperBound", 10f);
        changeOpacityOptions.Add("stepSize", 0.1f);
        changeOpacityOptions.Add("units", "a");

        AddProperty("Flipped Horizontally",
            new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_horiz", false));
        
        AddAction("SetFlippedHorizontally",
            new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_horiz", false));
        
        AddProperty("Flipped Vertically",
            new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_vert", false));
        
        AddAction("SetFlippedVertically",
            new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_vert", false));

        AddAction("SetOpacity",
            new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100f));

        AddAction("ChangeOpacity",
           new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_change_opacity", 1f, changeOpacityOptions));

        AddProperty("Color",
            new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.white));

        AddAction("SetColor",
            new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.white));

        AddProperty("Image Orientation",
            new KProperty(KProperty.KPropertyGUI.Angle, "Appearance", "lbl_dsp_image_orient", 0.0f));

        // The collider shape is picked from three names, with Polygon as the default; any other
        // value also ends in the polygon branch of UpdateCollider.
        Dictionary<string, object> colliderOptions = new Dictionary<string, object>();
        string[] listMembers = new string[3] { "Box", "Circle", "Polygon" };
        colliderOptions.Add("listMembers", listMembers);

        AddProperty("Collider",
            new KProperty(KProperty.KPropertyGUI.List, "Appearance", "lbl_dsp_col", "Polygon", colliderOptions));

        // The depth is stored as hidden text starting at "unset", which does not parse as a
        // number, so PropertyUpdated leaves the sorting order alone until a number is set.
        kp = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        kp.showInInspector = false;
        AddProperty("Depth Index", kp);
        AddAction("SetDepthIndex",
            new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

        // The speed multiplier runs from 0x to 2x, matching the clamp used by the speed actions.
        Dictionary<string, object> multiplier_animation_speedOptions = new Dictionary<string, object>();
        multiplier_animation_speedOptions.Add("lowerBound", 0f);
        multiplier_animation_speedOptions.Add("upperBound", 2f);
        multiplier_animation_speedOptions.Add("stepSize", 0.1f);
        multiplier_animation_speedOptions.Add("units", "x");

        AddProperty("MultiplierAnimationSpeed",
            new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_multiplier_animation_speed", 1f, multiplier_animation_speedOptions));

        AddProperty("Loop",
            new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_loop", true));

        AddProperty("Active",
            new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));

        Dictionary<string, object> change_multiplier_animation_speedOptions = new Dictionary<string, object>();
        change_multiplier_animation_speedOptions.Add("lowerBound", -2f);
        change_multiplier_animation_speedOptions.Add("upperBound", 2f);
        change_multiplier_animation_speedOptions.Add("stepSize", 0.1f);
        change_multiplier_animation_speedOptions.Add("units", "x");

        // The set-frame slider offers values from 0 to 100, which SetFrame passes to the player
        // unchanged.
        Dictionary<string, object> frameOptions = new Dictionary<string, object>();
        frameOptions.Add("lowerBound", 0f);
        frameOptions.Add("upperBound", 100f);
        frameOptions.Add("stepSize", 1f);

        AddAction("SetMultiplierAnimationSpeed",
            new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_multiplier_anim_speed", 1f, multiplier_animation_speedOptions));

        AddAction("ChangeMultiplierAnimationSpeed",
            new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_multiplier_anim_speed", 0f, change_multiplier_animation_speedOptions));

        AddAction("SetActive",
            new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));

        AddAction("SetLoop",
            new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_loop", true));

        AddAction("SetFrame",
            new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_frame", 0f, frameOptions));

        AddCondition("IsPlaying",
            new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_is_playing", null));
    }
    
    #region Active
    /// <summary>
    /// Starting the behavior begins the per-frame Active checker; stopping it halts every coroutine
    /// on this behavior, including a running scale-in, and stops the player.
    /// </summary>
    protected override void RuntimeToggledLogic ()
    {
        if (behaviorRunning == true) {
            StartCoroutine (IEActiveChecker ());
        } else {
            base.StopAllCoroutines ();
            gifPlayer.Stop ();
        }
    }
    
    /// <summary>
    /// Polls the Active property every frame and only calls Play or Pause when the player's state
    /// differs, so repeated frames cause no repeated calls.
    /// </summary>
    private IEnumerator IEActiveChecker ()
    {
        while (true) {
            if ((bool)GetProperty ("Active").value == true) {
                if (gifPlayer.State != RBPlayingGifState.Playing) {
                    gifPlayer.Play ();
                }
            } else {
                if (gifPlayer.State == RBPlayingGifState.Playing) {
                    gifPlayer.Pause ();
                }
            }
            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Objects the added to scene.
    /// </summary>
    /// <param name="object_def">Object_def.</param>
    public override void ObjectAddedToScene(Dictionary<string, object> object_def)
    {
        // During a saved-state load nothing is done here, leaving the restored properties to drive
        // the object.
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }

        // Reapplies the GIF already stored on the object, without the scale-in.
        string asset_uuid = (string)GetProperty("GifUUID").value;
        SetSprite(asset_uuid, false, true);
    }
    
    /// <summary>
    /// Objects the added to scene.
    /// </summary>
    /// <param name="asset_uuid">Asset_uuid.</param>
    /// <param name="name">Name.</param>
    public override void ObjectAddedToScene (string asset_uuid, string name)
    {
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }

        // A newly placed GIF scales in and gets a depth one above the highest sort order in the
        // scene, e.g. 7 becomes 8, stored as text in Depth Index.
        if (asset_uuid != null) {
            SetSprite(asset_uuid, true, true);
        
            int sortOrderIndex = KBaseEnviromentManager.GetInstance().CurrentHighestSortOrderIndex();
            sortOrderIndex++;
            this.SetProperty("Depth Index", sortOrderIndex.ToString());
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Updates are ignored while the object is inactive in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            switch (propertyName)
            {
                case "Color":
                case "Opacity":
                    // A missing color is replaced with white before it is cast, since the cast
                    // below needs a value.
                    if (GetProperty("Color").value == null)
                    {
                        SetProperty("Color", Color.white);
                    }

                    float opacity = (float)GetProperty("Opacity").value;
                    Color color = (Color)GetProperty("Color").value;
                    // Opacity and color are applied together, so changing either one uses the
                    // current value of the other; opacity 50 gives alpha 0.5.
                    color.a = opacity / 100;
                    sprite.color = color;
                    break;
                case "Depth Index":
                    int depth;
                    // Text that does not parse leaves the sorting order as it is; a number is
                    // clamped to 0..100 and lowered by 1000 on the Background layer, so 150
                    // becomes 100 and then -900.
                    if (Int32.TryParse(GetProperty("Depth Index").value.ToString(), out depth))
                    {
                        depth = (depth > 100) ? 100 : depth;
                        depth = (depth < 0) ? 0 : depth;

                        KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();

                        String layer = ((string)(baseBehavior.GetProperty("Layer").value));
                        if (layer.Equals("Background"))
                        {
                            depth = depth - 1000;
                        }

                        if (sprite != null)
                        {
                            sprite.sortingOrder = depth;
                        }
                    }
                    break;
                case "GifUUID":
                    string gifUUID = (string)GetProperty("GifUUID").value;
                    
                    // An empty UUID keeps the current image rather than clearing it.
                    if (string.IsNullOrEmpty(gifUUID))
                    {
                        break;
                    }
                    
                    SetSprite(gifUUID, false, false);
                    
                    break;
                case "Flipped Horizontally":
                    // The flip sets the x scale to exactly -1 or 1 rather than negating it, so
                    // applying the same value twice gives the same result.
                    Vector2 scale = spriteGameObject.transform.localScale;
                    
                    if ((bool)GetProperty("Flipped Horizontally").value)
                    {
                        scale.x = -1f;
                    }
                    else
                    {
                        scale.x = 1f;
                    }
                    
                    spriteGameObject.transform.localScale = scale;
                    // Flips and orientation change the image's outline relative to the root, so
                    // the collider is rebuilt after each.
                    UpdateCollider();
                    break;
                case "Flipped Vertically":
                    Vector2 scale2 = spriteGameObject.transform.localScale;
                    
                    if ((bool)GetProperty("Flipped Vertically").value)
                    {
                        scale2.y = -1f;
                    }
                    else
                    {
                        scale2.y = 1f;
                    }
                    
                    spriteGameObject.transform.localScale = scale2;
                    UpdateCollider();
                    break;
                case "Image Orientation":
                    float angle = (float)GetProperty("Image Orientation").value;
                    Vector3 localEulerAngles = rotationGameObject.transform.localEulerAngles;
                    localEulerAngles.z = angle;
                    rotationGameObject.transform.localEulerAngles = localEulerAngles;
                    UpdateCollider();
                    break;
                case "Collider":
                    UpdateCollider();
                    break;
                case "MultiplierAnimationSpeed":
                    // Both playback settings are written to the player on the rotation child, the
                    // same component held in gifPlayer.
                    rotationGameObject.GetComponent<RBGifPlayer>().TimeScale = (float)GetProperty("MultiplierAnimationSpeed").value;
                    break;
                case "Loop":
                    rotationGameObject.GetComponent<RBGifPlayer>().Loop = (bool)GetProperty("Loop").value;
                    break;
            }
        }
    }

    /// <summary>
    /// Updates the collider.
    /// </summary>
    protected void UpdateCollider()
    {
        // Without an image there are no bounds or shape to fit, so the current collider stays as
        // it is.
        if (sprite.sprite == null)
        {
            return;
        }

        Collider2D collider = GetComponent<Collider2D>() == null ? gameObject.AddComponent<BoxCollider2D>() : GetComponent<Collider2D>();

        // The old collider's enabled, trigger and material settings are read before it is
        // destroyed, so the replacement collider behaves the same. An object without one gets a
        // plain box here first, so the replacement takes the default settings.
        bool enabled = collider.enabled;
        bool trigger = collider.isTrigger;
        PhysicsMaterial2D material = collider.sharedMaterial;

        string colliderType = (string)GetProperty("Collider").value;
        Collider2D activeCollider = null;

        // Box and circle sizes come from the sprite's bounds; the circle's radius is half the
        // bounds' width, so a 2 by 1 unit image gets radius 1.
        if (colliderType.Equals("Box"))
        {
            BoxCollider2D currentCollider = gameObject.AddComponent<BoxCollider2D>();
            float width = sprite.sprite.bounds.size.x;
            float height = sprite.sprite.bounds.size.y;

            currentCollider.size = new Vector2(width, height);
            activeCollider = currentCollider;
        }
        else if (colliderType.Equals("Circle"))
        {
            DestroyImmediate(gameObject.GetComponent<Collider2D>());
            CircleCollider2D currentCollider = gameObject.AddComponent<CircleCollider2D>();
            currentCollider.radius = sprite.sprite.bounds.size.x * 0.5f;
            activeCollider = currentCollider;
        }
        else
        {
            // Adding a polygon collider to the child that has the SpriteRenderer makes Unity trace
            // the sprite's outline; those paths are copied to the root and the traced collider is
            // then removed.
            PolygonCollider2D tracedCollider = rotationGameObject.AddComponent<PolygonCollider2D>();
            PolygonCollider2D currentCollider = gameObject.AddComponent<PolygonCollider2D>();
            
            // A trace with more than 10 paths is cut down to its first path only.
            currentCollider.pathCount = tracedCollider.pathCount > 10 ? 1 : tracedCollider.pathCount;
            
            for (int i = 0; i < currentCollider.pathCount; i++)
            {
                Vector2[] path = tracedCollider.GetPath(i);
                Vector2 scale = new Vector2(spriteGameObject.transform.localScale.x, spriteGameObject.transform.localScale.y);
                float rotation = rotationGameObject.transform.localEulerAngles.z;
                
                for (int j = 0; j < path.Length; j++)
                {
                    // Each point is rotated by the child's angle and then scaled by the flips;
                    // with a 90 degree angle and a horizontal flip, (0,1) rotates to (-1,0) and
                    // then becomes (1,0).
                    Vector3 point = path[j];
                    // take point and rotate about the local origin
                    point = Quaternion.AngleAxis(rotation, Vector3.forward) * point;
                    // take point and scale according to gameobject scale
                    point = new Vector2(point.x * scale.x, point.y * scale.y);
                    path[j] = point;
                }
                
                currentCollider.SetPath(i, path);
            }
            
            DestroyImmediate(tracedCollider);
            
            activeCollider = currentCollider;
        }

        // The old collider is removed only after the new one exists, and the saved enabled,
        // trigger and material values are then copied onto the new one.
        DestroyImmediate(collider);

        activeCollider.isTrigger = trigger;
        activeCollider.sharedMaterial = material;
        activeCollider.enabled = enabled;
    }
    
    /// <summary>
    /// Lists the GIF as the one asset this object needs, or returns an empty set when no UUID is
    /// stored.
    /// </summary>
    public override HashSet<KAsset> AssetList ()
    {
        string assetUUID = (string)GetProperty("GifUUID").value;
        HashSet<KAsset> set = new HashSet<KAsset>();
        
        if (assetUUID != null)
        {
            set.Add(new KAsset(assetUUID, KAsset.AssetType.Gif));
        }
        
        return set;
    }

    /// <summary>
    /// Any stored version is accepted as it is, with no properties changed.
    /// </summary>
    protected override void VersionUpgrade(int[] deserializedVersion)
    {
    }
    
    public void SetActive(bool b)
    {
        SetProperty("Active", b);
    }
    
    public void SetLoop(bool b)
    {
        SetProperty("Loop", b);
    }
    
    public void SetFrame(float f)
    {
        // Moves the player straight to the given frame value without going through a property, so
        // it is not saved with the object.
        rotationGameObject.GetComponent<RBGifPlayer>().SetFrame(f);
    }
    
    public void ChangeMultiplierAnimationSpeed(float f)
    {
        // Adds the step to the current multiplier and clamps to 0..2, so 1.9 plus 0.3 gives 2.0.
        SetProperty("MultiplierAnimationSpeed", Mathf.Clamp((float)GetProperty("MultiplierAnimationSpeed").value + f, 0.0f, 2.0f));
    }

    public void SetMultiplierAnimationSpeed(float f)
    {
        SetProperty("MultiplierAnimationSpeed", Mathf.Clamp(f, 0.0f, 2.0f));
    }
    
    public void SetOpacity(float a)
    {
        SetProperty("Opacity", a);
    }
    
    public void ChangeOpacity(float a)
    {
        // Clamps to the bounds stored on the Opacity property's options, so 95 plus 10 gives 100
        // and 5 minus 10 gives 0.
        SetProperty("Opacity", Mathf.Clamp((float)GetProperty("Opacity").value + a, (float)GetProperty("Opacity").GetOptionalParameter("lowerBound"), (float)GetProperty("Opacity").GetOptionalParameter("upperBound")));
    }
    
    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
    
    public void SetDepthIndex(string s)
    {
        SetProperty("Depth Index", s);
    }
    
    public void SetFlippedHorizontally(bool b)
    {
        SetProperty("Flipped Horizontally", b);
    }
    
    public void SetFlippedVertically(bool b)
    {
        SetProperty("Flipped Vertically", b);
    }

    /// <summary>
    /// Returns true when the playing state matches the argument: with true it checks for playing,
    /// with false it checks for paused or stopped.
    /// </summary>
    public bool IsPlaying(bool b)
    {
        if (b) return gifPlayer.State == RBPlayingGifState.Playing;
        else return !(gifPlayer.State == RBPlayingGifState.Playing);
    }
}
