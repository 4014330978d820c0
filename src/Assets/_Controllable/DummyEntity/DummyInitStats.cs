/*
 * Unity component that holds one serialized set of move-attacker initial values.
 */
using UnityEngine;
namespace Assets._Controllable.DummyEntity
{
    class DummyInitStats : MonoBehaviour
    {
        public MoveAttackerInitValues initValues = new MoveAttackerInitValues();
    }
}
