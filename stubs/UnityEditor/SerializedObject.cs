// Stand-in for the Unity Editor's SerializedObject and SerializedProperty (UnityEditor): an object's
// serialised fields set by property path ("field" or "field.subField"), written to the object when the
// modifications are applied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedObject
    {
        private readonly Object target;
        private readonly List<(FieldInfo[] path, object value)> modifications = new List<(FieldInfo[], object)>();

        public SerializedObject(Object obj)
        {
            target = obj;
        }

        /// <summary>The serialised property at the path, or null when there is none.</summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            var path = new List<FieldInfo>();
            Type type = target.GetType();
            foreach (string name in propertyPath.Split('.'))
            {
                FieldInfo field = AssetDatabase.SerializedFields(type).FirstOrDefault(f => f.Name == name);
                if (field == null)
                {
                    return null;
                }

                path.Add(field);
                type = field.FieldType;
            }

            return new SerializedProperty(this, path.ToArray());
        }

        /// <summary>Writes the modified properties to the object; false when there were none.</summary>
        public bool ApplyModifiedPropertiesWithoutUndo()
        {
            foreach ((FieldInfo[] path, object value) in modifications)
            {
                SetValue(target, path, 0, value);
            }

            bool modified = modifications.Count > 0;
            modifications.Clear();
            return modified;
        }

        internal void Modify(FieldInfo[] path, object value)
        {
            modifications.Add((path, value));
        }

        private static void SetValue(object owner, FieldInfo[] path, int index, object value)
        {
            if (index == path.Length - 1)
            {
                path[index].SetValue(owner, value);
                return;
            }

            // A struct field is set on its boxed copy, which is then stored back.
            object child = path[index].GetValue(owner);
            SetValue(child, path, index + 1, value);
            path[index].SetValue(owner, child);
        }
    }

    /// <summary>A serialised field of a SerializedObject; the tool's editor code only sets values.</summary>
    public class SerializedProperty
    {
        private readonly SerializedObject owner;
        private readonly FieldInfo[] path;

        internal SerializedProperty(SerializedObject owner, FieldInfo[] path)
        {
            this.owner = owner;
            this.path = path;
        }

        public string stringValue
        {
            set => owner.Modify(path, value);
        }

        public bool boolValue
        {
            set => owner.Modify(path, value);
        }

        /// <summary>The index of the value among the enum's values.</summary>
        public int enumValueIndex
        {
            set => owner.Modify(path, Enum.GetValues(path[path.Length - 1].FieldType).GetValue(value));
        }

        public Object objectReferenceValue
        {
            set => owner.Modify(path, value);
        }
    }
}
