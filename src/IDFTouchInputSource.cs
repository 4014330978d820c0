using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Defines an interface that can be implemented in order to provide
/// touch input data to the user interface. At least one object should implement
/// this interface and be attached to a GameObject in the scene.
/// </summary>
public interface IDFTouchInputSource
{

	/// <summary>
	/// Check/update the state of the touch input devices
	/// </summary>
	void Update();

	/// <summary>
	/// The number of active touches being tracked
	/// </summary>
	int TouchCount { get; }

	/// <summary>
	/// Retrieve all currently-tracked active touches
	/// </summary>
	IList<dfTouchInfo> Touches { get; }

	/// <summary>
	/// Retrieve the dfTouchInfo structure for the touch with
	/// the specified index.
	/// </summary>
	dfTouchInfo GetTouch( int index );

}
