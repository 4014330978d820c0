/*
 * Runs active children in order until one succeeds, passing on Continue while a child runs. It
 * moves the successful child to the front or back of children according to mutation, so later runs
 * try that child first or last; if no child succeeds it fails.
 */
namespace React
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets._Controllable.BasicEntity;
    using UnityEngine;

    [ReactNode]
    public class FastMutatingSelector : BranchNode
    {
        [ReactVar("Mutation")]
        public MutationPolicy mutation;

        public override IEnumerator<NodeResult> NodeTask()
        {
            // The loop works on a copy, so reordering children below doesn't change which children
            // this run visits.
            BaseNode[] activeNodes = ActiveChildren().ToArray();
            foreach (var child in activeNodes)
            {
                var task = child.GetNodeTask();

                while (task.MoveNext())
                {
                    NodeResult t = task.Current;

                    if (t == NodeResult.Continue)
                        yield return NodeResult.Continue;
                    else if (t == NodeResult.Failure)
                        break;
                    else if (t == NodeResult.Success)
                    {
                        //mutate
                        children.Remove(child);
                        // Any policy other than Prepend is handled as Append.
                        if (this.mutation == MutationPolicy.Prepend)
                            children.Insert(0, child);
                        else // MutationPolicy.Append
                            children.Add(child);

                        //return positive feedback
                        yield return NodeResult.Success; yield break;
                    }//end if success
                }//end while task
            }//end loop children

            //negative feedback
            yield return NodeResult.Failure;
        }

        public override string ToString()
        {
            return "FastMutatingSelector";
        }
    }
}
