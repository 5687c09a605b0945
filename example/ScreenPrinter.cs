using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the screen shows after the last frame: the camera, the background, then every active
/// object under Root and UIRoot with its place, look, text, sound, particles, body and joints.</summary>
public static partial class ExampleScene
{
    static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
    static string V(Vector3 v) { return "(" + N(v.x) + ", " + N(v.y) + ")"; }
    static string C(Color c) { return "(" + N(c.r) + ", " + N(c.g) + ", " + N(c.b) + ", " + N(c.a) + ")"; }

    public static string Describe()
    {
        var sb = new StringBuilder();
        Camera cam = Camera.main;
        sb.Append("camera pos=" + V(cam.transform.position) + " angle=" + N(cam.transform.eulerAngles.z) + " size=" + N(cam.orthographicSize) + "\n");
        SpriteRenderer bg = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();
        sb.Append("background color=" + C(bg.color) + " image=" + (bg.sprite != null && bg.sprite.texture != null ? bg.sprite.texture.name : "none") + "\n");
        foreach (string tag in new[] { "Root", "UIRoot" })
        {
            Transform top = GameObject.FindGameObjectWithTag(tag).transform;
            foreach (Transform child in top) Describe(child, top, 0, sb);
        }
        return sb.ToString();
    }

    static void Describe(Transform t, Transform top, int depth, StringBuilder sb)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy) return;
        Vector3 pos = top.InverseTransformPoint(t.position);
        sb.Append(new string(' ', 2 * depth) + go.name + " pos=" + V(pos) + " angle=" + N(t.eulerAngles.z) + " scale=" + V(t.localScale));
        Renderer r = go.GetComponent<Renderer>();
        Graphic g = go.GetComponent<Graphic>();
        if (r != null) sb.Append(r.enabled ? " shown" : " hidden");
        else if (g != null) sb.Append(g.enabled ? " shown" : " hidden");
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
        if (text != null) sb.Append(" text=\"" + text.text + "\" color=" + C(text.color));
        else if (g != null) sb.Append(" color=" + C(g.color));
        foreach (AudioSource audio in go.GetComponents<AudioSource>())
            sb.Append(" sound=" + (audio.isPlaying ? "playing " + (audio.clip != null ? audio.clip.name : "") : "stopped") + (audio.volume != 1 ? " volume=" + N(audio.volume) : ""));
        ParticleSystem ps = go.GetComponent<ParticleSystem>();
        if (ps != null)
            sb.Append(" particles=" + (ps.isPlaying ? "playing" : "stopped") + " color=" + C(ps.main.startColor.color)
                + " rate=" + N(ps.emission.rateOverTime.constant) + (ps.emission.enabled ? "" : " emission-off"));
        Rigidbody2D body = go.GetComponent<Rigidbody2D>();
        if (body != null && !body.isKinematic) sb.Append(" velocity=" + V(body.velocity));
        foreach (Joint2D j in go.GetComponents<Joint2D>())
            sb.Append(" " + j.GetType().Name + "->" + (j.connectedBody != null ? j.connectedBody.gameObject.name : "none"));
        sb.Append("\n");
        foreach (Transform child in t) Describe(child, top, depth + 1, sb);
    }
}
