// Stand-in for the Unity Editor's AssetDatabase (UnityEditor): the project's asset files in a folder on
// disk. "Assets/..." paths lie under ProjectFolder; an imported file or folder has a "<path>.meta" holding
// its GUID; an image file loads as a blank Texture2D with its Sprite, a text file as a TextAsset, and a
// ".asset" file as the ScriptableObject whose serialised fields it holds as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".tif", ".tiff", ".bmp", ".exr", ".hdr" };
        private static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".xml", ".bytes" };

        /// <summary>Loaded assets by full file path: the main asset first, then its sub-assets.</summary>
        private static readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>();
        private static readonly HashSet<Object> dirty = new HashSet<Object>();

        /// <summary>
        /// The host's setting: the project folder that holds "Assets" (the editor works in its project
        /// folder, so it defaults to the working folder).
        /// </summary>
        public static string ProjectFolder { get; set; } = Directory.GetCurrentDirectory();

        public static bool IsValidFolder(string path)
        {
            return (path == "Assets" || path.StartsWith("Assets/")) && Directory.Exists(FullPath(path));
        }

        /// <summary>Creates the folder and imports it; returns its GUID ("" when the parent is no folder).</summary>
        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            if (!IsValidFolder(parentFolder))
            {
                Debug.LogError($"Parent folder '{parentFolder}' doesn't exist.");
                return "";
            }

            string path = parentFolder + "/" + newFolderName;
            Directory.CreateDirectory(FullPath(path));
            return Import(path);
        }

        /// <summary>GUIDs of the imported assets under the folders whose type, or a base type, is "t:TypeName".</summary>
        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            string typeName = filter.Substring("t:".Length);
            return searchInFolders.SelectMany(Imported)
                .Where(path => File.Exists(FullPath(path)) && IsOfType(MainType(path), typeName))
                .Select(AssetPathToGUID).Distinct().ToArray();
        }

        public static string AssetPathToGUID(string path)
        {
            string meta = FullPath(path) + ".meta";
            return File.Exists(meta) ? File.ReadAllText(meta).Replace("guid:", "").Trim() : "";
        }

        public static string GUIDToAssetPath(string guid)
        {
            return Imported("Assets").FirstOrDefault(path => AssetPathToGUID(path) == guid) ?? "";
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            return (T)LoadAssetAtPath(assetPath, typeof(T));
        }

        /// <summary>The imported asset at the path of the type (the same object on every load), or null.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            string full = string.IsNullOrEmpty(assetPath) ? "" : Path.GetFullPath(FullPath(assetPath));
            if (!File.Exists(full) || !File.Exists(full + ".meta"))
            {
                return null;
            }

            if (!loaded.TryGetValue(full, out Object[] assets))
            {
                assets = Read(assetPath);
                loaded[full] = assets;
            }

            return assets.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>Writes the object to a new asset file at the path (its folder must exist) and imports it.</summary>
        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            Write((ScriptableObject)asset, path);
            Import(path);
            loaded[Path.GetFullPath(FullPath(path))] = new[] { asset };
        }

        public static bool DeleteAsset(string path)
        {
            string full = Path.GetFullPath(FullPath(path));
            if (!File.Exists(full))
            {
                return false;
            }

            File.Delete(full);
            File.Delete(full + ".meta");
            loaded.Remove(full);
            return true;
        }

        /// <summary>Writes the assets marked dirty to their files.</summary>
        public static void SaveAssets()
        {
            foreach (Object asset in dirty)
            {
                string path = GetAssetPath(asset);
                if (path != null)
                {
                    Write((ScriptableObject)asset, path);
                }
            }

            dirty.Clear();
        }

        /// <summary>Imports the files and folders under Assets that have no .meta yet; forgets deleted ones.</summary>
        public static void Refresh()
        {
            string root = FullPath("Assets");
            foreach (string full in Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories))
            {
                if (!full.EndsWith(".meta"))
                {
                    Import(Path.GetRelativePath(ProjectFolder, full).Replace('\\', '/'));
                }
            }

            foreach (string full in loaded.Keys.Where(f => !File.Exists(f)).ToList())
            {
                loaded.Remove(full);
            }
        }

        internal static void SetDirty(Object asset)
        {
            dirty.Add(asset);
        }

        /// <summary>The serialised fields of a type, base class first, as the editor writes them.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(ScriptableObject) && t != typeof(ValueType) && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }

            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                     BindingFlags.DeclaredOnly)).Where(Object.IsSerialized);
        }

        private static string FullPath(string assetPath)
        {
            return Path.Combine(ProjectFolder, assetPath);
        }

        private static string Import(string path)
        {
            string meta = FullPath(path) + ".meta";
            if (!File.Exists(meta))
            {
                File.WriteAllText(meta, "guid: " + Guid.NewGuid().ToString("N") + "\n");
            }

            return AssetPathToGUID(path);
        }

        /// <summary>The imported files and folders under a folder, in path order.</summary>
        private static IEnumerable<string> Imported(string folder)
        {
            string root = FullPath(folder);
            if (!Directory.Exists(root))
            {
                return new string[0];
            }

            return Directory.EnumerateFiles(root, "*.meta", SearchOption.AllDirectories)
                .Select(meta => meta.Substring(0, meta.Length - ".meta".Length))
                .Where(full => File.Exists(full) || Directory.Exists(full))
                .Select(full => Path.GetRelativePath(ProjectFolder, full).Replace('\\', '/'))
                .OrderBy(path => path, StringComparer.Ordinal);
        }

        private static string GetAssetPath(Object asset)
        {
            string full = loaded.FirstOrDefault(pair => pair.Value.Contains(asset)).Key;
            return full == null ? null : Path.GetRelativePath(ProjectFolder, full).Replace('\\', '/');
        }

        private static Type MainType(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (ImageExtensions.Contains(extension))
            {
                return typeof(Texture2D);
            }

            if (TextExtensions.Contains(extension))
            {
                return typeof(TextAsset);
            }

            return extension == ".asset" ? ScriptType(JsonNode.Parse(File.ReadAllText(FullPath(path)))) : null;
        }

        private static bool IsOfType(Type type, string typeName)
        {
            return type != null && (type.Name == typeName || IsOfType(type.BaseType, typeName));
        }

        private static Type ScriptType(JsonNode json)
        {
            return Type.GetType((string)json["m_Script"], true);
        }

        private static Object[] Read(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Type type = MainType(path);
            if (type == typeof(Texture2D))
            {
                var texture = new Texture2D(2, 2) { name = name };
                return new Object[] { texture, Sprite.Create(texture, new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f)) };
            }

            if (type == typeof(TextAsset))
            {
                return new Object[] { new TextAsset(File.ReadAllText(FullPath(path))) { name = name } };
            }

            if (type == null)
            {
                return new Object[0];
            }

            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = name;
            ReadFields(asset, JsonNode.Parse(File.ReadAllText(FullPath(path))).AsObject());
            return new Object[] { asset };
        }

        private static void Write(ScriptableObject asset, string path)
        {
            Type type = asset.GetType();
            var json = new JsonObject { ["m_Script"] = type.FullName + ", " + type.Assembly.GetName().Name };
            WriteFields(asset, json);
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(FullPath(path), json.ToJsonString(options) + "\n");
        }

        private static void WriteFields(object target, JsonObject json)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                json[field.Name] = ToJson(field.GetValue(target), field.FieldType);
            }
        }

        private static void ReadFields(object target, JsonObject json)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (json.TryGetPropertyValue(field.Name, out JsonNode node))
                {
                    field.SetValue(target, FromJson(node, field.FieldType));
                }
            }
        }

        /// <summary>
        /// A field's value: strings, numbers and bools as they are, enums by name, a reference by the
        /// GUID of its asset's file (null when it is no asset), a serialisable struct or class as an object.
        /// </summary>
        private static JsonNode ToJson(object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                string path = (value as Object) != null ? GetAssetPath((Object)value) : null;
                return path == null ? null : new JsonObject { ["guid"] = AssetPathToGUID(path) };
            }

            if (type.IsEnum)
            {
                return JsonValue.Create(value.ToString());
            }

            if (type == typeof(string) || type.IsPrimitive)
            {
                return JsonSerializer.SerializeToNode(value ?? "", type);
            }

            if (type.IsDefined(typeof(SerializableAttribute)) && value != null)
            {
                var json = new JsonObject();
                WriteFields(value, json);
                return json;
            }

            throw new NotSupportedException($"The AssetDatabase stand-in does not store {type} fields.");
        }

        private static object FromJson(JsonNode node, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return node == null ? null : LoadAssetAtPath(GUIDToAssetPath((string)node["guid"]), type);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, node.GetValue<string>());
            }

            if (type == typeof(string) || type.IsPrimitive)
            {
                return node.Deserialize(type);
            }

            object value = Activator.CreateInstance(type, true);
            ReadFields(value, node.AsObject());
            return value;
        }
    }
}
