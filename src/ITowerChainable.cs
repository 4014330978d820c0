/*
 * Internal entity contract that is also testable and exposes PreviousTower as an Entity array.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

internal interface ITowerChainable : IEntityControllable, ITestable
{
    Entity[] PreviousTower { get; }
}
