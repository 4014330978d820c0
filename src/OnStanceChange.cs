/*
 * Callback that receives the hero sender, then the previous and the new stance integers.
 */
using Assets._Controllable.BasicEntity;

public delegate void OnStanceChange(IHeroControllable sender, int before, int after);
