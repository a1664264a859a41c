// Stand-in for the Unity Editor's EditorUtility (UnityEditor): marking assets to be saved and copying an
// object's serialised fields.
using System;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorUtility
    {
        /// <summary>Marks the object so AssetDatabase.SaveAssets writes it to its asset file.</summary>
        public static void SetDirty(Object target)
        {
            AssetDatabase.SetDirty(target);
        }

        /// <summary>Copies the serialised fields of source onto dest, an object of the same type.</summary>
        public static void CopySerialized(Object source, Object dest)
        {
            if (source.GetType() != dest.GetType())
            {
                throw new ArgumentException("Source and destination types do not match.");
            }

            foreach (FieldInfo field in AssetDatabase.SerializedFields(source.GetType()))
            {
                field.SetValue(dest, field.GetValue(source));
            }
        }
    }
}
