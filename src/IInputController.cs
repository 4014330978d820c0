/*
 * Input controller contract. Its events report skill activation, skill upgrade and consumable use,
 * along with their failures, by integer index; further events cover skill cast, teleport cast and
 * ping. Matching command methods exist, together with paired RegisterEvents and UnregisterEvents
 * calls and Enable and Disable.
 */
using Assets._Controllable.BasicEntity;
using Assets._Inventory;
using Assets._Inventory.New;
using UnityEngine;

public interface IInputController
{
	event System.Action<int> onSkillActivate;
    event System.Action<int> onSkillActivateFailed;
    event System.Action<int> onSkillUpgrade;
    event System.Action<int> onConsumableUse;
    event System.Action<int> onConsumableUseFailed;
    event System.Action onSkillCast;
    event System.Action onTeleportCast;
    event System.Action onPingActivate;
    event System.Action<Skill> onCurrentTargetSkillSet;

    IJoystick Joystick { get; }
    bool IsLocked { get; }


    void RegisterEvents();
    void UnregisterEvents();

    Skill CurrentTargetSkill { get; set; }
    ItemSlot SlotWithSkillItem { get; set; }

    /// <summary>
    /// Takes two integers, an index and a slot, to test where a skill sits.
    /// </summary>
    bool IsSkillOnSlot(int index, int slot);

    bool IsSkillAvailable(int i);
    void ActivateSkill(int skillIndex);
    void UpgradeSkill(int index);
    void UseConsumable(int consumableIndex);
    void CastTeleport();
    void ActivatePing();
    void ToggleTarget(EType type);

    void Enable();
    void Disable();
}
