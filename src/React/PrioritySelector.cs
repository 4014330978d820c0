/*
 * Selector that, each time a running child returns Continue, re-runs the higher-priority children
 * before it, so earlier children are checked again while a later one is running.
 */
namespace React
{
    using System.Collections.Generic;
    using UnityEngine;

    [ReactNode]
    public class PrioritySelector : BranchNode
    {
        public override IEnumerator<NodeResult> NodeTask()
        {
            return this.NodeTask(null);
        }

        /// <summary>
        /// endChild limits a pass to the children before it; the public NodeTask passes null, which
        /// covers all active children.
        /// </summary>
        private IEnumerator<NodeResult> NodeTask(BaseNode endChild = null)
        {
            foreach (BaseNode child in ActiveChildren())
            {
                if (ReferenceEquals(child, endChild))
                    break;
                IEnumerator<NodeResult> task = child.GetNodeTask();

                while (task.MoveNext())
                {
                    NodeResult t = task.Current;

                    if (t == NodeResult.Continue)
                    {
                        yield return t;

                        IEnumerator<NodeResult> newTask = this.NodeTask(child);
                        while (newTask.MoveNext())
                        {
                            // Failures of the recheck, including its final Failure, are dropped,
                            // and other results are passed up; after the recheck ends the running
                            // child's task resumes. Example: with A, B, C, if B continues, A runs
                            // again and its Failure is hidden before B goes on.
                            if (newTask.Current != NodeResult.Failure)
                                yield return newTask.Current;
                        }

                    }
                    else if (t == NodeResult.Failure)
                        break;
                    else if (t == NodeResult.Success)
                    {
                        yield return t;
                        yield break;
                    }
                }
            }

            yield return NodeResult.Failure;
        }

        public override string ToString()
        {
            return "PrioritySelector";
        }
    }
}
