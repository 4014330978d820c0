/*
 * Marker component: DailyRewardMenu finds it and reparents itself under its transform.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.DailyReward
{
	public class DailyRewardParent : MonoBehaviour 
	{
	}
}
