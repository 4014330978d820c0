using System.Collections;
using UnityEngine;
	
/// <summary>
/// Plain class, not a component: its Update coroutine must be started by an owner.
/// </summary>
public class FPSCounter {

	public float current;

	public float updateInterval = 0.5F;

	float accum = 0; // FPS accumulated over the interval
	/// <summary>
	/// Starting at 1 makes the first average divide by one extra frame.
	/// </summary>
	int frames  = 1; // Frames drawn over the interval
	float timeleft; // Left time for current interval
	float delta;

	public FPSCounter () {
		this.timeleft = this.updateInterval;
	}

	public IEnumerator Update() {
		yield return null;
		while (true) {
			// Update FPS
			this.delta = Time.deltaTime;
			this.timeleft -= this.delta;
			// timeScale divided by delta gives the frame's rate in scaled time.
			this.accum += Time.timeScale/this.delta;
			++this.frames;

			// Interval ended - store the average and start new interval
			if( this.timeleft <= 0.0f ) {
				// Example: 30 frames summing to 1800 over 0.5 s gives 60.
				this.current = this.accum /this.frames;
				this.timeleft = this.updateInterval;
				this.accum = 0.0f;
				this.frames = 0;
			}
			yield return null;
		}
	}
}
