/*
 * Plays a page-turn animation when the shop menu changes page. On PageChanged it grabs the screen
 * area between two pivot transforms, puts that grab on the turning page's front and PageBack on
 * its back, then runs the turn. The shop's callback is called when the turn finishes. The pivots
 * are worked out once in Start, using the graphics API detected there. On low quality the
 * animation is skipped and the callback runs at the end of the frame; hiding the shop removes the
 * turning page.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using _GUI._Daikon.Menu.Champion;

public class ShopPageChanger : MonoBehaviour {
   
    public UIShopMenu shopMenu;
    public PageTurnController turningPage;
    public CameraScreenGrabber screenGrabber;
    /// <summary>
    /// grabbingPivot and VH hold the grab rectangle's corner and size as fractions of the screen,
    /// set by SetUpPivots.
    /// </summary>
    private Vector2 grabbingPivot;
    private Vector2 VH;
    public Camera ScreenshotCamera;
    public Transform PivotLT;
    public Transform PivotRB;
    private bool openGL = false;
    private bool DirectX = false;
    private bool translating = false;
    /// <summary>
    /// Fraction of the turn after which Translate starts sliding the page along x.
    /// </summary>
    public float startProgress = 0.30f;
    public GameObject Mask;
    public Texture2D PageBack;
    /// <summary>
    /// Zero means not yet recorded. BrakeOff stores the page's first position here and restores it
    /// before each turn.
    /// </summary>
    private Vector3 startPagePosition = Vector3.zero;
    public Vector3 startpos { get; set; }
    // Use this for initialization
    void Start() {
        // Picks the pivot mode from the device version string. OpenGL is checked first, then
        // Direct or Metal share the DirectX path. Anything else logs an error and falls back to
        // OpenGL.
        string s = SystemInfo.graphicsDeviceVersion;
        if (s.Contains("OpenGL"))
        {
            openGL = true;
        }
        else if (s.Contains("Direct"))
        {
            DirectX = true;
        }
        else if(s.Contains("Metal"))
            DirectX = true;
        else
        {
            Debug.LogError("Using OpenGl screenshot mode! because graphics is not DirectX, Metal or OpenGL its: "+SystemInfo.graphicsDeviceVersion);
            openGL = true;
        }

        // Pivots are computed once, from the screen size at Start.
        SetUpPivots();
        shopMenu.PageChanged += BrakeOff;
        shopMenu.PageChangingEnd += BrakeOffEnd;
        shopMenu.Control.IsVisibleChanged += ShopVisibleChanged;
    }

    /// <summary>
    /// Only hiding acts, by removing the turning page; showing the shop does nothing here.
    /// </summary>
    private void ShopVisibleChanged(dfControl control, bool value)
    {
        if (!value)
        {
            turningPage.HideAndDestroy();
        }
    }

    private void OnDestroy()
    {
        shopMenu.PageChanged -= BrakeOff;
        shopMenu.PageChangingEnd -= BrakeOffEnd;
        shopMenu.Control.IsVisibleChanged -= ShopVisibleChanged;
    }

    private void BrakeOff(Action callback)
    {
        // The low-quality path does no grab or animation; it only runs the callback one
        // end-of-frame later.
        if (IsLowQuality)
        {
            StartCoroutine(ShowSkinOnLow(callback));
            return;
        }
        // Any previous turning page is removed and the page object is deactivated before the grab.
        // It is then put back at its start position.
        turningPage.HideAndDestroy();
        Mask.SetActive(true);
        if (startPagePosition == Vector3.zero)
            startPagePosition = new Vector3(turningPage.transform.position.x, turningPage.transform.position.y, turningPage.transform.position.z);
        turningPage.gameObject.SetActive(false);
        List<Texture2D> list = Screen(grabbingPivot);
        turningPage.transform.position = new Vector3(startPagePosition.x, startPagePosition.y, startPagePosition.z);
        turningPage.Initialize();
        // The grab must return at least two textures, because the first two become the page's
        // front.
        turningPage.SetTexture1(list[0], list[1], false);
        turningPage.SetTexture2(PageBack, false, false);
        // When the turn ends, the page is deactivated and then the caller's callback runs.
        turningPage.ChangePage(() =>
        {
            BrakeOffEnd();
            callback.Invoke();
        });

        StartCoroutine(Translate());
        Mask.SetActive(false);
    }

    /// <summary>
    /// Also subscribed to PageChangingEnd; it only deactivates the page.
    /// </summary>
    private void BrakeOffEnd()
    {
        turningPage.gameObject.SetActive(false);
    }

    private IEnumerator ShowSkinOnLow(Action callback)
    {
        yield return new WaitForEndOfFrame();
        callback();
    }

    public bool IsLowQuality
    {
        get
        {
            // Quality levels 0 and 1 count as low.
            return (int)Singleton<QualityManager>.instance.GameQuality <= 1;
        }
    }

    /// <summary>
    /// The translating flag keeps a single slide loop running at a time, so a second call exits at
    /// once. Once Progress passes startProgress, x moves from the start x to 2.35 over the rest of
    /// the turn. With startProgress 0.3 and Progress 0.65, t is 0.5, so the page is halfway there.
    /// </summary>
    private IEnumerator Translate()
    {
        if (translating)
            yield break;
        translating = true;
        while (turningPage.Progress < 1)
        {
            if (turningPage.Progress > startProgress)
                turningPage.transform.position = new Vector3(Mathf.Lerp(startPagePosition.x, 2.35f, (turningPage.Progress - startProgress) / (1 - startProgress)), startPagePosition.y, startPagePosition.z);
            yield return new WaitForEndOfFrame();
        }
        translating = false;
    }

    /// <summary>
    /// Pads both camXY and camWH to at least two entries, then sets both entries to the same
    /// rectangle before grabbing.
    /// </summary>
    private List<Texture2D> Screen(Vector2 position)
    {
        if (screenGrabber.camXY.Count < 1)
            screenGrabber.camXY.Add(new Vector2());
        if (screenGrabber.camXY.Count < 2)
            screenGrabber.camXY.Add(new Vector2());
        if (screenGrabber.camWH.Count < 1)
            screenGrabber.camWH.Add(new Vector2());
        if (screenGrabber.camWH.Count < 2)
            screenGrabber.camWH.Add(new Vector2());
        screenGrabber.camXY[0] = position;
        screenGrabber.camXY[1] = position;
        screenGrabber.camWH[0] = VH;
        screenGrabber.camWH[1] = VH;
        return screenGrabber.Grab(false);
    }

    private void SetUpPivots()
    {
        if (DirectX)
            PivotsDirectX();
        else
            PivotsOpenGL();
    }

    private void PivotsDirectX()
    {
        // Converts both pivots to screen fractions, with y flipped to count down from the top
        // edge. On a 1000x500 screen with PivotLT at pixel (100,450) and PivotRB at (600,100), the
        // corner is (0.1, 0.1) and the size is (0.5, 0.7).
        grabbingPivot = ScreenshotCamera.WorldToScreenPoint(PivotLT.position);
        grabbingPivot.x = grabbingPivot.x / (float)UnityEngine.Screen.width;
        grabbingPivot.y = 1f - grabbingPivot.y / (float)UnityEngine.Screen.height;
        Vector3 pivot2 = ScreenshotCamera.WorldToScreenPoint(PivotRB.position);
        pivot2.x = pivot2.x / (float)UnityEngine.Screen.width;
        pivot2.y = 1f - pivot2.y / (float)UnityEngine.Screen.height;
        VH = new Vector2(System.Math.Abs(pivot2.x - grabbingPivot.x), System.Math.Abs(pivot2.y - grabbingPivot.y));
    }

    private void PivotsOpenGL()
    {
        // Keeps y counting up from the bottom edge, so the corner takes x from PivotLT and y from
        // PivotRB. With the same example, the corner is (0.1, 0.2) and the size is (0.5, 0.7).
        grabbingPivot = ScreenshotCamera.WorldToScreenPoint(PivotLT.position);
        grabbingPivot.x = grabbingPivot.x / (float)UnityEngine.Screen.width;
        grabbingPivot.y = ScreenshotCamera.WorldToScreenPoint(PivotRB.position).y;
        grabbingPivot.y = grabbingPivot.y / (float)UnityEngine.Screen.height;
        Vector3 pivot2 = ScreenshotCamera.WorldToScreenPoint(PivotRB.position);
        pivot2.x = pivot2.x / (float)UnityEngine.Screen.width;
        pivot2.y = ScreenshotCamera.WorldToScreenPoint(PivotLT.position).y;
        pivot2.y = pivot2.y / (float)UnityEngine.Screen.height;
        VH = new Vector2(System.Math.Abs(pivot2.x - grabbingPivot.x), System.Math.Abs(pivot2.y - grabbingPivot.y));
    }
}
