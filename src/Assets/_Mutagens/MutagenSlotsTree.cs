/*
 * Holds one page of mutagen slots as a tree built at construction: a PeakOfEvolution White root
 * with id 0, three Advanced middle slots (Red, Blue, Yellow) with ids 1 to 3, and two Basic leaves
 * under each with ids 4 to 9 that share their parent's colour. AddMutagen places or clears a
 * mutagen by slot or by id. Before placing, it requires every child to be filled and the tiers to
 * match. It then updates the parent's lock, the colour-match bonus and whether the mutagen is
 * active. GetActiveMutagensList walks the whole tree and collects the active mutagens plus each
 * slot's bonus copies.
 */
using Assets._Mutagens.New;
using System;
using System.Collections.Generic;

namespace Assets._Mutagens
{
    public class MutagenSlotsTree
    {
        /// <summary>
        /// Number of middle slots created under the root.
        /// </summary>
        private const int StandardMutagenTreeDepth = 3;

        private MutagenSlot _root;
        private MutagenTreeChangeHandler _mutagenTreeChangeHandler;
		
        public MutagenSlotsTree(int id)
        {
            Id = id;
            Initialize();
			Name = "Mutagen Page " + id;
        }

        public int Id { get; set; }
		public string Name { get; set; }

        private void Initialize()
        {
            _root = GenerateStandardTree(0);
        }

        public List<MutagenSlot> GetMutagenSlots() {
            var list = new List<MutagenSlot>();
            MutagenSlotsToList(_root, list);
            return list;
        }

        /// <summary>
        /// Pre-order walk: a slot is listed before its children, so the root comes first.
        /// </summary>
        private void MutagenSlotsToList(MutagenSlot root, List<MutagenSlot> list) {
            if (root != null) {
                list.Add(root);
                foreach (var child in root.Children) {
                    MutagenSlotsToList(child, list);
                }
            }
        }

		/// <summary>
		/// Gets All active mutagens and bonuses from the tree
		/// </summary>
		/// <returns>The mutagens list.</returns>
        public List<Mutagen> GetActiveMutagensList() {
            var list = new List<Mutagen>();
            var mutagenSlots = GetMutagenSlots();
            foreach (var mutagenSlot in mutagenSlots) {
                // Bonus copies are added even when the slot's own mutagen is inactive, because the
                // two checks are independent.
                if (mutagenSlot.Mutagen  != null && mutagenSlot.IsMutagenActive) {
                    list.Add(mutagenSlot.Mutagen);
                }
                if (mutagenSlot.MatchingBonus != null) {
                    list.AddRange(mutagenSlot.MatchingBonus);
                }
            }
            return list;
        }

        public AddMutagenMessage AddMutagen(MutagenSlot mutagenSlot, Mutagen mutagen, out Mutagen returnMutagen)
        {
            // returnMutagen always receives the slot's previous mutagen, even when the call is
            // refused.
            returnMutagen = mutagenSlot.Mutagen;
            // Clearing is refused while the parent holds a mutagen, so slots are emptied from the
            // top down.
            if (mutagen == null)
            {
                if (mutagenSlot.Parent != null && mutagenSlot.Parent.Mutagen != null)
                {
                    return AddMutagenMessage.CannotClearSlotParentSlotIsFilled;
                }
                // Setting null makes the slot reset its lock by tier; the lock is then recomputed
                // below from its children, e.g. a leaf ends unlocked.
                mutagenSlot.Mutagen = null;
                mutagenSlot.IsMutagenActive = false;
                if (mutagenSlot.Parent != null) {
                    // The parent now has an empty child, so this locks it.
                    mutagenSlot.Parent.Locked = ShouldMutagenSlotBeLocked(mutagenSlot.Parent);
                }
                mutagenSlot.Locked = ShouldMutagenSlotBeLocked(mutagenSlot);
                return AddMutagenMessage.ClearedSlot;
            }
            // A slot takes a mutagen only when all of its children are filled; leaves have no
            // children and always pass.
            if (!AreChildrenSlotsFilled(mutagenSlot))
            {
                return AddMutagenMessage.ChildSlotIsEmpty;
            }

            if (!IsSameTier(mutagenSlot, mutagen)) {
                return AddMutagenMessage.DifferentTierLevel;
            }
            // A mutagen already here is replaced without a check, and the caller gets it back
            // through returnMutagen.
            mutagenSlot.Mutagen = mutagen;
            if (mutagenSlot.Parent != null)
            {
                mutagenSlot.Parent.Locked = ShouldMutagenSlotBeLocked(mutagenSlot.Parent);
            }

            //Add bonus if dna matches
            if (IsMutagenMatchingSlotColor(mutagenSlot, mutagen))
            {
                GenerateSlotBonus(mutagenSlot, mutagen);
            }

            //mix children colors - check if it should be active
            mutagenSlot.IsMutagenActive = ShouldMutagenBeActive(mutagenSlot, mutagen);

            return AddMutagenMessage.MutagenAddedCorrectly;
        }

        private bool IsSameTier(MutagenSlot mutagenSlot, Mutagen mutagen) {
            return mutagenSlot.Tier == mutagen.Tier;
        }

        private bool ShouldMutagenSlotBeLocked(MutagenSlot mutagenSlot)
        {
            // A slot stays locked while any child is empty; a leaf has no children and so is never
            // locked here.
            foreach (var childMutagenSlot in mutagenSlot.Children)
            {
                if (childMutagenSlot.Mutagen == null)
                {
                    return true;
                }
            }
            return false;
        }
        private bool ShouldMutagenBeActive(MutagenSlot mutagenSlot, Mutagen mutagen) {
            // Active when the children mix to None or to the mutagen's own colour. E.g. with Red,
            // Blue and Yellow mutagens in the middle slots the root mixes to White, so only a
            // White mutagen is active there. A leaf mixes to None and is always active.
            var mutagenColor = mutagenSlot.MixColors();
            return mutagenColor == MutagenColor.None || mutagenColor == mutagen.Color;
        }
        public AddMutagenMessage AddMutagen(int index, Mutagen mutagen, out Mutagen returnMutagen) {
            // GetSlot returns null for an unknown id, and AddMutagen then throws when it reads the
            // slot.
            var mutagenSlot = GetSlot(index, _root);
            return AddMutagen(mutagenSlot, mutagen, out returnMutagen);
        }

        private bool AreChildrenSlotsFilled(MutagenSlot mutagenSlot)
        {
            foreach (var child in mutagenSlot.Children)
            {
                if (child.Mutagen == null)
                {
                    return false;
                }
            }
            return true;
        }

		/// <summary>
		/// Tells wether mutagen is equal to its slot color
		/// </summary>
		/// <returns><c>true</c>, if mutagen matches the slot color, <c>false</c> otherwise.</returns>
		/// <param name="mutagenSlot">Slot</param>
		/// <param name="mutagen">Mutagen.</param>
        private bool IsMutagenMatchingSlotColor(MutagenSlot mutagenSlot, Mutagen mutagen)
        {
            return mutagenSlot.Color == mutagen.Color;
        }

		/// <summary>
		/// Generates the slot bonus: the mutagen added twice
		/// </summary>
		/// <param name="mutagen">Mutagen.</param>
        private void GenerateSlotBonus(MutagenSlot mutagenSlot, Mutagen mutagen) {
            // A new list replaces any earlier bonus, so repeated matches never hold more than two
            // copies.
            mutagenSlot.MatchingBonus = new List<Mutagen>();
            mutagenSlot.MatchingBonus.Add(mutagen);
            mutagenSlot.MatchingBonus.Add(mutagen);
        }

        public Mutagen RemoveMutagen(int index)
        {
            var mutagenSlot = GetSlot(index, _root);
            var mutagen = mutagenSlot.Mutagen;
            // Skips the parent check that AddMutagen applies when clearing, and leaves the slot's
            // lock as its tier reset sets it.
            mutagenSlot.Mutagen = null;
            return mutagen;
        }

        public MutagenSlot GetSlotById(int id)
        {
            return GetSlot(id, _root);
        }

        private MutagenSlot GetSlot(int id, MutagenSlot root)
        {
            // Depth-first search that returns the first slot with the id, or null when none
            // matches.
            if (root.Id == id)
            {
                return root;
            }

            MutagenSlot returnSlot = null;
            foreach (var mutagenSlot in root.Children)
            {
                returnSlot = GetSlot(id, mutagenSlot);
                if (returnSlot != null)
                {
                    break;
                }
            }
            return returnSlot;
        }

        public List<MutagenSlot> GetMutagenTreeLeaves()
        {
            return GetMutagenLeaves(_root);
        }

        private List<MutagenSlot> GetMutagenLeaves(MutagenSlot root)
        {
            var leaves = new List<MutagenSlot>();
            foreach (MutagenSlot child in root.Children)
            {
                // Only childless slots are collected; the root itself is never returned, even with
                // no children.
                if (child.Children.Count <= 0)
                {
                    leaves.Add(child);
                }
                else
                {
                    leaves.AddRange(GetMutagenLeaves(child));
                }
            }
            return leaves;
        }

		/// <summary>
		/// Generates the standard tree: a root slot, 3 children, and 2 children each
		/// </summary>
		/// <returns>The standard tree generated</returns>
		/// <param name="id">Start Id</param>
        private MutagenSlot GenerateStandardTree(int id)
        {
            
            MutagenSlot returnSlot = new MutagenSlot(id, null, MutagenColor.White, MutagenTier.PeakOfEvolution);
            returnSlot.Locked = true;
            for (int i = 0; i < StandardMutagenTreeDepth; i++)
            {
                // id = id + 1 advances the shared counter, so the middle slots get 1, 2 and 3 and
                // the leaves continue from 4.
                MutagenSlot mutagenSlot = new MutagenSlot(id = id + 1, returnSlot, GenerateColorForMidSlots(i), MutagenTier.Advanced);
                mutagenSlot.Locked = true;
                returnSlot.AddChild(mutagenSlot);
            }

            int j = 0;
            foreach (MutagenSlot midMutagenSlots in returnSlot.Children)
            {
                for (int k = 0; k < 2; k++)
                {
                    // j runs across all six leaves, so the first middle slot's leaves get colour
                    // indexes 0 and 1 (Red), matching that slot's own Red.
                    MutagenSlot mutagenSlot = new MutagenSlot(id = id + 1, midMutagenSlots, GenerateColorForLeavesSlots(j), MutagenTier.Basic);
                    midMutagenSlots.AddChild(mutagenSlot);
                    j++;
                }
            }
            return returnSlot;
        }

        private MutagenColor GenerateColorForMidSlots(int slotNumber)
        {
            switch (slotNumber)
            {
                case 0: return MutagenColor.Red;
                case 1: return MutagenColor.Blue;
                case 2: return MutagenColor.Yellow;
            }
            // Indexes outside the three middle slots give None.
            return MutagenColor.None;
        }

        private MutagenColor GenerateColorForLeavesSlots(int slotNumber)
        {
            switch (slotNumber)
            {
                case 0:
                case 1: return MutagenColor.Red;
                case 2:
                case 3: return MutagenColor.Blue;
                case 4:
                case 5: return MutagenColor.Yellow;
            }
            // Indexes past the six leaves give None.
            return MutagenColor.None;
        }

        #region MutagenTreeChangerDelegate

        public delegate void MutagenTreeChangeHandler(MutagenSlot mutagenSlot);

        public void AddMutagenTreeChangeHandler(MutagenTreeChangeHandler handler) {
            _mutagenTreeChangeHandler += handler;
        }

        public void RemoveMutagenTreeChangeHandler(MutagenTreeChangeHandler handler) {
            if (_mutagenTreeChangeHandler != null) {
                _mutagenTreeChangeHandler -= handler;
            }
        }

        #endregion

        public MutagenSlot Root
        {
            get { return _root; }
        }

		/// <summary>
		/// Clears the slots by setting mutagens to null
		/// </summary>
		public void Clear(){
			var slots = GetMutagenSlots();
			foreach (var slot in slots)
			{
				// Each null assignment resets that slot by tier, so Advanced and Peak slots end
				// locked and leaves unlocked.
				slot.Mutagen = null;
			}
		}
    }
}
