/*
 * Serializable starting values for an attacker, adding combat, mana and projectile-offset settings
 * to the base entity init values.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

[System.Serializable]
public class AttackerInitValues : EntityInitValues {
    public float damage;
    public float attackSpeed;
    public float attackRange;
    public float maxMana;
    public float manaRegen;
    public float abilityPower;
    public Vector3 shootOffset;

    public AttackPowerType powerType;
}
