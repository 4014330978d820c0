/*
 * Requires and caches a ChainyAnim component. Movement and Reset come from the base path follower.
 */
using UnityEngine;

[RequireComponent(typeof(ChainyAnim))]
public class PathViewerChainAnimBased : PathViewer
{
	private ChainyAnim chain;
	
	protected override void Awake()
	{
		base.Awake();
		chain = GetComponent<ChainyAnim>();
	}
	
	public override void Reset()
	{
		base.Reset();
	}
}
