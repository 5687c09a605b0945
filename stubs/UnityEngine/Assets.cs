// Plain stand-in for the Unity engine's Resources: loads assets by path, without extension, from files under a root folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".json", ".bytes", ".png", ".wav", ".prefab", ".mat" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> served = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static void Serve(string path, Object asset)
        {
            served[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (served.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            // Only files with one of these seven extensions are found in this stub, tried in this
            // order, so an asset kept in any other format gives null here, whereas Unity imports
            // many more kinds of file.
            foreach (string ext in extensions)
            {
                string file = Path.Combine(root, path + ext);
                if (!File.Exists(file))
                    continue;
                if (!cache.TryGetValue(file, out asset) || asset == null)
                {
                    asset = Read(file, ext);
                    cache[file] = asset;
                }
                if (systemTypeInstance.IsInstanceOfType(asset))
                    return asset;
            }
            return null;
        }

        /// <summary>
        /// Nothing is released in this stub, and the cache stays as it is; in Unity this call frees
        /// loaded assets that nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void ResetState()
        {
            cache.Clear();
            served.Clear();
        }

        static Object Read(string file, string ext)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (ext)
            {
                case ".png":
                    asset = ReadTexture(File.ReadAllBytes(file));
                    break;
                case ".wav":
                    asset = new AudioClip(name, WavLength(File.ReadAllBytes(file)));
                    break;
                case ".prefab":
                    return BuildObject(JObject.Parse(File.ReadAllText(file)), name, null);
                case ".mat":
                    asset = ReadMaterial(JObject.Parse(File.ReadAllText(file)));
                    break;
                default:
                    asset = new TextAsset(File.ReadAllBytes(file));
                    break;
            }
            asset.name = name;
            return asset;
        }

        // Textures keep their pixels (as with Read/Write enabled), rows bottom-up as the engine holds them.
        static Texture2D ReadTexture(byte[] data)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(data))
            {
                var raw = new byte[image.Width * image.Height * 4];
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                    {
                        var p = image[x, image.Height - 1 - y];
                        int at = (y * image.Width + x) * 4;
                        raw[at] = p.R; raw[at + 1] = p.G; raw[at + 2] = p.B; raw[at + 3] = p.A;
                    }
                var texture = new Texture2D(image.Width, image.Height);
                texture.LoadRawTextureData(raw);
                return texture;
            }
        }

        static float WavLength(byte[] data)
        {
            int byteRate = 0;
            for (int at = 12; at + 8 <= data.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
                int size = BitConverter.ToInt32(data, at + 4);
                if (id == "fmt ")
                    byteRate = BitConverter.ToInt32(data, at + 16);
                else if (id == "data")
                    return byteRate > 0 ? (float)size / byteRate : 0f;
                at += 8 + size + (size & 1);
            }
            return 0f;
        }

        static Material ReadMaterial(JObject desc)
        {
            var material = new Material();
            if (desc["shader"] != null)
                material.shader = Shader.Find((string)desc["shader"]);
            if (desc["color"] is JArray c)
                material.color = new Color((float)c[0], (float)c[1], (float)c[2], c.Count > 3 ? (float)c[3] : 1f);
            return material;
        }

        // {"name","tag","layer","rect","components":["Type" or {"type":"Type", member: value...}],"children":[...]}
        // A member of a component type takes the name of a descendant that carries that component.
        static GameObject BuildObject(JObject desc, string defaultName, Transform parent)
        {
            GameObject go = GameObject.CreateAsset((string)desc["name"] ?? defaultName);
            if ((bool?)desc["rect"] == true)
                go.AddComponent<RectTransform>();
            if (parent != null)
                go.transform.SetParent(parent, false);
            if (desc["tag"] != null)
                go.tag = (string)desc["tag"];
            if (desc["layer"] != null)
                go.layer = (int)desc["layer"];
            var settled = new List<KeyValuePair<Component, JObject>>();
            if (desc["components"] is JArray components)
            {
                foreach (JToken entry in components)
                {
                    JObject settings = entry as JObject;
                    Component component = go.AddComponent(ComponentType(settings != null ? (string)settings["type"] : (string)entry));
                    if (settings != null)
                        settled.Add(new KeyValuePair<Component, JObject>(component, settings));
                }
                // A particle system always comes with its renderer.
                if (go.GetComponent<ParticleSystem>() != null && go.GetComponent<Renderer>() == null)
                    go.AddComponent<ParticleSystemRenderer>();
            }
            if (desc["children"] is JArray children)
            {
                foreach (JToken child in children)
                    BuildObject((JObject)child, "GameObject", go.transform);
            }
            // Settings go on after the children exist, so a component member can name one of them.
            foreach (var pair in settled)
                Apply(pair.Key, pair.Value);
            return go;
        }

        static Transform Descendant(Transform t, string name)
        {
            foreach (Transform child in t.Children())
            {
                Transform found = child.name == name ? child : Descendant(child, name);
                if (found != null) return found;
            }
            return null;
        }

        static Type ComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out Type found))
                return found;
            var assemblies = new List<Assembly> { typeof(Resources).Assembly };
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if ((type.Name == name || type.FullName == name) && typeof(Component).IsAssignableFrom(type))
                        return componentTypes[name] = type;
                }
            }
            throw new InvalidOperationException("No component type named " + name);
        }

        // A component-typed member is given as the name of a descendant that holds one.
        static object Value(Component component, JToken value, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type) && value.Type == JTokenType.String)
                return Descendant(component.transform, (string)value).GetComponent(type);
            return value.ToObject(type);
        }

        static void Apply(Component component, JObject settings)
        {
            foreach (JProperty setting in settings.Properties())
            {
                if (setting.Name == "type")
                    continue;
                PropertyInfo property = component.GetType().GetProperty(setting.Name);
                if (property != null)
                    property.SetValue(component, Value(component, setting.Value, property.PropertyType));
                else
                {
                    FieldInfo field = component.GetType().GetField(setting.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    field.SetValue(component, Value(component, setting.Value, field.FieldType));
                }
            }
        }
    }
}
