/*
 * Scrolls the texture of each SpriteRenderer under this object by moving its material's _Offset
 * vector every frame. BehaviorSetup registers the Active, ScrollSpeed and ScrollDirection
 * properties and the actions that change them. Update reads those properties, advancing the
 * offsets while the behavior runs and Active is true, and zeroing them otherwise.
 * RuntimeToggledLogic, StartScroll and StopScroll switch the sprite textures between Repeat and
 * Clamp wrapping.
 */
using UnityEngine;
using System.Collections.Generic;

public class KScrollableTexture : KBehavior {

    public KScrollableTexture () {}

    protected override void BehaviorSetup () {
        behaviorName = "Scrollable Texture";
        attributeMask = BehaviorAttribute.AdditionalFunctionality;
        behaviorClassName = "KScrollableTexture";
        version = new[] { 2, 0, 0 };
        AddCategoryIcon(behaviorName, "Behaviors/b_scrollable.png");

        // The angle metadata carries only a units label and is shared by the ScrollDirection
        // property and the ChangeScrollDirection action.
        Dictionary<string, object> angle = new Dictionary<string, object>();
        angle.Add("units", "degrees");

        // Slider bounds of 0 to 10 in steps of 0.01, shared by the ScrollSpeed property and the
        // ChangeScrollSpeed action.
        Dictionary<string, object> velocity = new Dictionary<string, object>();
        velocity.Add("lowerBound", 0f);
        velocity.Add("upperBound", 10f);
        velocity.Add("stepSize", 0.01f);
        velocity.Add("units", "m/s");

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        AddProperty("ScrollSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_scrolltexture_speed", 0f, velocity));
        AddProperty("ScrollDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_scrolltexture_direction", 0f, angle));
        AddAction("ChangeScrollSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_scrolltexture_speed", 6f, velocity));
        AddAction("ChangeScrollDirection", new KProperty(KProperty.KPropertyGUI.Angle, behaviorName, "lbl_dsp_change_scrolltexture_direction", 6f, angle));
        AddAction("StopScroll", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_stop_scrolltexture"));
        AddAction("StartScroll", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_start_scrolltexture"));
        AddAction("ChangeScrollSpeedOverTime", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_change_srolltexture_speed_over_time", 6f));
    }

    void Update() {
        // Queried every frame, so children added or removed are picked up. The array is typed
        // Renderer but holds SpriteRenderers, which the first loop casts back.
        Renderer[] srs = GetComponentsInChildren<SpriteRenderer>();
        // Either condition stops scrolling, and the early return skips reading the direction and
        // speed.
        if(!behaviorRunning || !(bool)GetProperty("Active").value) {
            foreach(SpriteRenderer sr in srs) {
                sr.material.SetVector("_Offset", new Vector4(0, 0, 0, 0)); //reset to start position
            }
            return;
        }
        var scrollDirection = (float)GetProperty("ScrollDirection").value;
        var scrollSpeed = (float)GetProperty("ScrollSpeed").value;

        // Rotates the +X unit vector by scrollDirection degrees about Z. For example, 0 gives
        // (1,0) and 90 gives about (0,1).
        Vector3 direction = Quaternion.AngleAxis(scrollDirection, Vector3.forward) * Vector3.right;
        foreach(Renderer renderer in srs) {
            // Subtracts direction times speed times frame time from the current offset. For
            // example, speed 2, direction 0 and deltaTime 0.5 lower x by 1. The z and w components
            // are always written as 0.
            renderer.material.SetVector("_Offset", new Vector4(renderer.material.GetVector("_Offset").x + -direction.x * scrollSpeed * Time.deltaTime,
                                                               renderer.material.GetVector("_Offset").y + -direction.y * scrollSpeed * Time.deltaTime,
                                                               0,
                                                               0)
                                        );

        }
    }

    /// <summary>
    /// Repeat wrapping is set only when the behavior is running and Active is true; every other
    /// case gets Clamp.
    /// </summary>
    protected override void RuntimeToggledLogic () {
        Renderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        if(behaviorRunning && (bool)GetProperty("Active").value) {
            foreach(SpriteRenderer sr in spriteRenderers) {
                sr.sprite.texture.wrapMode = TextureWrapMode.Repeat;
            }
        } else {
            foreach(SpriteRenderer sr in spriteRenderers) {
                sr.sprite.texture.wrapMode = TextureWrapMode.Clamp;
            }
        }
    }

    /// <summary>
    /// Changes the scroll speed.
    /// </summary>
    public void ChangeScrollSpeed(float f) {
        // Update reads the new speed on the next frame.
        SetProperty("ScrollSpeed", f);
    }

    /// <summary>
    /// Changes the scroll direction.
    /// </summary>
    public void ChangeScrollDirection(float f) {
        // Update reads the new angle, in degrees, on the next frame.
        SetProperty("ScrollDirection", f);
    }

    /// <summary>
    /// Changes the scroll speed over time.
    /// </summary>
    public void ChangeScrollSpeedOverTime(float f) {
        // f is divided by 100 and scaled by frame time. For example, f=50 at deltaTime 0.02 adds
        // 0.5*0.02=0.01, so repeated per-frame calls accumulate to 0.5 per second.
        var speedChange = f/100f * Time.deltaTime;
        var speed = (float)GetProperty("ScrollSpeed").value + speedChange;
        SetProperty("ScrollSpeed", speed);
    }

    /// <summary>
    /// Stops the scroll.
    /// </summary>
    public void StopScroll() {
        // With Active false, Update zeroes the offsets from the next frame on. The wrap mode is
        // clamped here straight away.
        SetProperty("Active", false);
        Renderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer sr in spriteRenderers) {
            sr.sprite.texture.wrapMode = TextureWrapMode.Clamp;
        }
    }

    /// <summary>
    /// Starts the scroll.
    /// </summary>
    public void StartScroll() {
        // With Active true, Update resumes offsetting only while behaviorRunning holds. Wrapping
        // is set to Repeat regardless.
        SetProperty("Active", true);
        Renderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer sr in spriteRenderers) {
            sr.sprite.texture.wrapMode = TextureWrapMode.Repeat;
        }
    }

}
