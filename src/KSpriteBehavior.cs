/*
 * Gives a scene object a picture drawn by a SpriteRenderer, plus editable appearance properties,
 * actions and conditions, and a 2D collider shaped to match the picture. Setup builds or finds a
 * "Sprite" child and a "Rotation" grandchild. The child carries the flip as its scale. The
 * grandchild carries the orientation and holds the renderer. Property changes arrive through
 * PropertyUpdated, which recolors, reorders, flips, rotates or reloads the image, and most of
 * these then call UpdateCollider so the collider follows the current image, flip and rotation.
 * SetSprite loads the image by UUID from Resources, pads it with a clear margin when it has
 * transparent pixels, and records the applied UUID in lastUUID.
 */
using System.Collections.Generic;

using UnityEngine;

public class KSpriteBehavior : KBehavior
{
    /// <summary>
    /// In a freshly built hierarchy this renderer sits on the Rotation grandchild, and every color,
    /// sort order and image change is applied through it.
    /// </summary>
    protected SpriteRenderer sprite;
    /// <summary>
    /// spriteGameObject takes the flip as a negative local scale and rotationGameObject takes the
    /// image orientation as its local Z angle; UpdateCollider reads both to transform the traced
    /// outline.
    /// </summary>
    protected GameObject spriteGameObject, rotationGameObject;
    protected delegate void SpriteChangeCompleteDelegate();
    /// <summary>
    /// Assigned by SetSpriteForObject and cleared again by SpriteChangeComplete.
    /// </summary>
    protected SpriteChangeCompleteDelegate spriteChangeCompleteDelegate;

    /// <summary>
    /// UUID of the image last applied by SetSprite, read on the next change to tell a padded copy
    /// apart from the loaded asset before destroying the old sprite.
    /// </summary>
    public string lastUUID { get; protected set; }

    public SpriteRenderer SpriteRend
    {
        get { return sprite; }
    }

    protected override void BehaviorSetup()
    {
        behaviorName = "Sprite";
        attributeMask = BehaviorAttribute.ObjectBase;
        behaviorClassName = "KSpriteBehavior";
        version = new int[] { 2, 1, 0 };

        AddCategoryIcon("Appearance", "Behaviors/Appearance.png");

        // GetComponentInChildren also checks this object itself, so this branch runs only when no
        // renderer exists anywhere below; the else branch requires children named "Sprite" and
        // "Rotation" and a KSprite component, and without them the lookups there fail.
        if (gameObject.GetComponentInChildren<SpriteRenderer>() == null)
        {
            spriteGameObject = new GameObject("Sprite");
            spriteGameObject.transform.parent = gameObject.transform;
            spriteGameObject.transform.localPosition = Vector3.zero;
            spriteGameObject.transform.localEulerAngles = Vector3.zero;
            spriteGameObject.transform.localScale = Vector3.one;
            // Both children copy the parent's layer so cameras and physics treat them like the
            // parent.
            spriteGameObject.layer = gameObject.layer;

            rotationGameObject = new GameObject("Rotation");
            rotationGameObject.transform.parent = spriteGameObject.transform;
            rotationGameObject.transform.localPosition = Vector3.zero;
            rotationGameObject.transform.localEulerAngles = Vector3.zero;
            rotationGameObject.transform.localScale = Vector3.one;
            rotationGameObject.layer = gameObject.layer;

            // Initialize sprite if no prefab backing
            KSprite k = rotationGameObject.AddComponent<KSprite>();
            k.SetCallback(ref ((KSceneObject)ThisObject).baseBehavior.cameraViewDelegate);
            sprite = gameObject.GetComponent<SpriteRenderer>();

            if (sprite == null)
            {
                sprite = rotationGameObject.AddComponent<SpriteRenderer>();
                sprite.material = Resources.Load<Material>("Materials/SpriteOffset");
                sprite.sortingLayerName = "Foreground";
            }

        }
        else
        {

            sprite = gameObject.GetComponentInChildren<SpriteRenderer>();
            KSprite ks = gameObject.GetComponentInChildren<KSprite>();
            ks.SetCallback(ref ((KSceneObject)ThisObject).baseBehavior.cameraViewDelegate);
            spriteGameObject = transform.Find("Sprite").gameObject;
            rotationGameObject = spriteGameObject.transform.Find("Rotation").gameObject;

        }

        // Setup properties
        KProperty p = new KProperty(KProperty.KPropertyGUI.Sprite, "Appearance", "lbl_dsp_image", "change");
        // "Image" is a sprite picker whose default is the text "change"; the UUID of the picture
        // actually shown is kept in the hidden "SpriteUUID" property, which SetSprite writes.
        AddProperty("Image", p);

        KProperty p0 = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "SpriteUUID", null);
        p0.showInInspector = false;
        AddProperty("SpriteUUID", p0);

        // Opacity is stored as a percentage from 0 to 100 and is divided by 100 only when applied
        // as alpha in PropertyUpdated; ChangeOpacity clamps to these same bounds.
        Dictionary<string, object> opacityOptions = new Dictionary<string, object>();
        opacityOptions.Add("lowerBound", 0.0f);
        opacityOptions.Add("upperBound", 100.0f);
        opacityOptions.Add("stepSize", 1.0f);

        KProperty p1 = new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacityOptions);
        p1.border = KProperty.BorderType.Dotted;
        AddProperty("Opacity", p1);

        // ChangeOpacity deltas range from -10 to 10 in steps of 0.1.
        Dictionary<string, object> changeOpacityOptions = new Dictionary<string, object>();
        changeOpacityOptions.Add("lowerBound", -10.0f);
        changeOpacityOptions.Add("upperBound", 10.0f);
        changeOpacityOptions.Add("stepSize", 0.1f);
        changeOpacityOptions.Add("units", "a");

        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f));
        AddAction("ChangeOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_change_opacity", 1.0f, changeOpacityOptions));
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.white));

        // Depth Index is text that defaults to "unset"; PropertyUpdated skips values that do not
        // parse as an integer, so the sort order stays as it was until a number is set.
        KProperty p2 = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        p2.showInInspector = false;

        AddProperty("Depth Index", p2);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));

        AddProperty("Flipped Horizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_horiz", false));
        AddAction("SetFlippedHorizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_horiz", false));
        AddProperty("Flipped Vertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_vert", false));
        AddAction("SetFlippedVertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_vert", false));

        AddCondition("OpacityLessThan", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity_ls"));
        AddCondition("OpacityGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity_gr"));
        AddCondition("IsHorizontallyFlipped", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_horiz_flip"));
        AddCondition("IsVerticallyFlipped", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_vert_flip"));

        AddProperty("Image Orientation", new KProperty(KProperty.KPropertyGUI.Angle, "Appearance", "lbl_dsp_image_orient", 0.0f));

        // The default is "Polygon", and UpdateCollider treats any value other than "Box" or
        // "Circle" as polygon.
        Dictionary<string, object> colliderOptions = new Dictionary<string, object>();
        colliderOptions.Add("listMembers", new string[] {
                "Box",
                "Circle",
                "Polygon"
            });

        AddProperty("Collider", new KProperty(KProperty.KPropertyGUI.List, "Appearance", "lbl_dsp_col", "Polygon", colliderOptions));

    }

    /// <summary>
    /// While saved state is loading this returns at once; otherwise it reapplies the image named by
    /// the stored SpriteUUID.
    /// </summary>
    public override void ObjectAddedToScene(Dictionary<string, object> object_def)
    {
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }
        string uuid = (string)this.GetProperty("SpriteUUID").value;
        SetSprite(uuid, false, true);
    }

    /// <summary>
    /// A newly placed asset with a UUID gets its image and a Depth Index one above the scene's
    /// current highest sort order, so it draws on top; with a highest order of 7 it gets "8".
    /// </summary>
    public override void ObjectAddedToScene(string asset_uuid, string name)
    {
        if (KSavedStateManager.GetInstance().IsLoading)
        {
            return;
        }
        if (asset_uuid == null)
        {
            return;
        }

        SetSprite(asset_uuid, true, true);
        int depthIndex = KBaseEnviromentManager.GetInstance().CurrentHighestSortOrderIndex();
        depthIndex++;
        this.SetProperty("Depth Index", depthIndex.ToString());

    }

    /// <summary>
    /// Returns early when the UUID is null or no texture exists at the Resources path
    /// "Sprites/&lt;uuid&gt;"; the property has already been written by then, but the current
    /// sprite stays.
    /// </summary>
    protected virtual void SetSprite(string asset_uuid, bool scaleIn, bool recreateCollider)
    {
        this.SetProperty("SpriteUUID", asset_uuid);

        if (asset_uuid == null)
        {
            return;
        }

        Texture2D nTexture = Resources.Load<Texture2D>(string.Format("Sprites/{0}", asset_uuid));

        this.SetProperty("SpriteUUID", asset_uuid);

        if (nTexture == null)
        {
            return;
        }

        nTexture.wrapMode = TextureWrapMode.Clamp;

        Texture2D extendedTexture = null;
        // Padding is added only when some pixel is nearly transparent; the margin is 2.6% of the
        // longer side, rounded, so a 500 by 300 image gets a 13 pixel border and becomes 526 by
        // 326.
        if (IsFullTexture(nTexture))
        {
            extendedTexture = nTexture;
        }
        else
        {
            extendedTexture = AddMarginToTexture(nTexture, Mathf.RoundToInt(Mathf.Max(nTexture.width, nTexture.height) * 0.026f));
        }

        extendedTexture.wrapMode = TextureWrapMode.Repeat;
        // The sprite made for the previous picture is released, with its padded copy; an image
        // used as it is is the loaded asset itself and stays.
        if (lastUUID != null && this.sprite.sprite != null)
        {
            if (this.sprite.sprite.texture != Resources.Load<Texture2D>(string.Format("Sprites/{0}", lastUUID)))
                Destroy(this.sprite.sprite.texture);
            Destroy(this.sprite.sprite);
        }
        // The pivot is centered and 300 pixels make one world unit, so that 526-pixel-wide copy
        // spans about 1.75 units.
        this.sprite.sprite = Sprite.Create(extendedTexture, new Rect(0.0f, 0.0f, extendedTexture.width, extendedTexture.height), new Vector2(0.5f, 0.5f), 300, 0, SpriteMeshType.FullRect);


        if (Application.isPlaying)
        {
            //Remove glitchy scrolling offset.
            sprite.material.SetVector("_Offset", new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
        }

        this.UpdateCollider();
        // Recorded only after a successful swap, so the early returns leave lastUUID naming the
        // image still on screen.
        lastUUID = (string)this.GetProperty("SpriteUUID").value;

    }


    /// <summary>
    /// True only if every pixel has alpha of at least 0.05; the scan stops at the first pixel below
    /// that.
    /// </summary>
    private bool IsFullTexture(Texture2D oldTexture)
    {
        for (int x = 0; x < oldTexture.width; x++)
        {

            for (int y = 0; y < oldTexture.height; y++)
            {
                if (oldTexture.GetPixel(x, y).a < 0.05f)
                {
                    return false;
                }

            }
        }

        return true;

    }

    /// <summary>
    /// Builds a texture larger by margin on every side: border pixels are clear and each inner
    /// pixel (x, y) copies source pixel (x - margin, y - margin), so with margin 13 target column
    /// 13 takes source column 0; Apply uploads the pixels set in the loops.
    /// </summary>
    private Texture2D AddMarginToTexture(Texture2D oldTexture, int margin)
    {
        Texture2D newTexture = new Texture2D(oldTexture.width + margin * 2, oldTexture.height + margin * 2);

        for (int x = 0; x < newTexture.width; x++)
        {

            for (int y = 0; y < newTexture.height; y++)
            {
                if (x < margin || y < margin || x >= newTexture.width - margin || y >= newTexture.height - margin)
                {
                    newTexture.SetPixel(x, y, Color.clear);
                    continue;
                }
                newTexture.SetPixel(x, y, oldTexture.GetPixel(x - margin, y - margin));
            }
        }

        newTexture.Apply();
        return newTexture;

    }

    /// <summary>
    /// Refreshs the texture atlas.
    /// </summary>
    public void RefreshTextureAtlas(bool initialLoad)
    {
        // Reapplies the stored image, passing initialLoad on as the collider flag.
        this.SetSprite((string)this.GetProperty("SpriteUUID").value, false, initialLoad);
    }

    public void SetSpriteForObject(string asset_uuid)
    {

        // The delegate points at SpriteChangeComplete, which sets the field back to null.
        spriteChangeCompleteDelegate = new SpriteChangeCompleteDelegate(SpriteChangeComplete);
        this.SetSprite(asset_uuid, false, true);
    }

    protected void SpriteChangeComplete()
    {
        spriteChangeCompleteDelegate = null;
    }

    private void CallRefreshManipulator()
    {
        // Turns the root's 2D collider back on when there is one.
        if (gameObject.GetComponent<Collider2D>())
        {
            gameObject.GetComponent<Collider2D>().enabled = true;
        }
    }

    public override void PropertyUpdated(string propertyName)
    {
        // Updates are dropped while the object is inactive in the hierarchy, so a change made then
        // is not applied until the property is updated again.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        switch (propertyName)
        {
            case "Color":
            case "Opacity":

                // A null color is replaced with white before the cast below.
                if (GetProperty("Color").value == null)
                {
                    SetProperty("Color", Color.white);
                }


                float opacity = (float)this.GetProperty("Opacity").value;
                Color color = (Color)this.GetProperty("Color").value;
                // The stored color's own alpha is always overwritten; Opacity 40 with red gives
                // red at alpha 0.4.
                color.a = opacity / 100.0f;
                this.sprite.color = color;
                break;
            case "Depth Index":
                int index;
                if (GetProperty("Depth Index") != null)
                {
                    if (int.TryParse(GetProperty("Depth Index").value.ToString(), out index))
                    {
                        // The index is clamped to 0..100, and objects whose base behavior is on
                        // the "Background" layer are shifted down by 1000, so 40 becomes -960 and
                        // every background object sorts behind every clamped foreground one.
                        index = index > 100 ? 100 : index;
                        index = index < 0 ? 0 : index;

                        KBaseBehavior selfBaseBehavior = this.GetComponent<KBaseBehavior>();
                        string layer = (string)selfBaseBehavior.GetProperty("Layer").value;
                        if (layer.Equals("Background"))
                        {
                            index -= 1000;
                        }
                        if (this.sprite != null)
                            this.sprite.sortingOrder = index;
                    }
                }
                break;

            case "Flipped Horizontally":
                // Only the X scale of the Sprite child is set, to -1 or 1; the collider is rebuilt
                // because the traced outline is multiplied by this scale.
                Vector2 ls = spriteGameObject.transform.localScale;

                if ((bool)GetProperty("Flipped Horizontally").value)
                {
                    ls.x = -1.0f;
                }
                else
                {
                    ls.x = 1.0f;
                }

                spriteGameObject.transform.localScale = ls;
                UpdateCollider();

                break;

            case "Flipped Vertically":
                Vector2 ls2 = spriteGameObject.transform.localScale;

                if ((bool)GetProperty("Flipped Vertically").value)
                {
                    ls2.y = -1.0f;
                }
                else
                {
                    ls2.y = 1.0f;
                }

                spriteGameObject.transform.localScale = ls2;
                UpdateCollider();

                break;

            case "Image Orientation":
                // The angle goes on the Rotation grandchild, which sits under the flipped child,
                // so the image is rotated first and flipped second.
                float orientationDegrees = (float)GetProperty("Image Orientation").value;

                Vector3 localEulerAngles = rotationGameObject.transform.localEulerAngles;
                localEulerAngles.z = orientationDegrees;
                rotationGameObject.transform.localEulerAngles = localEulerAngles;
                UpdateCollider();
                break;

            case "SpriteUUID":
                // An empty UUID keeps the current image; otherwise the image is reloaded without
                // the collider flag set.
                string newUUID = (string)GetProperty("SpriteUUID").value;
                if (string.IsNullOrEmpty(newUUID))
                {
                    break;
                }

                SetSprite(newUUID, false, false);
                break;


            case "Collider":
                UpdateCollider();
                break;
        }
    }

    /// <summary>
    /// Does nothing while there is no image. The old collider's enabled state, trigger flag and
    /// physics material are carried over to the replacement, so switching shape keeps those
    /// settings.
    /// </summary>
    protected void UpdateCollider()
    {
        if (sprite.sprite == null)
        {
            return;
        }
        // An object without a collider gets a plain box here first, so the new one takes the
        // default settings.
		Collider2D oldCollider = this.GetComponent<Collider2D>() == null ? this.gameObject.AddComponent<BoxCollider2D>() : this.GetComponent<Collider2D>();
        bool wasEnabled = oldCollider.enabled;
        bool isTrigger = oldCollider.isTrigger;
        PhysicsMaterial2D sharedMaterial = oldCollider.sharedMaterial;

        string type = (string)GetProperty("Collider").value;
        Collider2D newCollider = null;

        if (type.Equals("Box"))
        {
            // The box takes the sprite's bounds, which include any added margin and ignore flip
            // and orientation.
            BoxCollider2D boxCollider = gameObject.AddComponent<BoxCollider2D>();
            float width = sprite.sprite.bounds.size.x;
            float height = sprite.sprite.bounds.size.y;
            boxCollider.size = new Vector2(width, height);
            newCollider = boxCollider;

        }
        else if (type.Equals("Circle"))
        {
            // The existing collider is removed before the circle is added; its radius is half the
            // sprite width, so a 1.75-unit-wide sprite gets 0.875.
            DestroyImmediate(gameObject.GetComponent<Collider2D>());
            CircleCollider2D circleCollider = gameObject.AddComponent<CircleCollider2D>();
            circleCollider.radius = sprite.sprite.bounds.size.x * 0.5f;
            newCollider = circleCollider;
        }
        else
        {
            // A PolygonCollider2D added beside the SpriteRenderer is traced from the sprite's
            // outline by Unity; its paths are copied onto the root and the tracing collider is
            // then destroyed.
            PolygonCollider2D tracedCollider = rotationGameObject.AddComponent<PolygonCollider2D>();
            PolygonCollider2D newPolygonCollider = gameObject.AddComponent<PolygonCollider2D>();
            //dupe
            newPolygonCollider.pathCount = tracedCollider.pathCount > 10 ? 1 : tracedCollider.pathCount;

            for (int j = 0; j < newPolygonCollider.pathCount; j++)
            {
                Vector2[] path = tracedCollider.GetPath(j);
                Vector2 scale = new Vector2(spriteGameObject.transform.localScale.x, spriteGameObject.transform.localScale.y);
                float rotation = rotationGameObject.transform.localEulerAngles.z;

                for (int i = 0; i < path.Length; i++)
                {
                    Vector3 pathSegment = path[i];
                    // Each point is rotated by the orientation and then multiplied by the Sprite
                    // child's scale, the same order the two transforms apply; point (1, 0) at 90
                    // degrees becomes (0, 1), and a vertical flip then makes it (0, -1).
                    pathSegment = (Quaternion.AngleAxis(rotation, Vector3.forward) * pathSegment);

                    pathSegment = new Vector2(pathSegment.x * scale.x, pathSegment.y * scale.y);
                    path[i] = pathSegment;
                }
                newPolygonCollider.SetPath(j, path);
            }

            DestroyImmediate(tracedCollider);
            newCollider = newPolygonCollider;
        }
        // The old collider is destroyed only after its settings were read, and the new one then
        // takes them over.
        DestroyImmediate(oldCollider);
        newCollider.isTrigger = isTrigger;
        newCollider.sharedMaterial = sharedMaterial;

        newCollider.enabled = wasEnabled;
    }

    public void SetImage(string spriteName)
    {
        this.SetProperty("Image", spriteName);
    }

    public void SetOpacity(float a)
    {
        this.SetProperty("Opacity", a);
    }

    public void ChangeOpacity(float a)
    {
        // The sum is clamped to the slider bounds, so 95 plus 10 stores 100 and 3 minus 10 stores
        // 0.
        this.SetProperty("Opacity", Mathf.Clamp(
            (float)this.GetProperty("Opacity").value + a,
            (float)this.GetProperty("Opacity").GetOptionalParameter("lowerBound"),
            (float)this.GetProperty("Opacity").GetOptionalParameter("upperBound")));
    }

    public void SetColor(Color c)
    {
        this.SetProperty("Color", c);
    }

    public void SetDepthIndex(string s)
    {
        this.SetProperty("Depth Index", s);
    }

    public void SetFlippedHorizontally(bool b)
    {
        this.SetProperty("Flipped Horizontally", b);
    }

    public void SetFlippedVertically(bool b)
    {
        this.SetProperty("Flipped Vertically", b);
    }

    /// <summary>
    /// Compares the stored percentage, not the renderer's alpha.
    /// </summary>
    public bool OpacityLessThan(float f)
    {
        return (float)this.GetProperty("Opacity").value < f;
    }

    public bool OpacityGreaterThan(float f)
    {
        return (float)this.GetProperty("Opacity").value > f;
    }

    /// <summary>
    /// These conditions hold when the flip state equals the argument, so passing false tests for an
    /// unflipped image.
    /// </summary>
    public bool IsHorizontallyFlipped(bool b)
    {
        return (bool)this.GetProperty("Flipped Horizontally").value == b;
    }

    public bool IsVerticallyFlipped(bool b)
    {
        return (bool)this.GetProperty("Flipped Vertically").value == b;
    }

    public override HashSet<KAsset> AssetList()
    {
        // Lists the one sprite asset named by SpriteUUID, or returns an empty set when the UUID is
        // null.
        string spriteUUID = (string)this.GetProperty("SpriteUUID").value;
        HashSet<KAsset> s = new HashSet<KAsset>();
        if (spriteUUID != null)
        {
            s.Add(new KAsset(spriteUUID, KAsset.AssetType.Sprite));
        }
        return s;
    }

    protected override void VersionUpgrade(int[] deserializedVersion)
    {
        // Do nothing
    }
}
