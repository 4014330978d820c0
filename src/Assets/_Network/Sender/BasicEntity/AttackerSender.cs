using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using ExitGames.Client.Photon;

namespace Assets._Network.Sender.BasicEntity
{
    /// <summary>
    /// Sends an attacker's state: the entity's, plus what AttackerSlaveController reads (attack
    /// target, attack mode and last cast skill). The changes themselves are queued by the
    /// attacker's setters.
    /// </summary>
    public class AttackerSender : EntitySender
    {
        private readonly Attacker attacker;

        public AttackerSender(Attacker entity)
            : base(entity)
        {
            attacker = entity;
        }

        public override void GetAllProperties(Hashtable toSendHashtable)
        {
            base.GetAllProperties(toSendHashtable);
            toSendHashtable[EntityProperty.AttackTarget] = attacker.AttackTarget != null ? attacker.AttackTarget.Id : -1;
            toSendHashtable[EntityProperty.AttackMode] = attacker.AttackMode;
            toSendHashtable[EntityProperty.LastCastedSkillId] = attacker.LastCastedSkill != null ? attacker.LastCastedSkill.MyId : -1;
        }
    }
}
