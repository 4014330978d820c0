using System;

namespace Pathfinding {
	/** Path ending condition which ends a path when the end node is found.
	 */
	public class ABPathEndingCondition : PathEndingCondition {
		protected ABPath abPath;

		public ABPathEndingCondition (ABPath p) {
			if (p == null) throw new ArgumentNullException("Please supply a non-null path");

			abPath = p;
		}

		public override bool TargetFound (PathNode node) {
			// Only the exact end node instance ends the search.
			return node.node == abPath.endNode;
		}
	}
}
