/*
 * Selector that tries active children in order and succeeds as soon as one succeeds; with no
 * success, including when there are no active children, it fails.
 */
namespace React
{
    using System.Collections.Generic;
    using Assets._Controllable.BasicEntity;
    using UnityEngine;

    [ReactNode]
    public class FastSelector : BranchNode
    {
        public override IEnumerator<NodeResult> NodeTask()
        {
            IEnumerable<BaseNode> nodes = ActiveChildren();
            foreach (BaseNode child in nodes)
            {
                IEnumerator<NodeResult> task = child.GetNodeTask();

                while (task.MoveNext())
                {
                    NodeResult t = task.Current;

                    // Continue is passed up. Failure, or a child task ending with no result, moves
                    // on to the next child.
                    if (t == NodeResult.Continue)
                        yield return NodeResult.Continue;
                    else if (t == NodeResult.Failure)
                        break;
                    else if (t == NodeResult.Success)
                    {
                        yield return NodeResult.Success; yield break;
                    }
                }
            }

            //negative feedback
            yield return NodeResult.Failure;
        }

        public override string ToString()
        {
            return "FastSelector";
        }
    }
}
