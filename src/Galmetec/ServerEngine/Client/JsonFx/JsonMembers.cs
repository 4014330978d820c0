/*
 * Decides which members of a type take part in JSON and gets or sets their values through
 * reflection, so JsonReader and JsonWriter work from the same member list for each type. Of builds
 * that list once per type with Collect and keeps it in a cache shared by all threads. The list
 * puts properties before fields, and JsonWriter writes members in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    /// <summary>
    /// The members of a type that go to and come from JSON: public instance properties with a
    /// public getter and setter (getter only for anonymous types) and public instance fields that
    /// are not readonly, less those marked JsonIgnore (this library's attribute or another JsonFx's
    /// of the same name).
    /// </summary>
    internal static class JsonMembers
    {
        /// <summary>
        /// Shared by every reader and writer on any thread. Under a race GetOrAdd may run Collect
        /// twice for one type, but both runs give an equal list and only one is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, MemberInfo[]> cache = new ConcurrentDictionary<Type, MemberInfo[]>();

        public static MemberInfo[] Of(Type type)
        {
            return cache.GetOrAdd(type, Collect);
        }

        public static Type TypeOf(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            // Collect only returns properties and fields, so any member that is not a PropertyInfo
            // is cast to FieldInfo.
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        public static object GetValue(MemberInfo member, object target)
        {
            PropertyInfo property = member as PropertyInfo;
            return property != null ? property.GetValue(target, null) : ((FieldInfo)member).GetValue(target);
        }

        public static void SetValue(MemberInfo member, object target, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
            {
                property.SetValue(target, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(target, value);
            }
        }

        public static bool IsAnonymous(Type type)
        {
            // Both tests are needed: the compiler's name for an anonymous type contains that text,
            // and the type carries CompilerGeneratedAttribute. Anonymous types have getter-only
            // properties, which is why Collect drops the setter rule for them.
            return type.Name.Contains("AnonymousType") && type.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        private static MemberInfo[] Collect(Type type)
        {
            bool anonymous = IsAnonymous(type);
            List<MemberInfo> members = new List<MemberInfo>();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because they need arguments, and properties without a
                // public getter are skipped because they cannot be read.
                if (property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
                {
                    continue;
                }
                // Ordinary types must also have a public setter, or JsonReader could not fill the
                // property.
                if (!anonymous && property.GetSetMethod() == null)
                {
                    continue;
                }
                // GetProperties can return two properties with the same name, when a derived type
                // hides a base property with `new` and a different type. Only the first one is
                // kept, so the writer never writes the same key twice.
                if (!IsIgnored(property) && !members.Any(m => m.Name == property.Name))
                {
                    members.Add(property);
                }
            }
            // Fields are added after all properties. Readonly fields are left out.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsInitOnly && !IsIgnored(field))
                {
                    members.Add(field);
                }
            }
            return members.ToArray();
        }

        private static bool IsIgnored(MemberInfo member)
        {
            // Attributes are matched by type name, not by type, so any class named
            // JsonIgnoreAttribute counts. Passing true also finds attributes inherited from
            // overridden base members.
            return member.GetCustomAttributes(true).Any(a => a.GetType().Name == "JsonIgnoreAttribute");
        }
    }
}
