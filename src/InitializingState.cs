/// <summary>
/// First state of the GUI flow. On entering, it asks the layout manager to build the common layout
/// for the current layout type, or goes straight to menu loading when that layout already exists.
/// In the first case the transition waits for the common-layout-created event; that handler is
/// subscribed during GUI registration and removed on unregistration only while the manager still
/// tests true.
/// </summary>
public class InitializingState : GameState
{
    public InitializingState() {}

    public override void EnterLogic()
    {
        base.EnterLogic();
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();

        if (PersistentSingleton<GUIManager>.instance.CommonLayout == null)
        {
            PersistentSingleton<LayoutManager>.instance.CreateCommonLayout(PersistentSingleton<LayoutManager>.instance.CurrentLayoutType);
        }
        else
        {
            GameStateManager.GoToState(GameStateType.LoadingMenu);
        }
    }

    public override void ExitGUI()
    {
        base.ExitGUI();
    }

    protected override void RegisterLogicEvents()
    {

    }

    protected override void UnregisterLogicEvents()
    {
    }

    protected override void RegisterGUIEvents()
    {
        PersistentSingleton<LayoutManager>.instance.onCommonLayoutCreatedEvent += OnCommonLayoutCreated;
    }

    protected override void UnregisterGUIEvents()
    {
        if (PersistentSingleton<LayoutManager>.instance)
        {
            PersistentSingleton<LayoutManager>.instance.onCommonLayoutCreatedEvent -= OnCommonLayoutCreated;
        }
    }

    public void OnCommonLayoutCreated()
    {
        GameStateManager.GoToState(GameStateType.LoadingMenu);
    }
}
