/*
 * Behaviour-tree leaf that loads a subtree from a Reactable's JSON at Init and then passes through
 * that subtree's results. Before loading, it looks for a hero-specific Reactable in
 * BotManager.CustomSubAI and uses it in place of the configured one.
 */
namespace React
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::React;
    using UnityEngine;

    [ReactNode]
    public class HeroCustomImport : LeafNode
    {
        [ReactVar]
        public Reactable reactable;

        private BaseNode importedChild;

        public override void Init(Reactor reactor)
        {
            base.Init(reactor);
            if (reactable != null)
            {
                try
                {
                    var hero = this.GetEntityComponent<Hero>();
                    // The override's name is the hero's CodeName followed by the configured
                    // reactable's name, e.g. 'Mage' and 'Attack' give 'MageAttack'. When no match
                    // exists the configured reactable stays.
                    var heroName = hero.CodeName + this.reactable.name;

                    Reactable currentReactable = Singleton<BotManager>.instance.CustomSubAI.FirstOrDefault(c => c.name == heroName);

                    if (currentReactable != null)
                        reactable = currentReactable;
                }
                catch (Exception e)
                {
                    // Any failure in the lookup, such as no Hero being found, is logged and the
                    // configured reactable is still imported.
                    var me = this.GetEntityComponent<EntityActions>();
                    UnityMock.Debug.LogError("[React] Error in HeroCustomImport in" + (me ? me.name : "[null]") + "\n" + e, gameObject);
                }

                reactor.AddComponentsIfMissing(reactable);
                Root root = (Root)JsonSerializer.Decode(reactable.json);
                root.PreProcess(gameObject, reactor);
                // Only the first child of the decoded root is used as the imported subtree.
                this.importedChild = root.children[0];
                if (this.importedChild == null)
                {
                    Debug.LogWarning("Imported root: " + root + " \nImported reactable: " + reactable
                        + "\nImported reactable behaviours: " + reactable.behaviourTypes + "\nReactor: " + reactor);
                    Debug.Log(reactable.json);
                }
            }
            else Debug.LogError("[Import Reactable Node] no reactable to import!\n Reactor.reactable = " + reactor.reactable);
        }

        public override IEnumerator<NodeResult> NodeTask()
        {
            // Requires Init to have set importedChild; each result of its task is yielded
            // unchanged.
            IEnumerator<NodeResult> task = importedChild.GetNodeTask();
            while (task.MoveNext())
                yield return task.Current;
        }

        public override string ToString()
        {
            return string.Format("HeroCustomImport - {0}", reactable == null ? string.Empty : reactable.name);
        }

        /// <summary>
        /// Looks on this node's GameObject and then on its direct parent only, and returns null if
        /// neither has a T.
        /// </summary>
        public T GetEntityComponent<T>() where T : Component
        {
            T comp = this.gameObject.GetComponent<T>();

            if (comp == null && this.gameObject.transform.parent != null && this.gameObject.transform.parent.gameObject != null)
                comp = this.gameObject.transform.parent.gameObject.GetComponent<T>();

            return comp;
        }

    }
}
