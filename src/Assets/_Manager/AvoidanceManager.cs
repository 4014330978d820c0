/*
 * Scene singleton holding a list of mover controllables, which is created in Start.
 */
using System.Collections.Generic;

using Assets._Controllable.BasicEntity;

using UnityEngine;

namespace Assets._Manager
{
	internal class AvoidanceManager : Singleton<AvoidanceManager>
	{
		private List<IMoverControllable> moverList;

		void Start()
		{
			moverList = new List<IMoverControllable>();
			Debug.LogError("IT is used?");
		}

		void Update()
		{
		}

		public void ScheduleUpdate(IMoverControllable mover)
		{
		}
	}
}
