/*
 * Empty Unity component with only a parameterless constructor and no behaviour.
 */
namespace Assets._Controller
{
    using UnityEngine;

    internal class GlobalController : MonoBehaviour
    {
        public GlobalController()
        {
        }
    }
}
