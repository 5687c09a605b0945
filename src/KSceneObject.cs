/*
 * A scene object that makes sure it carries a KBaseBehavior, a 2D collider and a 2D rigidbody, and
 * exposes the base behavior's properties and the rigidbody's motion. Awake and Init both attach
 * the missing parts, and Init also initializes the base behavior. Motion values cross a factor of
 * 10 between caller units and rigidbody units, multiplied going in and divided coming out. Each
 * runtime switch reconfigures the rigidbody through the SetRuntimeDerivied hook.
 */
using System;
using WyrmTale;
using UnityEngine;

public class KSceneObject : KObject
{
    [HideInInspector]
    public KBaseBehavior baseBehavior = null;

    Rigidbody2D objRigidbody2D;
    const float worldScale = 10.0f;

    //Get reference to the internally attatched objects, create them if they don't already exist
    void Awake()
    {
        baseBehavior = gameObject.GetComponent<KBaseBehavior>();
        if (baseBehavior == null)
        {
            baseBehavior = gameObject.AddComponent<KBaseBehavior>();
        }
        
        if (gameObject.GetComponent<Collider2D>() == null)
        {
            gameObject.AddComponent<BoxCollider2D>();
        }
        
        if (gameObject.GetComponent<Rigidbody2D>() == null)
        {
            objRigidbody2D = gameObject.AddComponent<Rigidbody2D>();
            // Only a newly added rigidbody is configured here; an existing one keeps its settings
            // until SetRuntimeDerivied runs.
            ConfigureRigidbody();
        }
        else
        {
            objRigidbody2D = gameObject.GetComponent<Rigidbody2D>();
        }
    }

    //Just like awake, but also initializes the base behavior
    public void Init()
    {
        baseBehavior = gameObject.GetComponent<KBaseBehavior>();
        if (baseBehavior == null)
        {
            baseBehavior = gameObject.AddComponent<KBaseBehavior>();
        }
		// Init(null) runs on every Init call, also for a base behavior that already existed.
		baseBehavior.Init(null);
        // As in Awake, any Collider2D counts, so an object with another shape keeps it alone.
        if (gameObject.GetComponent<Collider2D>() == null)
        {
            gameObject.AddComponent<BoxCollider2D>();
        }

        if (gameObject.GetComponent<Rigidbody2D>() == null)
        {
            objRigidbody2D = gameObject.AddComponent<Rigidbody2D>();
            ConfigureRigidbody();
        }
        else
        {
            objRigidbody2D = gameObject.GetComponent<Rigidbody2D>();
        }
    }

    public void ConfigureRigidbody()
    {
        //Set up rigidbody to have as little influence on the object as possible
        objRigidbody2D.isKinematic = true;
        objRigidbody2D.velocity = Vector2.zero;
        objRigidbody2D.angularVelocity = 0.0f;
        objRigidbody2D.gravityScale = 0.0f;
        objRigidbody2D.freezeRotation = false;
    }

    protected override void SetRuntimeDerivied(bool isRunning)
    {
        // KObject.SetRuntime calls this for both true and false, so after every switch the
        // rigidbody is kinematic with zero velocity and spin.
        ConfigureRigidbody();
    }

    #region Base Behavior Getters and Setters
    public override string Name
    {
        get
        {
            // Without a base behavior the GameObject name is returned; the setter has no such
            // fallback and always writes the Name property.
            if (baseBehavior != null)
            {
                return baseBehavior.Name();
            }
            return gameObject.name;
        }
        set
        {
            baseBehavior.SetProperty("Name", value);
        }
    }

    public bool ShowInInspector
    {
        get
        {
            // These flags are unboxed from the base behavior's properties as bool, so each such
            // property must hold a bool.
            return (bool)baseBehavior.GetProperty("ShowInInspector").value;
        }
        set
        {
            baseBehavior.SetProperty("ShowInInspector", value);
        }
    }

    public bool AllowNewBehaviors
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowNewBehaviors").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowNewBehaviors", value);
        }
    }

    public bool AllowNewEvents
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowNewEvents").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowNewEvents", value);
        }
    }

    public bool AllowNewDuplication {
        get {
            return (bool)baseBehavior.GetProperty ("AllowNewDuplication").value;
        }
        set {
            baseBehavior.SetProperty ("AllowNewDuplication", value);
        }
    }

    public bool AllowRemoval
    {
        get
        {
            return (bool)baseBehavior.GetProperty("AllowRemoval").value;
        }
        set
        {
            baseBehavior.SetProperty("AllowRemoval", value);
        }
    }

    public string Class
    {
        get
        {
            // A missing Group property gives null; a present one has its value cast to String.
            if (baseBehavior.GetProperty("Group") != null)
            {
                return (String)baseBehavior.GetProperty("Group").value;
            }
            return null;
        }
        set
        {
            baseBehavior.SetProperty("Group", value);
        }
    }
#endregion
    //Gets the objects velocity with the helper's unit to game world unit conversion factored in
    public Vector2 Velocity
    {
        get
        {
            // For example, a rigidbody velocity of (20, 0) reads as (2, 0), and setting (2, 0)
            // stores (20, 0).
            return objRigidbody2D.velocity / worldScale;

        }
        set
        {
            objRigidbody2D.velocity = value * worldScale;
        }
    }

    //Functions to add force to the object, factoring in unit conversion
    public void AddForce(Vector2 force)
    {
        objRigidbody2D.AddForce(force * worldScale);
    }

    public void AddRelativeForce(Vector2 force)
    {
        objRigidbody2D.AddRelativeForce(force * worldScale);
    }

    public void AddTorque(float force)
    {
        // Torque uses the same factor, so 0.5 becomes 5.
        objRigidbody2D.AddTorque(force * worldScale);
    }

    public void MovePosition(Vector2 newPos)
    {
        // The target is scaled too: (1.5, -2) moves the rigidbody to (15, -20).
        objRigidbody2D.MovePosition(newPos * worldScale);
    }
}
