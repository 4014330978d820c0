/*
 * Runs the section check each frame, only while its control is enabled.
 */
using UnityEngine;

public class UIRankMenuSectionControl : UISectionControl
{
	protected override void Update()
	{
		if (Control.enabled)
		{
			PerformCheck();
		}
	}
}
