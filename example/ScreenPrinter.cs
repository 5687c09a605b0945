/*
 * Builds the final screen report as text. The public Describe writes a line each for the camera,
 * the background and, if present, the sound-effect source, and then calls the recursive Describe
 * for each object under Root and UIRoot and for each particle system with no parent. Positions are
 * given in the local space of the top object passed in, so they are in Root or UIRoot units, not
 * world units. N, V and C keep the number format the same on every machine.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the screen shows after the last frame: the camera, the background, then every active
/// object under Root and UIRoot with its place, look, text, sound, particles, body and joints, then the
/// particle effects left at the top of the scene.</summary>
public static partial class ExampleScene
{
    /// <summary>
    /// Up to two decimals with trailing zeros dropped: 2f gives "2", 1.5f gives "1.5" and 0.126f
    /// gives "0.13".
    /// </summary>
    static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
    /// <summary>
    /// Only x and y are printed; z is left out.
    /// </summary>
    static string V(Vector3 v) { return "(" + N(v.x) + ", " + N(v.y) + ")"; }
    static string C(Color c) { return "(" + N(c.r) + ", " + N(c.g) + ", " + N(c.b) + ", " + N(c.a) + ")"; }

    public static string Describe()
    {
        var sb = new StringBuilder();
        Camera cam = Camera.main;
        sb.Append("camera pos=" + V(cam.transform.position) + " angle=" + N(cam.transform.eulerAngles.z) + " size=" + N(cam.orthographicSize) + "\n");
        SpriteRenderer bg = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();
        sb.Append("background color=" + C(bg.color) + " image=" + (bg.sprite != null && bg.sprite.texture != null ? bg.sprite.texture.name : "none") + "\n");
        // The AudioSource only exists once AudioManager.Play has run, so until the first effect
        // plays this line is not printed.
        AudioSource effects = Object.FindObjectOfType<GalnoVo.AudioManager>()?.GetComponent<AudioSource>();
        if (effects != null) sb.Append("sound effect=" + (effects.isPlaying ? "playing " + effects.clip.name : "stopped") + "\n");
        foreach (string tag in new[] { "Root", "UIRoot" })
        {
            Transform top = GameObject.FindGameObjectWithTag(tag).transform;
            // The background already has its own line, so it is skipped here; the other children
            // start at depth 0.
            foreach (Transform child in top) if (!child.CompareTag("Background")) Describe(child, top, 0, sb);
        }
        // Particle effects left at the top of the scene, in the units of Root.
        Transform units = GameObject.FindGameObjectWithTag("Root").transform;
        foreach (ParticleSystem ps in Object.FindObjectsOfType<ParticleSystem>())
            if (ps.transform.parent == null) Describe(ps.transform, units, 0, sb);
        return sb.ToString();
    }

    // The way a particle system emits (its local z axis) as an angle on the screen, when it is turned into the screen plane.
    static string Flow(Transform t)
    {
        Vector3 d = t.rotation * Vector3.forward;
        // If less than 0.1 of the axis lies in the screen plane (squared length under 0.01),
        // nothing is printed. Otherwise the angle is counterclockwise from +x and brought into 0
        // to 360: a direction of (0, -1) gives atan2 of -90, and (-90 + 360) % 360 gives 270.
        return d.x * d.x + d.y * d.y < 0.01f ? "" : " flow=" + N((Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + 360f) % 360f);
    }

    static void Describe(Transform t, Transform top, int depth, StringBuilder sb)
    {
        GameObject go = t.gameObject;
        // An inactive parent makes its children inactive in the hierarchy too, so this return
        // skips the whole subtree.
        if (!go.activeInHierarchy) return;
        // For example, world position (25, 0) under Root, which is scaled by 10, prints as (2.5,
        // 0). The angle is the world z angle, but the scale is the local one.
        Vector3 pos = top.InverseTransformPoint(t.position);
        sb.Append(new string(' ', 2 * depth) + go.name + " pos=" + V(pos) + " angle=" + N(t.eulerAngles.z) + " scale=" + V(t.localScale));
        Renderer r = go.GetComponent<Renderer>();
        Graphic g = go.GetComponent<Graphic>();
        if (r != null) sb.Append(r.enabled ? " shown" : " hidden");
        else if (g != null) sb.Append(g.enabled ? " shown" : " hidden");
        if (r != null && r.sortingOrder != 0) sb.Append(" order=" + r.sortingOrder);
        if (r is SpriteRenderer sr)
        {
            Texture2D tex = sr.sprite == null ? null : sr.sprite.texture;
            // A texture made in code has no name: its size and middle pixel tell what it shows.
            sb.Append(" sprite=" + (sr.sprite == null ? "none" : tex == null ? "blank" : !string.IsNullOrEmpty(tex.name) ? tex.name
                : tex.width + "x" + tex.height + C(tex.GetPixel(tex.width / 2, tex.height / 2))));
            sb.Append(" color=" + C(sr.color));
            Vector4 offset = sr.material.GetVector("_Offset");
            if (offset.x != 0 || offset.y != 0) sb.Append(" offset=(" + N(offset.x) + ", " + N(offset.y) + ")");
        }
        if (r is TrailRenderer trail)
            sb.Append(" trail time=" + N(trail.time) + " width=" + N(trail.startWidth) + ".." + N(trail.endWidth) + " tint=" + C(trail.material.GetColor("_TintColor")));
        TMP_Text text = go.GetComponent<TMP_Text>();
        // TMP_Text is itself a Graphic, so its text and colour take the place of the plain Graphic
        // colour.
        if (text != null) sb.Append(" text=\"" + text.text + "\" color=" + C(text.color));
        else if (g != null) sb.Append(" color=" + C(g.color));
        if (text != null && text.enableVertexGradient) sb.Append(" gradient=" + C(text.colorGradient.topLeft) + "/" + C(text.colorGradient.bottomLeft));
        foreach (AudioSource audio in go.GetComponents<AudioSource>())
            sb.Append(" sound=" + (audio.isPlaying ? "playing " + (audio.clip != null ? audio.clip.name : "") : "stopped") + (audio.volume != 1 ? " volume=" + N(audio.volume) : ""));
        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        if (ps != null)
            sb.Append(" particles=" + (ps.isPlaying ? "playing" : "stopped") + " color=" + C(ps.main.startColor.color)
                + " rate=" + N(ps.emission.rateOverTime.constant) + (ps.emission.enabled ? "" : " emission-off")
                + Flow(t) + (r != null && r.material.shader != null ? " shader=" + r.material.shader.name : ""));
        Rigidbody2D body = go.GetComponent<Rigidbody2D>();
        // Kinematic bodies are printed without a velocity.
        if (body != null && !body.isKinematic) sb.Append(" velocity=" + V(body.velocity));
        foreach (Joint2D j in go.GetComponents<Joint2D>())
            sb.Append(" " + j.GetType().Name + "->" + (j.connectedBody != null ? j.connectedBody.gameObject.name : "none")
                + (j is HingeJoint2D h ? (h.useMotor ? " motor=" + N(h.motor.motorSpeed) : " motor=off") : j is SpringJoint2D s ? " distance=" + N(s.distance) : ""));
        sb.Append("\n");
        // Children follow their parent's line, each depth adding two spaces of indent.
        foreach (Transform child in t) Describe(child, top, depth + 1, sb);
    }
}
