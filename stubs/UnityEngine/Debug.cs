// Stand-in for UnityEngine's Debug, Gizmos, Application and JsonUtility (plain: logs go to the console, JSON through reflection over the serialized fields).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// False, as in a release build; the host sets it to run as a development build.
        /// </summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
        {
            // Unity draws this line in the Scene view for the given duration; this stub only
            // prints the two endpoints and ignores the colour, duration and depthTest.
            Console.WriteLine("DrawLine " + start + " -> " + end);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            // Unity draws a gizmo line in the Scene view in the current Gizmos.color; this stub
            // prints the endpoints and never reads color.
            Console.WriteLine("Gizmos.DrawLine " + from + " -> " + to);
        }
    }

    public static class Application
    {
        /// <summary>
        /// True in the player; the host may set it false to run the scripts' edit-mode paths.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
    }

    /// <summary>
    /// JSON of the serialized fields: numbers, bools, strings, enums as numbers, arrays, lists,
    /// nested [Serializable] objects and structs; object references as {"instanceID":n}.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj)
        {
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj);
            return sb.ToString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                ReadObject(doc.RootElement, objectToOverwrite);
            }
        }

        private static void WriteObject(StringBuilder sb, object o)
        {
            (o as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serializer.Fields(o.GetType()))
            {
                sb.Append(first ? "" : ",").Append(JsonSerializer.Serialize(f.Name, s_options)).Append(':');
                WriteValue(sb, f.GetValue(o));
                first = false;
            }
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null:
                    sb.Append("null");
                    break;
                case string s:
                    sb.Append(JsonSerializer.Serialize(s, s_options));
                    break;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    break;
                case Enum e:
                    sb.Append(Convert.ToInt64(e));
                    break;
                case float f:
                    sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double d:
                    sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case Object u:
                    sb.Append("{\"instanceID\":").Append(u.GetInstanceID()).Append('}');
                    break;
                case IList list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++)
                    {
                        sb.Append(i > 0 ? "," : "");
                        WriteValue(sb, list[i]);
                    }
                    sb.Append(']');
                    break;
                default:
                    if (v.GetType().IsPrimitive)
                    {
                        sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        WriteObject(sb, v);
                    }
                    break;
            }
        }

        private static void ReadObject(JsonElement e, object o)
        {
            foreach (FieldInfo f in Serializer.Fields(o.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v) && !typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(o, ReadValue(v, f.FieldType, f.GetValue(o)));
                }
            }
            (o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object ReadValue(JsonElement e, Type t, object current)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return e.GetString();
            }
            if (t == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, e.GetInt64());
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || t.IsGenericType)
            {
                Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = t.IsArray ? Array.CreateInstance(elem, e.GetArrayLength()) : (IList)Activator.CreateInstance(t);
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    object v = typeof(Object).IsAssignableFrom(elem) ? null : ReadValue(item, elem, null);
                    if (t.IsArray)
                    {
                        list[i++] = v;
                    }
                    else
                    {
                        list.Add(v);
                    }
                }
                return list;
            }
            object o = current ?? Serializer.New(t);
            ReadObject(e, o);
            return o;
        }
    }
}
