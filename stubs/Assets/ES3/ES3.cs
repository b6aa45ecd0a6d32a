// Stand-in for the Easy Save 3 package (ES3): keys and values in JSON files under
// Application.persistentDataPath, written with Newtonsoft.Json. Saves go to a cached copy of the
// file, which StoreCachedFile writes to disk; loads read the cached copy when there is one, else
// the file on disk. A file that is not valid JSON throws when read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public static class ES3
{
    // Cached files by full path.
    static readonly Dictionary<string, JObject> cache = new Dictionary<string, JObject>();

    static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new FieldsContractResolver(),
        Converters = { new KeyValueListConverter() },
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        DateParseHandling = DateParseHandling.None
    });

    /// <summary>
    /// Saves the value under the key in the cached copy of the default file.
    /// </summary>
    public static void Save<T>(string key, T value)
    {
        string path = FullPath(ES3Settings.defaultSettings.path);
        if (!cache.TryGetValue(path, out JObject file))
        {
            file = Read(path) ?? new JObject();
            cache[path] = file;
        }
        file[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
    }

    /// <summary>
    /// The value under the key in the default file; throws when the file or the key is missing.
    /// </summary>
    public static T Load<T>(string key)
    {
        string path = FullPath(ES3Settings.defaultSettings.path);
        JObject file = Read(path);
        if (file == null)
        {
            throw new FileNotFoundException("File \"" + path + "\" could not be found.", path);
        }
        if (!file.TryGetValue(key, out JToken token))
        {
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + path + "\".");
        }
        return token.ToObject<T>(serializer);
    }

    /// <summary>
    /// The value under the key in the default file, or the default value when there is none.
    /// </summary>
    public static T Load<T>(string key, T defaultValue)
    {
        return Load(key, ES3Settings.defaultSettings.path, defaultValue);
    }

    /// <summary>
    /// The value under the key in the file at the path (relative to the data path), or the
    /// default value when there is none.
    /// </summary>
    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        JObject file = Read(FullPath(filePath));
        if (file == null || !file.TryGetValue(key, out JToken token))
        {
            return defaultValue;
        }
        return token.ToObject<T>(serializer);
    }

    public static bool KeyExists(string key)
    {
        JObject file = Read(FullPath(ES3Settings.defaultSettings.path));
        return file != null && file.ContainsKey(key);
    }

    public static void DeleteFile(string filePath)
    {
        string path = FullPath(filePath);
        cache.Remove(path);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Writes the cached copy of the default file to disk.
    /// </summary>
    public static void StoreCachedFile()
    {
        string path = FullPath(ES3Settings.defaultSettings.path);
        if (cache.TryGetValue(path, out JObject file))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString(Formatting.Indented));
        }
    }

    static string FullPath(string filePath)
    {
        return Path.GetFullPath(Path.Combine(Application.persistentDataPath, filePath));
    }

    // The cached copy, else the file on disk, else null.
    static JObject Read(string path)
    {
        if (cache.TryGetValue(path, out JObject file))
        {
            return file;
        }
        if (!File.Exists(path))
        {
            return null;
        }
        using (JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path))))
        {
            reader.DateParseHandling = DateParseHandling.None;
            return JObject.Load(reader);
        }
    }

    /// <summary>
    /// Saves what Unity would serialize: the fields of a type that are public or [SerializeField]
    /// and not [NonSerialized], and no properties (so Vector3 keeps x, y, z and not normalized).
    /// No saved class of the game holds a reference to a UnityEngine.Object; such fields, like
    /// delegates, are left out.
    /// </summary>
    sealed class FieldsContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            HashSet<string> names = new HashSet<string>();
            for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsInitOnly)
                        continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                        continue;
                    // A field hidden by one of the same name in a derived class is left out.
                    if (names.Add(field.Name))
                        members.Add(field);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }

    /// <summary>
    /// Dictionaries whose keys are not plain values (such as Vector3) are written as a list of
    /// key and value pairs, since JSON object keys are strings.
    /// </summary>
    sealed class KeyValueListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            Type key = KeyType(objectType);
            return key != null && !(key == typeof(string) || key.IsPrimitive || key.IsEnum || key == typeof(decimal) || key == typeof(DateTime) || key == typeof(Guid));
        }

        static Type KeyType(Type type)
        {
            Type dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary?.GetGenericArguments()[0];
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("key");
                serializer.Serialize(writer, entry.Key);
                writer.WritePropertyName("value");
                serializer.Serialize(writer, entry.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            Type[] arguments = objectType.GetInterfaces().Append(objectType)
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                .GetGenericArguments();
            Type concrete = objectType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(arguments) : objectType;
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(concrete);
            foreach (JToken pair in JArray.Load(reader))
            {
                dictionary.Add(pair["key"].ToObject(arguments[0], serializer), pair["value"].ToObject(arguments[1], serializer));
            }
            return dictionary;
        }
    }
}

public class ES3Settings
{
    /// <summary>
    /// The settings that calls without a file path use.
    /// </summary>
    public static ES3Settings defaultSettings = new ES3Settings();

    /// <summary>
    /// The default file, relative to Application.persistentDataPath.
    /// </summary>
    public string path = "SaveFile.es3";
}
