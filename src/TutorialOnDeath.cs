/*
 * Points the player to the shop after a setback, once TutorialOnAfterConquesting finishes. It then
 * waits for one of two events: the local hero dies, or a ticket-drop event fires while the local
 * team's ticket count exceeds the other's by at least 100. A death shows the death message at
 * once. The ticket case calls HandleSupport on the hero, spawns a lightning effect and shows the
 * lightning message on the next per-second update. The message highlights the shop button, which
 * stays hidden from Init until ClearConnections, and opening the shop finishes the tutorial.
 */
using Assets;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Tutorial;
using Assets.game;
using QTree;
using System;
using UnityEngine;

public class TutorialOnDeath : SimpleTutorial
{
    GUISelectiveShadowRenderer guiShadowSelection;
    private bool wasAttacking;

    public override bool Init()
    {
        messageType = TutorialMessageType.Auto;

        hideBlock = true;

        if (TutorialManager.IsTutorialModeOn && PlayerManager.instance.LocalHero != null)
        {
            Tutorial afterconquesting = TutorialManager.instance.GetTutorial(typeof(TutorialOnAfterConquesting));
            afterconquesting.onTutorialFinish += TutorialOnAfterConquestingEnd;

            // The shop button stays hidden until ClearConnections turns it back on.
            _GUI._Daikon.Layout.UIGameLayout.instance.HUDShopButton.gameObject.SetActive(false);

            return true;
        }
        return false;
    }

    private void TutorialOnAfterConquestingEnd(Tutorial tut, bool dontShowAgain)
    {
        PlayerManager.instance.LocalHero.LocalEntity.onStateChanged += OnStateChange;

        Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>().OnEastTeamTicketDrop += OnEastTicketDrop;
        Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>().OnWestTeamTicketDrop += OnWestTicketDrop;
    }

    void OnEastTicketDrop()
    {
        if (Singleton<PlayerManager>.instance.LocalHero.EntityTeam == Team.West)
        {
            TicketCaptureQuest quest = Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>();
            // Example: West 350 and East 250 differ by 100 and trigger the step, while West 349
            // would not; only the local team being ahead by that margin counts.
            if (quest.WestTicketsCount - quest.EastTicketsCount >= 100)
            {
                OnTicketImbalance();
            }
        }
    }

    void OnWestTicketDrop()
    {
        if (Singleton<PlayerManager>.instance.LocalHero.EntityTeam == Team.East)
        {
            TicketCaptureQuest quest = Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>();
            if (quest.EastTicketsCount - quest.WestTicketsCount >= 100)
            {
                OnTicketImbalance();
            }
        }
    }

    private void OnTicketImbalance()
    {
        // Unhooked before the next call, so any Dead state reached from here on does not also open
        // the ordinary death message through OnStateChange.
        PlayerManager.instance.LocalHero.LocalEntity.onStateChanged -= OnStateChange;
        PlayerManager.instance.LocalHero.Controller.HandleSupport(-100000, PlayerManager.instance.LocalHero, null);

        Transform trans = (Transform)UnityEngine.Object.Instantiate(TutorialManager.instance.killingLightning, PlayerManager.instance.LocalHero.Position, Quaternion.identity);
        // The lightning instance gets an Autodestroy component with liveTime set to 1.
        trans.gameObject.GetOrAddComponent<Autodestroy>().liveTime = 1f;
        // This also removes both ticket handlers, so further drops cannot repeat this step.
        ClearConnections();

        // The message waits for the next per-second update; the handler removes itself first so it
        // runs only once.
        GameManager.instance.onPerSecondUpdate += AfterTimeShowImbalanceMsg;
    }

    void AfterTimeShowImbalanceMsg()
    {
        GameManager.instance.onPerSecondUpdate -= AfterTimeShowImbalanceMsg;
        ShowMessage(true);
    }

    private void OnStateChange(EntityState before, EntityState after, IEntityControllable e)
    {
        // Only entering Dead counts; connections are cleared before the message so a later death
        // cannot show it again.
        if (after == EntityState.Dead)
        {
            ClearConnections();
            ShowMessage(false);
        }
    }

    private void ShowMessage(bool hitByLightning)
    {
        string str = string.Empty;

        if (!hitByLightning)
            str = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_ON_DEATH);
        else
            str = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_ON_DEATH_LIGHTNING);

        ShowMessageProportional(str, _GUI._Daikon.Popup.DialogSize.Medium);
        AddDrawnings(TutorialSteps.TutorialStepEnum.Death);

        // Opening the shop is what finishes this tutorial, through OnShopShop.
        _GUI._Daikon.HUD.HUDShop.onShowShop += OnShopShop;

        _GUI._Daikon.Layout.UIGameLayout.instance.hudShopButtonTutSupport.SetActive(true);
        // Stored so OnTutorialFinish can destroy it; it is null if the tutorial ends before any
        // message is shown.
        this.guiShadowSelection = GUISelectiveShadowRenderer.CreateGUISelection(null, _GUI._Daikon.Layout.UIGameLayout.instance.HUDShopButton.GUIManager.RenderCamera);
        ShowTexturedShadow(this.guiShadowSelection.RenderTex);

        TutorialParticlesContainer.instance.shopOpenIndicator.gameObject.SetActive(true);
        TutorialParticlesContainer.instance.shopOpenIndicator.position = _GUI._Daikon.Layout.UIGameLayout.instance.HUDShopButton.GetCenter();
    }

    /// <summary>
    /// Steps run in order and only NullReferenceException is caught, so a null at one step skips
    /// the steps after it and is logged.
    /// </summary>
    private void ClearConnections()
    {
        try
        {
            _GUI._Daikon.Layout.UIGameLayout.instance.HUDShopButton.gameObject.SetActive(true);

            // Without braces, the null check guards only the next line.
            if (PlayerManager.instance.LocalHero != null)
            PlayerManager.instance.LocalHero.LocalEntity.onStateChanged -= OnStateChange;
            _GUI._Daikon.HUD.HUDShop.onShowShop -= OnShopShop;

            Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>().OnEastTeamTicketDrop -= OnEastTicketDrop;
            Singleton<QuestManager>.instance.GetQuest<TicketCaptureQuest>().OnWestTeamTicketDrop -= OnWestTicketDrop;

            Tutorial afterconquesting = TutorialManager.instance.GetTutorial(typeof(TutorialOnAfterConquesting));
            if (afterconquesting != null)
            {
                afterconquesting.onTutorialFinish -= TutorialOnAfterConquestingEnd;
            }
        }
        catch (NullReferenceException ex)
        {
            Debug.LogError(ex);
        }
    }

    void OnShopShop()
    {
        OnTutorialFinish();
    }

    protected override void OnTutorialFinish()
    {
        if (this.guiShadowSelection != null)
            UnityEngine.Object.Destroy(this.guiShadowSelection.gameObject);

        HideTexturedShadow();

        _GUI._Daikon.Layout.UIGameLayout.instance.hudShopButtonTutSupport.SetActive(false);

        HidePopup();

        ClearConnections();

        if (TutorialParticlesContainer.instance != null)
            TutorialParticlesContainer.instance.shopOpenIndicator.gameObject.SetActive(false);

        base.OnTutorialFinish();
    }
}
