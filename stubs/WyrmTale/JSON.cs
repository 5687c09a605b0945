// Plain stand-in for the WyrmTale JSON library: a key/value tree with typed readers and engine struct conversions; text parsing and writing go through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WyrmTale
{
    public class JSON : IEnumerable
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                return fields.TryGetValue(key, out value) ? value : null;
            }
            set { fields[key] = value; }
        }

        public void Add(string key, object value)
        {
            fields[key] = value;
        }

        public IEnumerator GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        // Get writes the tree as JSON text; set replaces the tree with the parsed text (a JSON object).
        public string serialized
        {
            get
            {
                StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
                using (JsonTextWriter writer = new JsonTextWriter(text))
                {
                    Write(writer, this);
                }
                return text.ToString();
            }
            set
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(value));
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                JObject root = (JObject)JToken.ReadFrom(reader);
                fields.Clear();
                Fill(root);
            }
        }

        public string ToString(string key)
        {
            object value = this[key];
            if (value == null) return string.Empty;
            if (value is JSON json) return json.serialized;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool ToBoolean(string key)
        {
            object value = this[key];
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public int ToInt(string key)
        {
            object value = this[key];
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public float ToFloat(string key)
        {
            object value = this[key];
            return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public KeyCode ToKeyCode(string key)
        {
            object value = this[key];
            if (value == null) return KeyCode.None;
            if (value is KeyCode code) return code;
            if (value is string name) return (KeyCode)Enum.Parse(typeof(KeyCode), name);
            return (KeyCode)Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public JSON ToJSON(string key)
        {
            return this[key] as JSON;
        }

        public T[] ToArray<T>(string key)
        {
            object value = this[key];
            if (value == null) return new T[0];
            if (value is T[] same) return same;
            IList list = (IList)value;
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                object e = list[i];
                if (e == null) continue;
                result[i] = e is T t ? t : (T)Convert.ChangeType(e, typeof(T), CultureInfo.InvariantCulture);
            }
            return result;
        }

        public static explicit operator JSON(Vector2 v)
        {
            return new JSON { { "x", v.x }, { "y", v.y } };
        }

        public static explicit operator Vector2(JSON j)
        {
            return new Vector2(j.ToFloat("x"), j.ToFloat("y"));
        }

        public static explicit operator JSON(Vector3 v)
        {
            return new JSON { { "x", v.x }, { "y", v.y }, { "z", v.z } };
        }

        public static explicit operator Vector3(JSON j)
        {
            return new Vector3(j.ToFloat("x"), j.ToFloat("y"), j.ToFloat("z"));
        }

        public static explicit operator JSON(Quaternion q)
        {
            return new JSON { { "x", q.x }, { "y", q.y }, { "z", q.z }, { "w", q.w } };
        }

        public static explicit operator Quaternion(JSON j)
        {
            return new Quaternion(j.ToFloat("x"), j.ToFloat("y"), j.ToFloat("z"), j.ToFloat("w"));
        }

        public static explicit operator JSON(Color c)
        {
            return new JSON { { "r", c.r }, { "g", c.g }, { "b", c.b }, { "a", c.a } };
        }

        public static explicit operator Color(JSON j)
        {
            return new Color(j.ToFloat("r"), j.ToFloat("g"), j.ToFloat("b"), j.ToFloat("a"));
        }

        public static explicit operator JSON(Color32 c)
        {
            return new JSON { { "r", (int)c.r }, { "g", (int)c.g }, { "b", (int)c.b }, { "a", (int)c.a } };
        }

        public static explicit operator Color32(JSON j)
        {
            return new Color32((byte)j.ToInt("r"), (byte)j.ToInt("g"), (byte)j.ToInt("b"), (byte)j.ToInt("a"));
        }

        public static explicit operator JSON(Rect r)
        {
            return new JSON { { "x", r.x }, { "y", r.y }, { "width", r.width }, { "height", r.height } };
        }

        public static explicit operator Rect(JSON j)
        {
            return new Rect(j.ToFloat("x"), j.ToFloat("y"), j.ToFloat("width"), j.ToFloat("height"));
        }

        static void Write(JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is JSON json)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> field in json.fields)
                {
                    writer.WritePropertyName(field.Key);
                    Write(writer, field.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is string text)
            {
                writer.WriteValue(text);
            }
            else if (value is Enum)
            {
                writer.WriteValue(value.ToString());
            }
            else if (value is IEnumerable items)
            {
                writer.WriteStartArray();
                foreach (object item in items)
                    Write(writer, item);
                writer.WriteEndArray();
            }
            else if (value is IConvertible)
            {
                writer.WriteValue(value);
            }
            else
            {
                writer.WriteValue(value.ToString());
            }
        }

        void Fill(JObject token)
        {
            foreach (JProperty p in token.Properties())
                fields[p.Name] = FromToken(p.Value);
        }

        static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSON json = new JSON();
                    json.Fill((JObject)token);
                    return json;
                case JTokenType.Array:
                    JArray array = (JArray)token;
                    object[] values = new object[array.Count];
                    bool allJSON = true;
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = FromToken(array[i]);
                        if (values[i] != null && !(values[i] is JSON)) allJSON = false;
                    }
                    if (!allJSON) return values;
                    JSON[] objects = new JSON[values.Length];
                    Array.Copy(values, objects, values.Length);
                    return objects;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
