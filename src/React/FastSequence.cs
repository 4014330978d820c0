/*
 * Sequence that runs active children in order, failing as soon as one fails and succeeding once
 * all have finished; with no active children it succeeds at once.
 */
namespace React
{
    using System.Collections.Generic;
    using Assets._Controllable.BasicEntity;
    using UnityEngine;

    [ReactNode]
    public class FastSequence : BranchNode
    {
        public override IEnumerator<NodeResult> NodeTask()
        {
            foreach (BaseNode child in ActiveChildren())
            {
                IEnumerator<NodeResult> task = child.GetNodeTask();

                while (task.MoveNext())
                {
                    NodeResult t = task.Current;

                    // Continue is passed up while a child runs. Success, or a child task ending
                    // with no result, moves on to the next child.
                    if (t == NodeResult.Continue)
                    {
                        yield return NodeResult.Continue;
                    }
                    else if (t == NodeResult.Failure)
                    {
                        yield return NodeResult.Failure;
                        yield break;
                    }
                    else if (t == NodeResult.Success)
                    {
                        break;
                    }
                }
            }

            yield return NodeResult.Success;
        }

        public override string ToString()
        {
            return "FastSequence";
        }
    }
}
