/*
 * Tracks the product IDs still waiting in a restore pass, plus whether a restore is running and
 * whether it had errors.
 */
using System.Collections.Generic;


namespace Assets._GUI._Daikon.Menu.Shop
{
    public class RestoreState
    {
        /// <summary>
        /// toRestoreCount counts only successful adds and Remove does not lower it. So it holds the
        /// total queued since Start, while Count holds how many remain. For example, after adding
        /// A, A and B and then removing A, toRestoreCount is 2 and Count is 1.
        /// </summary>
        private HashSet<string> toRestore = new HashSet<string>();

        public bool isRestoring;
        public bool restoreHadErrors;
        public int toRestoreCount;

        public RestoreState() {}

        /// <summary>
        /// A duplicate ID returns false and is not counted.
        /// </summary>
        public bool Add(string item) {
            var a = toRestore.Add(item);
            if (a)
                toRestoreCount++;
            return a;
        }

        public bool Remove(string product) {
            return toRestore.Remove(product);
        }

        public int Count {
            get { return toRestore.Count; }
        }

        /// <summary>
        /// Start and Stop reset the same state and differ only in isRestoring.
        /// </summary>
        public void Start() {
            isRestoring = true;
            toRestore.Clear();
            restoreHadErrors = false;
            toRestoreCount = 0;
        }
        public void Stop() {
            isRestoring = false;
            toRestore.Clear();
            restoreHadErrors = false;
            toRestoreCount = 0;
        }
    }
}
