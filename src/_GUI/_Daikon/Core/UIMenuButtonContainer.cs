/*
 * Component with no fields or methods of its own.
 */
using UnityEngine;

namespace _GUI._Daikon.Core
{
    public class UIMenuButtonContainer : MonoBehaviour
    { }
}
