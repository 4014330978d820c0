/*
 * Abstract mover that shifts its object vertically by a given amount.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    abstract class Elevator : MonoBehaviour
    {
        public abstract void Elevate(float value);
    }
}
