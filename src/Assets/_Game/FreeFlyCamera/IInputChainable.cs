/*
 * An input that takes another input as its source, and SetSource returns an IInputChainable so its
 * result can take another call.
 */
using UnityEngine;

namespace Assets._Game.FreeFlyCamera
{
    interface IInputChainable : IInput
    {
        IInputChainable SetSource(IInput input);
    }
}
