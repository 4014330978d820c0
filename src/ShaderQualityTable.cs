/*
 * Constant shader quality levels, from superLow 200 up to best 1000.
 */
using UnityEngine;

public class ShaderQualityTable {

	public const int superLow = 200;
	public const int low = 300;
	public const int medium = 400;
	public const int high = 500;
	public const int best = 1000;

}
