/*
 * Callback that receives the victim, the gold value as a float, and the receiving hero.
 */
using Assets._Controllable.BasicEntity;

public delegate void OnGoldDrop(IEntityControllable victim, float value, IHeroControllable receiver);
