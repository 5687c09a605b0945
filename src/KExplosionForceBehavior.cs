/*
 * Gives a scene object an on-demand radial push. Explode finds every 2D collider inside a circle
 * around the object and applies explosion force to each one that has a Rigidbody2D. Power and
 * Radius are editor sliders. The set actions and comparison conditions registered in setup reach
 * them by method name, and they read or write the same stored property values.
 */
using System.Collections.Generic;
using UnityEngine;

public class KExplosionForceBehavior : KBehavior
{
    protected override void BehaviorSetup()
    {
        behaviorName = "Explosion Force";
        attributeMask = BehaviorAttribute.AdditionalFunctionality;

        behaviorClassName = "KExplosionForceBehavior";
        version = new int[]{2, 0, 0};

        AddCategoryIcon(behaviorName, "Behaviors/b_physics.png");

        // Shared by the Power property, its set action and both of its conditions, so all four
        // show the same 1 to 1000 slider.
        Dictionary<string, object> powerOptions = new Dictionary<string, object>
        {
            { "lowerBound", 1f },
            { "upperBound", 1000f },
            { "stepSize", 1f },
            { "units", "N" }
        };

        AddProperty("Power", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_power", 500f,
            powerOptions));

        AddAction("SetPower", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_power",500f,
            powerOptions));
        AddCondition("IsPowerGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_is_power_gr",null,
            powerOptions));
        AddCondition("IsPowerLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_is_power_ls", null,
            powerOptions));

        // Radius gets its own bounds of 0.5 to 50 in half steps, shared the same way by its
        // property, action and conditions.
        Dictionary<string, object> radiusOptions = new Dictionary<string, object>
        {
            { "lowerBound", 0.5f },
            { "upperBound", 50f },
            { "stepSize", 0.5f },
            { "units", "m" }
        };

        AddProperty("Radius", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_rad", 5f,
            radiusOptions));
        AddAction("SetRadius", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_rad", 5f,
            radiusOptions));
        AddCondition("IsRadiusGreaterThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_is_rad_gr", null,
            radiusOptions));
        AddCondition("IsRadiusLessThan", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_is_rad_ls", null,
            radiusOptions));

        AddAction("Explode", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_explode"));
    }

    public void Explode()
    {
        // Stored values are multiplied by 10 before use. The default Radius of 5 searches 50 world
        // units, and the default Power of 500 passes 5000 as the force.
        float radius = (float)GetProperty("Radius").value * 10;
        float power = (float)GetProperty("Power").value * 10;
        Vector2 explosionPosition = transform.position;

        // The circle is centred on this object's own position, so its own collider can be among
        // the hits.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(explosionPosition, radius);
        foreach (Collider2D hit in colliders)
        {
            // Entries that Unity reports as destroyed test false and are skipped, and colliders
            // without a Rigidbody2D are ignored.
            if (hit && hit.GetComponent<Rigidbody2D>())
            {
                hit.GetComponent<Rigidbody2D>().AddExplosionForce(power, explosionPosition, radius);
            }
        }
    }

    public void SetPower(float f)
    {
        SetProperty("Power",f);
    }
    public void SetRadius(float f)
    {
        SetProperty("Radius", f);
    }

    public bool IsPowerGreaterThan(float f)
    {
        // The comparison conditions test the stored, unscaled values, not the multiplied ones used
        // by Explode.
        return (float)GetProperty("Power").value > f;
    }

    public bool IsPowerLessThan(float f)
    {
        return (float)GetProperty("Power").value < f;
    }
    public bool IsRadiusGreaterThan(float f)
    {
        return (float)GetProperty("Radius").value > f;
    }

    public bool IsRadiusLessThan(float f)
    {
        return (float)GetProperty("Radius").value < f;
    }
}
