/*
 * Binds the Drop component as the entity of a remote slave controller.
 */
using Assets._Controllable.BasicEntity;

internal class DropSlaveController : EntitySlaveController {
	public override IEntityControllable Entity { get { return Drop; } }

	protected Drop Drop { get; set; }

	public override void Initialize() {
		Drop = GetEntityComponent<Drop>();

		base.Initialize();
	}
}
