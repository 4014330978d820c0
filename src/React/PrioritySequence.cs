/*
 * Sequence that, each time a running child returns Continue, re-runs the children before it, so
 * earlier steps are checked again while a later one runs.
 */
namespace React
{
    using System.Collections.Generic;

    [ReactNode]
    public class PrioritySequence : BranchNode
    {
        public override IEnumerator<NodeResult> NodeTask()
        {
            return this.NodeTask(null);
        }

        /// <summary>
        /// endChild ends the pass at that child; the public NodeTask passes null, which covers all
        /// active children.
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
                            // Successes of the recheck, including its final Success, are dropped,
                            // while Continue and Failure are passed up; after the recheck the
                            // running child's task resumes. Example: with A, B, C, if B continues,
                            // A runs again and a Failure from A is yielded.
                            if (newTask.Current != NodeResult.Success)
                                yield return newTask.Current;
                        }

                    }
                    else if (t == NodeResult.Failure)
                    {
                        yield return t;
                        yield break;
                    }
                    else if (t == NodeResult.Success)
                        break;
                }
            }

            yield return NodeResult.Success;
        }

        public override string ToString()
        {
            return "PrioritySequence";
        }
    }
}
