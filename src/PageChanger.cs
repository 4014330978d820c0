/*
 * Turns the pages of the profile menu with an animated page mesh. It grabs screenshots of the left
 * and right halves of the open spread, puts them on the turning page and on static covers, and
 * lets the menu switch its content underneath. A button click starts a turn that plays by itself.
 * A drag on a side area starts a turn that follows the finger; on release it either completes or,
 * if it is not past halfway, the menu is moved back. Start must run first, because it picks the
 * graphics API and computes the normalized rectangles the grabs use, and HideCovers ends every
 * turn by clearing isTurningPage and freeing the grabbed textures.
 */
using _GUI._Daikon.Menu.Profile;
using System.Collections;
using System.Linq;
using UnityEngine;

public class PageChanger : MonoBehaviour
{

    public PageTurnController turningPage;
    public UIProfileMenu ProfileMenu;
    public CameraScreenGrabber screenGrabber;
    public MeshRenderer LeftCover;
    public MeshRenderer RightCover;
    public GameObject HidingCover;

    public dfButton PreviousPageButton;
    public dfButton NextPageButton;

    public dfControl NextPageDragArea;
    public dfControl PreviousPageDragArea;

    /// <summary>
    /// Normalized (0 to 1) screen corners of the left and right pages and, in VH, the page size in
    /// the same units; set once by SetUpPivots and passed to the screen grabber by Screen.
    /// </summary>
    private Vector2 leftPage;
    private Vector2 rightPage;
    private Vector2 VH;

    public Camera ScreenCamera;
    /// <summary>
    /// Markers at the left-top and right-bottom corners of each page; SetUpPivots projects them
    /// through ScreenCamera to find the grab rectangles.
    /// </summary>
    public Transform LeftLT;
    public Transform LeftRB;
    public Transform RightLT;
    public Transform RightRB;
    public GameObject MaskLeft;
    public GameObject MaskRight;

    public Vector3 startpos { get; set; }
    public bool IsTurningPage { get { return isTurningPage; } }

    /// <summary>
    /// Both are set in Start from the graphics device string; SetUpPivots reads only DirectX to
    /// choose between the two pivot conventions.
    /// </summary>
    private bool openGL;
    private bool DirectX;
    
    private bool isTurningPage;
    /// <summary>
    /// True from the start of a drag-driven turn until DelayEndNext or DelayEndPrevious clears it;
    /// the DragEnd handlers act only while it is set.
    /// </summary>
    private bool changingBySwype;
    void Start()
    {
        AddDragEvents();
        var graphicsType = SystemInfo.graphicsDeviceVersion;
        if (graphicsType.Contains("OpenGL"))
        {
            openGL = true;
        }
        else if (graphicsType.Contains("Direct"))
        {
            DirectX = true;
        }
        else if (graphicsType.Contains("Metal"))
        { // for IOS
            DirectX = true;
        }
        else
        {
            Debug.LogError("Using OpenGl screenshot mode! because graphics is not DirectX, Metal or OpenGL its: " + SystemInfo.graphicsDeviceVersion);
            openGL = true;
        }

        // Pivots are computed once here, from the screen size at this moment.
        SetUpPivots();
        ProfileMenu.Control.ControlHidden += ProfileHidden;
    }

    

    /// <summary>
    /// Hiding the profile menu in the middle of a turn tears the turn down the same way a finished
    /// turn does.
    /// </summary>
    void ProfileHidden(dfControl control, bool value)
    {
        HideCovers();
    }

    void OnDestroy()
    {
        RemoveDragEvents();
        ProfileMenu.Control.ControlHidden -= ProfileHidden;
    }

    
    /// <summary>
    /// Acts only when a swipe turn was really started and its page mesh is visible; the rest of the
    /// work waits one frame in DelayEndPrevious.
    /// </summary>
    void PreviousPageDragArea_DragEnd(dfControl control, dfDragEventArgs dragEvent)
    {
        if (dragEvent != null) dragEvent.Use();
        if (turningPage.gameObject.activeInHierarchy && changingBySwype)
        {
            StartCoroutine(DelayEndPrevious());
        }
    }

    IEnumerator DelayEndPrevious()
    {
        yield return null;
        changingBySwype = false;
        turningPage.StopAutoFollowFinger();
        // Progress at or below 0.5 means the page did not pass halfway. The left half is grabbed
        // onto the cover and the menu is sent forward again, undoing the earlier PreviousPage; for
        // example, a release at 0.3 reverts and one at 0.7 completes.
        if (turningPage.Progress <= 0.5f)
        {
            LeftCover.material.SetTexture(0, Screen(leftPage, true, false));
            LeftCover.gameObject.SetActive(true);
            ProfileMenu.NextPage(true);
            DisableChangePageButtons();
        }

        // In both cases the animation is finished first, and only then are the covers removed, the
        // textures freed and the buttons re-evaluated.
        turningPage.FinishPreviousPage(() =>
        {
            HideCovers();
            SetChangePageButtons();
        });
    }

    void NextPageDragArea_DragEnd(dfControl control, dfDragEventArgs dragEvent)
    {
        if (dragEvent != null) dragEvent.Use();
        if (turningPage.gameObject.activeInHierarchy && changingBySwype)
        {
            StartCoroutine(DelayEndNext());
        }
    }

    IEnumerator DelayEndNext()
    {
        yield return null;
        changingBySwype = false;
        turningPage.StopAutoFollowFinger();
        if (turningPage.Progress <= 0.5f)
        {
            RightCover.material.SetTexture(0, Screen(rightPage, false, true));
            RightCover.gameObject.SetActive(true);
            ProfileMenu.PreviousPage(true);
            DisableChangePageButtons();
        }

        turningPage.FinishNextPage(() =>
        {
            HideCovers();
            SetChangePageButtons();
        });
    }

    /// <summary>
    /// Starts a next-page swipe only when no turn is running. High quality begins the animated turn
    /// and then makes the page follow the finger; low quality ends the drag at once and leaves
    /// NextPageLowQuality to decide from the pointer movement.
    /// </summary>
    void NextPageDragAreaOnDragStart(dfControl control, dfDragEventArgs dragEvent)
    {
        if (!turningPage.gameObject.activeInHierarchy && !IsTurningPage)
        {
            if (ProfileMenu.IsThereNextPage())
            {
                if(IsLowQuality)
                {
                    dragEvent.Use();
                    StartCoroutine(NextPageLowQuality());
                    // changingBySwype is not set on this path, so the DragEnd raised here starts
                    // no DelayEndNext.
                    dragEvent.State = dfDragDropState.Dragging;
                    control.OnDragEnd(dragEvent);
                }
                else
                {
                    changingBySwype = true;
                    dragEvent.Use();
                    dragEvent.State = dfDragDropState.Dragging;
                    NextPage(StartTrackFinger);
                }
            }
            else
            {
                // No next page: the drag is cancelled, and because the page mesh stays inactive
                // the DragEnd handler does nothing.
                changingBySwype = true;
                dragEvent.State = dfDragDropState.CancelledNoTarget;
                control.OnDragEnd(dragEvent);
            }
        }
        else
        {
            dragEvent.State = dfDragDropState.CancelledNoTarget;
            control.OnDragEnd(dragEvent);
            dragEvent.Use();
        }
    }

    /// <summary>
    /// Compares the pointer x at drag start with its x one frame later; only a leftward move (for
    /// example 600 to 540) turns to the next page.
    /// </summary>
    IEnumerator NextPageLowQuality()
    {
        var xStart = Input.mousePosition.x;
        yield return null;
        
        if (xStart > Input.mousePosition.x)
            NextPage(null, null);
    }

    /// <summary>
    /// Mirror of NextPageLowQuality: only a rightward move (x increasing) goes back a page.
    /// </summary>
    IEnumerator PreviousPageLowQuality()
    {
        var xStart = Input.mousePosition.x;
        yield return null;

        if (xStart < Input.mousePosition.x)
            PreviousPage(null, null);
    }

    void PreviousPageDragArea_DragStart(dfControl control, dfDragEventArgs dragEvent)
    {
        if (!turningPage.gameObject.activeInHierarchy && !IsTurningPage)
        {
            if (ProfileMenu.IsTherePreviousPage())
            {
                if (IsLowQuality)
                {
                    dragEvent.Use();
                    StartCoroutine(PreviousPageLowQuality());
                    dragEvent.State = dfDragDropState.Dragging;
                    control.OnDragEnd(dragEvent);
                }
                else
                {
                    changingBySwype = true;
                    dragEvent.Use();
                    dragEvent.State = dfDragDropState.Dragging;
                    PreviousPage(StartTrackFinger);
                }
            }
            else
            {
                changingBySwype = true;
                dragEvent.State = dfDragDropState.CancelledNoTarget;
                control.OnDragEnd(dragEvent);
            }
        }
        else
        {
            dragEvent.State = dfDragDropState.CancelledNoTarget;
            control.OnDragEnd(dragEvent);
            dragEvent.Use();
        }
    }

    /// <summary>
    /// Seeds the turning page with startpos, the public drag start position, before it begins
    /// following the finger.
    /// </summary>
    void StartTrackFinger()
    {
        turningPage.SetFingerPos(startpos);
        turningPage.AutoFollowFinger();
    }

   
    /// <summary>
    /// Button handler: after the turn starts, ChangePage plays it through on its own instead of
    /// following a finger, and HideCovers runs when it ends.
    /// </summary>
    public void NextPage(dfControl control, dfMouseEventArgs args)
    {
        NextPage(() =>
        {
            turningPage.ChangePage(HideCovers);
            SetChangePageButtons();
        });
    }

    public void PreviousPage(dfControl control, dfMouseEventArgs args)
    {
        PreviousPage(() =>
        {
            turningPage.ChangePage(HideCovers);
            SetChangePageButtons();
        });
    }

    /// <summary>
    /// Nothing happens unless the menu's NextPage(false) returns true. The right half is grabbed in
    /// this frame, and the left half is grabbed again only after the frame ends, so the two sides
    /// are captured at different points relative to the menu's change.
    /// </summary>
    public void NextPage(System.Action afterStart)
    {
        if (ProfileMenu.NextPage(false))
        {
            if(IsLowQuality)
            {
                SetChangePageButtons();
            }
            else
            {
                ProfileMenu.DisableButtons();
                isTurningPage = true;
                DisableChangePageButtons();
                // A forward turn rotates from 0 to 180 degrees with a positive page width;
                // PreviousPage uses -180 and a negated width to mirror it.
                turningPage.startRot.y = 0;
                turningPage.transform.localEulerAngles = turningPage.startRot;
                turningPage.endRot.y = 180;
                turningPage.pageSize.x = System.Math.Abs(turningPage.pageSize.x);
                Texture2D secondPage = Screen(rightPage, false, true);
                turningPage.Initialize();
                turningPage.SetTexture1(secondPage, null, false);
                LeftCover.material.SetTexture(0, Screen(leftPage, true, false));
                LeftCover.gameObject.SetActive(true);
                // LeftCover shows a static left half while the page mesh is still inactive until
                // the end of the frame.
                HidingCover.SetActive(true);
                StartCoroutine(ChangePage(() =>
                {
                    var firstPage = Screen(leftPage, true, false);
                    turningPage.SetTexture2(firstPage, true, true);
                    turningPage.gameObject.SetActive(true);
                    // afterStart runs only after the page mesh is active, so it can start finger
                    // tracking or auto-play; every caller shown passes a non-null action.
                    afterStart();
                }));
            }
        }
    }

    /// <summary>
    /// Mirror of NextPage: SetTexture2 gets the left half now, SetTexture1 gets the right half
    /// after the frame ends, and RightCover holds the static right side.
    /// </summary>
    private void PreviousPage(System.Action afterStart)
    {
        if (ProfileMenu.PreviousPage(false))
        {
            if(IsLowQuality)
            {
                SetChangePageButtons();
            }
            else
            {
                ProfileMenu.DisableButtons();
                isTurningPage = true;
                DisableChangePageButtons();
                turningPage.startRot.y = 0;
                turningPage.transform.localEulerAngles = turningPage.startRot;
                turningPage.endRot.y = -180;
                turningPage.pageSize.x = -System.Math.Abs(turningPage.pageSize.x);
                Texture2D firstPage = Screen(leftPage, true, false);
                turningPage.Initialize();
                turningPage.SetTexture2(firstPage, true, true);
                RightCover.material.SetTexture(0, Screen(rightPage, false, true));
                RightCover.gameObject.SetActive(true);
                HidingCover.SetActive(true);
                StartCoroutine(ChangePage(() =>
                {
                    var secondPage = Screen(rightPage, false, true);
                    turningPage.SetTexture1(secondPage, null, false);
                    turningPage.gameObject.SetActive(true);
                    afterStart();
                }));
            }
        }
    }

    public static bool IsLowQuality
    {
        // Casting both enum values to int makes Lo and every level ordered below it count as low
        // quality.
        get { return (int)Singleton<QualityManager>.instance.GameQuality <= (int)Quality.Lo; }
    }

    void DisableChangePageButtons()
    {
        PreviousPageButton.Disable();
        NextPageButton.Disable();
    }

    /// <summary>
    /// Defers the action until the end of the current frame, so the grabs inside it happen after
    /// the frame has been drawn.
    /// </summary>
    private IEnumerator ChangePage(System.Action method)
    {
        yield return new WaitForEndOfFrame();
        method();
    }

    public void Hide()
    {
        HideCovers();
    }

    /// <summary>
    /// Common end of every turn and of hiding the menu: re-enables input, clears the turning flag,
    /// destroys the cover textures produced by Screen, and asks the page mesh to free its own.
    /// </summary>
    private void HideCovers()
    {
        ProfileMenu.EnableButtons();
        isTurningPage = false;
        turningPage.gameObject.SetActive(false);
        HidingCover.SetActive(false);
        LeftCover.gameObject.SetActive(false);
        DestroyImmediate(LeftCover.material.GetTexture(0));
        RightCover.gameObject.SetActive(false);
        DestroyImmediate(RightCover.material.GetTexture(0));
        turningPage.DestroyTextures();
    }

    /// <summary>
    /// Each side's button is shown and its drag area made interactive only when the menu has a page
    /// in that direction; Invalidate refreshes a re-enabled drag area.
    /// </summary>
    public void SetChangePageButtons()
    {
        if (!ProfileMenu.IsTherePreviousPage())
        {
            PreviousPageButton.Hide();
            PreviousPageDragArea.IsInteractive = false;
        }
        else
        {
            PreviousPageButton.Show();
            PreviousPageButton.Enable();
            PreviousPageDragArea.IsInteractive = true;
            PreviousPageDragArea.Invalidate(true);
        }

        if (!ProfileMenu.IsThereNextPage())
        {
            NextPageButton.Hide();
            NextPageDragArea.IsInteractive = false;
        }
        else
        {
            NextPageButton.Show();
            NextPageButton.Enable();
            NextPageDragArea.IsInteractive = true;
            NextPageDragArea.Invalidate(true);
        }
    }

    /// <summary>
    /// Grabs one screen rectangle. It turns on the masks chosen by the flags and writes the page
    /// corner and VH into grabber slot 0, adding that slot if a list is empty. It then activates
    /// every grab camera and returns the first grabbed texture after turning both masks off; the
    /// caller keeps that texture.
    /// </summary>
    private Texture2D Screen(Vector2 position, bool leftmask, bool rightmas)
    {
        MaskLeft.SetActive(leftmask);
        MaskRight.SetActive(rightmas);

        if (screenGrabber.camXY.Count < 1)
        {
            screenGrabber.camXY.Add(Vector2.zero);
        }
        if (screenGrabber.camWH.Count < 1)
        {
            screenGrabber.camWH.Add(Vector2.zero);
        }

        screenGrabber.camXY[0] = position;
        screenGrabber.camWH[0] = VH;

        foreach (Camera camera in screenGrabber.camsToGrab)
        {
            camera.gameObject.SetActive(true);
        }
        var picture = screenGrabber.Grab(true).First();

        MaskRight.SetActive(false);
        MaskLeft.SetActive(false);
        return picture;
    }

    void SetUpPivots()
    {
        if(DirectX)
        {
            PivotsDirectX();
        }
        else
        {
            PivotsOpenGL();
        }
    }

    /// <summary>
    /// Projects the markers, divides by the screen size and flips y so it counts from the top. For
    /// example, on a 1000x500 screen a top-left at pixel (100,400) gives (0.1,0.2) and a
    /// bottom-right at (500,100) gives (0.5,0.8), so VH is (0.4,0.6).
    /// </summary>
    void PivotsDirectX()
    {
        leftPage = ScreenCamera.WorldToScreenPoint(LeftLT.position);
        leftPage.x = leftPage.x / UnityEngine.Screen.width;
        leftPage.y = leftPage.y / UnityEngine.Screen.height;
        leftPage.y = 1 - leftPage.y;

        rightPage = ScreenCamera.WorldToScreenPoint(RightLT.position);
        rightPage.x = rightPage.x / UnityEngine.Screen.width;
        rightPage.y = rightPage.y / UnityEngine.Screen.height;
        rightPage.y = 1 - rightPage.y;

        var rbLeft = ScreenCamera.WorldToScreenPoint(LeftRB.position);
        rbLeft.x = rbLeft.x / UnityEngine.Screen.width;
        rbLeft.y = rbLeft.y / UnityEngine.Screen.height;
        rbLeft.y = 1 - rbLeft.y;

        VH = new Vector2(System.Math.Abs(rbLeft.x - leftPage.x), System.Math.Abs(rbLeft.y - leftPage.y));
    }

    /// <summary>
    /// y stays counted from the bottom, so leftPage takes LT's x with RB's y and rbLeft takes RB's
    /// x with LT's y; with the same markers as the DirectX case, leftPage is (0.1,0.2), rbLeft is
    /// (0.5,0.8) and VH is again (0.4,0.6).
    /// </summary>
    void PivotsOpenGL()
    {
        leftPage = ScreenCamera.WorldToScreenPoint(LeftLT.position);
        leftPage.x = leftPage.x / UnityEngine.Screen.width;
        leftPage.y = ScreenCamera.WorldToScreenPoint(LeftRB.position).y;
        leftPage.y = leftPage.y / UnityEngine.Screen.height;

        rightPage = ScreenCamera.WorldToScreenPoint(RightLT.position);
        rightPage.x = rightPage.x / UnityEngine.Screen.width;
        rightPage.y = ScreenCamera.WorldToScreenPoint(RightRB.position).y;
        rightPage.y = rightPage.y / UnityEngine.Screen.height;

        var rbLeft = ScreenCamera.WorldToScreenPoint(LeftRB.position);
        rbLeft.x = rbLeft.x / UnityEngine.Screen.width;
        rbLeft.y = ScreenCamera.WorldToScreenPoint(LeftLT.position).y;
        rbLeft.y = rbLeft.y / UnityEngine.Screen.height;

        VH = new Vector2(System.Math.Abs(rbLeft.x - leftPage.x), System.Math.Abs(rbLeft.y - leftPage.y));
    }

    /// <summary>
    /// Subscribed in Start and removed in OnDestroy; the two methods must list the same handlers.
    /// </summary>
    void AddDragEvents()
    {
        NextPageDragArea.DragStart += NextPageDragAreaOnDragStart;
        NextPageDragArea.DragEnd += NextPageDragArea_DragEnd;
        PreviousPageDragArea.DragStart += PreviousPageDragArea_DragStart;
        PreviousPageDragArea.DragEnd += PreviousPageDragArea_DragEnd;
    }

    void RemoveDragEvents()
    {
        NextPageDragArea.DragStart -= NextPageDragAreaOnDragStart;
        NextPageDragArea.DragEnd -= NextPageDragArea_DragEnd;
        PreviousPageDragArea.DragStart -= PreviousPageDragArea_DragStart;
        PreviousPageDragArea.DragEnd -= PreviousPageDragArea_DragEnd;
    }
}
