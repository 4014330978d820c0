/*
 * Extension helpers for Transform: get or add a component, build a slash-separated hierarchy path,
 * and index a transform array by an enum value.
 */
using System.Collections;using System.Text;
using UnityEngine;
public static class  TransformExtensions
{
    public static T GetOrAddComponent<T>(this Transform trans) where T : Component
    {
        var comp = trans.GetComponent<T>();
        if (comp == null)
            comp = trans.gameObject.AddComponent<T>();

        return comp;
    }

    public static string GetStringPath(this Transform trans)
    {
        var sb = new StringBuilder();
        sb.Append(trans.name);
        var cParent = trans.parent;
        while(cParent!=null)
        {
            // Each ancestor is prepended, so a leaf under Root/Child comes out as Root/Child/Leaf.
            sb.Insert(0, cParent.name + @"/");
            cParent = cParent.parent;
        }
        return sb.ToString();
    }

    public static Transform At(this Transform[] transforms, System.Enum en)
    {
        // Boxing to object allows the cast from System.Enum to int; the enum's integer value
        // becomes the array index.
        return transforms[(int)(object)en];
    }
}
