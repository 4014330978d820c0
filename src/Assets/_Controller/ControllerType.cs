/*
 * Byte enum choosing a master or network-slave controller, plus delegates for controller commands,
 * for hits and support with their source skill, and for kills with a kill state.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Controller
{
    public enum ControllerType : byte
    {
        SlaveNetwork = 0,
        Master = 1
    }

    public delegate void OnControllerCommand();

    public delegate void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill);

    public delegate void OnHandleSupport(float heal, IAttackerControllable supporter, Skill skill);

    public delegate void OnHandleKill(IEntityControllable victim, KillState killState);
}
