using System;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// Sets serialised fields by name, as the engine's deserialiser does for the references and values
    /// the Inspector holds, private [SerializeField] fields included.
    /// </summary>
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
