/*
 * Outcomes of adding a mutagen to a slot or clearing one, covering success, an empty child slot, a
 * tier mismatch, a cleared slot and a clear that a filled parent slot prevents.
 */
namespace Assets._Mutagens
{
    public enum AddMutagenMessage { MutagenAddedCorrectly, ChildSlotIsEmpty, DifferentTierLevel, ClearedSlot, CannotClearSlotParentSlotIsFilled }
}
