/*
 * Builds directional navigation links between the visible character cards of the profile menu,
 * treating them as a grid of inRow cards per row. ShowSection calls RefreshAll, which makes sure a
 * visible card is selected, clears and rebuilds each card's left, right, up and down links with
 * wraparound, and re-initializes the section. RefreshAll then starts two coroutines: one selects
 * the chosen card at end of frame, and one polls the pad's bumpers and triggers to change the
 * filter or page. The checkingTriggers flag keeps a single polling loop alive across repeated
 * refreshes. RefreshNeighbors clears the links on every card and hands off to OnShow.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class UIProfileMenuSectionNavigation : UISectionNavigation
{
    /// <summary>
    /// Number of cards per grid row; every index calculation in SetUpConnections depends on it.
    /// </summary>
    private int inRow = 4;

    /// <summary>
    /// Set while a CheckForTriggers loop is running, so that a second call returns at once.
    /// </summary>
    private bool checkingTriggers = false;

    private _GUI._Daikon.Menu.Profile.UIProfileMenu profileMenu;

    public _GUI._Daikon.Menu.Profile.UIProfileMenu ProfileMenu
    {
        get
        {
            if (profileMenu == null)
            {
                profileMenu = GetComponent<_GUI._Daikon.Menu.Profile.UIProfileMenu>();
            }

            return profileMenu;
        }
    }

    protected override void ShowSection()
    {
        base.ShowSection();

        RefreshAll();
    }

    public void RefreshAll()
    {
        if (!this.ProfileMenu.IsVisible)
            return;

        UISection section = this.ProfileMenu.CharactersList.GetComponent<UISection>();

        // If nothing is selected or the selected card is hidden, the first visible card with a
        // UISectionControl is chosen instead; when there is none, the selection becomes null.
        if (section.selectedChild == null || !section.selectedChild.GetComponent<dfControl>().IsVisible)
        {
            dfControl firstVisible = this.ProfileMenu.CharactersList.Controls.FirstOrDefault(a => a.IsVisible && a.GetComponent<UISectionControl>() != null);
            section.selectedChild = firstVisible != null ? firstVisible.GetComponent<UISectionControl>() : null;
        }

        var visibleCharacters = this.ProfileMenu.CharactersList.Controls.Where(a => a.IsVisible && a.GetComponent<UISectionControl>() != null);

        for (int i = 0; i < visibleCharacters.Count; i++)
        {
            UISectionControl currentSectionControl = visibleCharacters[i].gameObject.GetComponent<UISectionControl>();

            if (currentSectionControl == null)
            {
                Debug.LogWarning("Null", visibleCharacters[i]);
                continue;
            }

            // SetUpConnections only fills links that are null, so stale links must be cleared
            // first or they would survive a filter change.
            currentSectionControl.SelectOnLeft = null;
            currentSectionControl.SelectOnRight = null;
            currentSectionControl.SelectOnUp = null;
            currentSectionControl.SelectOnDown = null;

            SetUpConnections(currentSectionControl, i, visibleCharacters);
        }

        // The section is initialized only after every link is in place.
        this.ProfileMenu.CharactersList.GetComponent<UISection>().Initialize();

        StartCoroutine(this.SelectFirstHero());
        StartCoroutine(this.CheckForTriggers());
    }

    private void SetUpConnections(UISectionControl currentSectionControl, int i, dfList<dfControl> visibleCharacters)
    {
        // Left and right wrap around the whole list: with 6 cards, left of 0 is 5 and right of 5
        // is 0.
        if (currentSectionControl.SelectOnLeft == null)
        {
            int indexLeft = i - 1;

            indexLeft += visibleCharacters.Count;
            indexLeft %= visibleCharacters.Count;

            currentSectionControl.SelectOnLeft = visibleCharacters[indexLeft];
        }

        if (currentSectionControl.SelectOnRight == null)
        {
            int indexRight = i + 1;

            indexRight += visibleCharacters.Count;
            indexRight %= visibleCharacters.Count;

            currentSectionControl.SelectOnRight = visibleCharacters[indexRight];
        }

        if (currentSectionControl.SelectOnDown == null)
        {
            // colIndex holds the grid row of i. With 6 cards and inRow 4, card 1 goes down to 5,
            // card 5 wraps up to 1, and card 2 has nothing below it, so it links to itself.
            int inRowIndex = (i % inRow);
            int colIndex = (i / inRow);

            int totalColumns;

            if (visibleCharacters.Count > (i + inRow))
            {
                totalColumns = (visibleCharacters.Count / inRow) + 1;
                colIndex += 1;
            }
            else
            {
                totalColumns = visibleCharacters.Count / inRow;

                if (((inRowIndex % inRow) >= (visibleCharacters.Count % inRow)))
                    colIndex += 1;
            }

            // When there are fewer than inRow cards, totalColumns is 0, so the modulo is skipped
            // and each card links down to itself.
            if (totalColumns != 0)
            {
                colIndex += totalColumns;
                colIndex %= totalColumns;
            }

            int indexDown = (colIndex * inRow) + inRowIndex;

            currentSectionControl.SelectOnDown = visibleCharacters[indexDown];
        }

        if (currentSectionControl.SelectOnUp == null)
        {
            int inRowIndex = (i % inRow);
            int colIndex = (i / inRow);

            // A position past the partial last row has one row fewer. With 6 cards, card 1 goes up
            // to 5 (wrapping), and card 2 goes up to itself.
            var totalColumns = (visibleCharacters.Count / inRow) + 1;

            if (((inRowIndex % inRow) >= (visibleCharacters.Count % inRow)))
                totalColumns--;

            colIndex -= 1;

            colIndex += totalColumns;
            colIndex %= totalColumns;

            int indexUp = (colIndex * inRow) + inRowIndex;

            currentSectionControl.SelectOnUp = visibleCharacters[indexUp];
        }
    }

    public void RefreshNeighbors()
    {
        // Every control is cleared here, hidden ones included; placeholders are skipped without a
        // log.
        for (int i = 0; i < this.ProfileMenu.CharactersList.Controls.Count; i++)
        {
            dfControl c = this.ProfileMenu.CharactersList.Controls[i];
            UISectionControl uiSectionControl = c.GetComponent<UISectionControl>();
            if (uiSectionControl == null)
            {
                if (c.GetComponent<ProfileCharacterListPlaceholder>() == null)
                {
                    Debug.Log("There is no UISectionControl!", c);
                }

                continue;
            }

            uiSectionControl.SelectOnUp = null;
            uiSectionControl.SelectOnDown = null;
            uiSectionControl.SelectOnLeft = null;
            uiSectionControl.SelectOnRight = null;
        }

        this.OnShow(GetComponent<dfControl>(), true);
    }

    IEnumerator SelectFirstHero()
    {
        // Waits for the end of the frame and then checks visibility again, because the menu may
        // have closed in the meantime.
        yield return new WaitForEndOfFrame();

        if (this.ProfileMenu.IsVisible && ProfileMenu.CharactersList.GetComponent<UISection>().selectedChild != null)
            ProfileMenu.CharactersList.GetComponent<UISection>().selectedChild.Select();
    }

    private IEnumerator CheckForTriggers()
    {
        if (checkingTriggers == true)
            yield break;

        checkingTriggers = true;

        yield return new WaitForEndOfFrame();

        // Uses the profileMenu field directly; this field is already filled because RefreshAll
        // reads ProfileMenu before starting this coroutine. The loop polls once per frame and ends
        // when the menu hides or input leaves the pad.
        while (this.profileMenu.IsVisible && InputManager.InputType == InputType.Pad)
        {
            yield return new WaitForEndOfFrame();

            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.LB))
            {
                // The bumpers step the filter and then rebuild the links, because filtering
                // changes which cards are visible.
                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.filterPanel.SetPreviousFilter();

                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.RefreshNeighbors();
            }

            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RB))
            {
                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.filterPanel.SetNextFilter();

                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.RefreshNeighbors();
            }

            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.LTRIGGER))
            {
                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.PagesChanger.PreviousPage(null, null);
            }

            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RTRIGGER))
            {
                _GUI._Daikon.Menu.Profile.UIProfileMenu.instance.PagesChanger.NextPage(null, null);
            }
        }

        // Clearing the flag lets a later RefreshAll start a new polling loop.
        checkingTriggers = false;
    }
}
