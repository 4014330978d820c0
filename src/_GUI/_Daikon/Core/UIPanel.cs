/*
 * Finds a dfControl by object name on this object or its children, returning the first match or
 * null.
 */
using System.Linq;
using UnityEngine;

namespace _GUI._Daikon.Core
{
    public class UIPanel : UIElement
    {
        protected dfControl FindControl(string name)
        {
            return GetComponents<dfControl>().Concat(GetComponentsInChildren<dfControl>()).Where(component => component.name == name).FirstOrDefault();
        }
    }
}
