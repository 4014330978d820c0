namespace React
{
    using System.Collections.Generic;
    using Assets._Controllable.BasicEntity;
    using UnityEngine;

    [ReactNode]
    public class DebugResults : DecoratorNode
    {
        [ReactVar]
        public string debugText;

        private Entity entity;

        public override void Init(Reactor r)
        {
            base.Init(r);
            this.entity = r.GetComponent<Entity>();
            if (this.entity == null)
                this.entity = r.GetComponentInParent<Entity>();
        }

        public override IEnumerator<NodeResult> NodeTask()
        {
            if (this.Child == null)
            {
                yield return NodeResult.Failure;
                yield break;
            }
            IEnumerator<NodeResult> task = this.Child.GetNodeTask();
            while (task.MoveNext())
            {
                NodeResult t = task.Current;
                #if (UNITY_ADS || DEVELOPMENT_BUILD || UNITY_EDITOR)
                Debug.Log(this.debugText + " " + ((bool) this.entity ? this.entity.name : "??") + " " + t, this.entity);
                #endif
                yield return t;
            }
        }

        public override string ToString()
        {
            return "DebugResult - " + this.debugText;
        }
    }
}
