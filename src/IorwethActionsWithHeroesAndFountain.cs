/*
 * Exposes a coroutine action that casts the Vendetta area skill, index 2, toward the fountain.
 */
using System.Collections.Generic;
using React;


class IorwethActionsWithHeroesAndFountain : ActionsWithHeroesAndFountain {
	/// <summary>
	/// Indices identifying skills for the base class cast helpers.
	/// </summary>
	const int DrivenByHatredID = 0, SquirrelsMarkID = 1, VendettaID = 2;


	public IEnumerator<NodeResult> CastVendettaTowardsFountain() {
		return CastAreaTargetTowardsFountain(VendettaID);
	}
}
