/*
 * Abstract mover that shifts its object by a two-component input.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    abstract class Panner : MonoBehaviour
    {
        public abstract void PanLocalXZ(Vector2 vector2);
    }
}
