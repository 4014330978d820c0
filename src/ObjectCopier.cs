/*
 * Deep copying of object graphs through reflection. Arrays are copied element by element. For any
 * other class, a new instance is created and each instance field is copied recursively, including
 * private fields declared on base classes. GetFieldValueAndCatchException logs a field that cannot
 * be read and returns null, so that field keeps the new instance's default.
 */
using System;


using System.Collections.Generic;


using System.Reflection;


using UnityEngine;

public class ObjectCopier
{
    #region Methods

    /// <summary>
    /// Copies reference types field by field through reflection; the listed types are shared, not
    /// copied. An object met again in the graph gets the copy already made for it.
    /// </summary>
    public static object DeepCopy(object obj, Dictionary<object, object> copies = null)
    {
        if (obj == null)
        {
            return null;
        }

        if (copies == null)
        {
            // Reference equality stops two distinct objects that override Equals from being merged
            // into one copy.
            copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        Type type = obj.GetType();

        // Generic List and Dictionary instances of any element type are returned as they are, so a
        // copy shares these collections with its source.
        if (type.IsValueType || type == typeof(string) || type == typeof(AudioClip) || type == typeof(AudioClip[]) || type == typeof(List<HeroStat>) || type == typeof(BulletEffect) || type == typeof(AuraBulletEffect) || type == typeof(CollidableBulletEffect) || type == typeof(JoinBulletEffect) || type == typeof(TrackingBulletEffect) || type == typeof(Texture2D) || type == typeof(Assets._Controllable._EntityPreferences.BoostType) || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>))) || type == typeof(Transform) || 
            type == typeof(Transform[]) || type == typeof(GoldInitValues) || type == typeof(ExpInitValues)) 
            {
            return obj;
        }

        if (type.IsArray)
        {
            try
            {
                // The element type is resolved from the type name. When the name does not resolve,
                // CreateInstance throws, and the catch logs the error and returns the original
                // array.
                Type elementType = Type.GetType(type.FullName.Replace("[]", string.Empty));

                var array = obj as Array;

                // Empty arrays are returned as they are instead of being copied.
                if (array == null || array.Length == 0)
                {
                    return obj;
                }

                Array copied = Array.CreateInstance(elementType, array.Length);

                for (int i = 0; i < array.Length; i++)
                {
                    object value = array.GetValue(i);
                    copied.SetValue(DeepCopy(value, copies), i);
                }

                return Convert.ChangeType(copied, obj.GetType());
            }
            catch (Exception e)
            {
                Debug.LogError("For " + type.FullName + ":\n" + e);
                return obj;
            }
        }

        if (type.IsClass)
        {
            if (type == typeof(AudioClip) || type == typeof(BulletEffect) || type == typeof(AuraBulletEffect) || type == typeof(CollidableBulletEffect) || type == typeof(JoinBulletEffect) || type == typeof(TrackingBulletEffect) || type == typeof(Texture2D) || type == typeof(Assets._Controllable._EntityPreferences.BoostType) || type == typeof(Transform) || type == typeof(GoldInitValues) || 
                type == typeof(ExpInitValues) || type == typeof(Assets._Common.Statistics)) 
                {
                return obj;
            }

            if (copies.ContainsKey(obj))
            {
                return copies[obj];
            }

            // A parameterless constructor is needed; the new object starts with that constructor's
            // field values until the loop below overwrites them.
            object toRet = Activator.CreateInstance(obj.GetType());
            // The copy is registered before its fields are filled. A field that leads back to obj
            // therefore gets this copy instead of recursing without end.
            copies[obj] = toRet;

            // Private fields of base classes are not returned for the type itself, so they are added.
            List<FieldInfo> fields = new List<FieldInfo>(type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance));
            for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                fields.AddRange(Array.FindAll(baseType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly), f => f.IsPrivate));
            }

            foreach (FieldInfo field in fields)
            {
                object fieldValue = GetFieldValueAndCatchException(field, obj, type);

                // Null values are skipped, leaving whatever the constructor set; a field read that
                // failed also ends up here.
                if(fieldValue == null)
                {
                    continue;
                }

                field.SetValue(toRet, DeepCopy(fieldValue, copies));
            }

            return toRet;
        }
        throw new ArgumentException("Unknown type " + type.Name);
    }

    private static object GetFieldValueAndCatchException(FieldInfo field, object obj, Type type)
    {
        object fieldValue = null;

        try
        {
            fieldValue = field.GetValue(obj);
        }
        catch(Exception e)
        {
            Debug.LogError("Can't get value of field " + field.Name + " of class " + type.ToString() + "  " + e.Message);
        }

        return fieldValue;
    }
#endregion Methods
}
