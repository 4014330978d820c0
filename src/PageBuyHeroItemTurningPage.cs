/*
 * Plays a page-turn effect over a shop item. Start detects the graphics API, converts the PivotLT
 * and PivotRB corners into a normalized screen rectangle, and saves the page's start pose. Init
 * grabs that rectangle as the front texture, puts pageBack on the reverse, starts the turn with
 * Hide as its callback, and runs a coroutine that slides the page sideways once the turn passes
 * startProgress. Hide restores the saved pose and destroys the page's renderer and textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._GUI._Daikon;
using UnityEngine;


public class PageBuyHeroItemTurningPage : MonoBehaviour
{
    [SerializeField] private PageTurnController pageTurn;

    [SerializeField] private Camera screenshotCamera;

    public Transform PivotLT;
    public Transform PivotRB;

    private bool translating;

    public float startProgress;
    public CameraScreenGrabber screenGrabber;

    private Vector2 grabbingPivot;
    private Vector2 VH;

    private bool openGL;
    private bool DirectX;

    [SerializeField] private Texture2D pageBack;

    private Vector3 startPosition;
    private Quaternion startRotation;


    /// <summary>
    /// The screenshot comes first so that the page is initialized with the current textures. Hide
    /// is passed to ChangePage as the callback.
    /// </summary>
    public void Init()
    {
        MakeScreenShot();
        pageTurn.Initialize();    
        
       
        pageTurn.ChangePage(Hide);
        StartCoroutine(TranslatePage());
    }

    public void Hide()
    {
        translating = false;
        StopCoroutine(TranslatePage());
        // Returns the page to the position and rotation saved in Start.
        pageTurn.transform.position = startPosition;
        pageTurn.transform.rotation = startRotation;
        Destroy(pageTurn.renderer);
        pageTurn.DestroyTextures();
    }

    void Start() {
        string graphics = SystemInfo.graphicsDeviceVersion;
        // Metal is handled like DirectX. Any unrecognised API logs an error and falls back to
        // OpenGL pivots.
        if (graphics.Contains("OpenGL")) {
            openGL = true;
        }
        else if (graphics.Contains("Direct")) {
            DirectX = true;
        }
        else if (graphics.Contains("Metal"))
        {
            DirectX = true;
        }
        else {
            UnityEngine.Debug.LogError("Using OpenGl screenshot mode! because graphics is not DirectX, Metal or OpenGL its: " + SystemInfo.graphicsDeviceVersion);
            openGL = true;
        }

        // Pivots are computed once here, from the camera and screen size at this moment.
        SetUpPivots();
        startPosition = new Vector3(pageTurn.transform.position.x, pageTurn.transform.position.y, pageTurn.transform.position.z);
        startRotation = pageTurn.transform.rotation;
    }

    private void MakeScreenShot() {
        // The camera is enabled only for the capture. The first grabbed texture is used for both
        // slots of side one.
        screenshotCamera.enabled = true;
        var screenshots = Screen(grabbingPivot);
        pageTurn.SetTexture1(screenshots[0], screenshots[0], false);
        pageTurn.SetTexture2(pageBack, false, false);
        screenshotCamera.enabled = false;
    }

    private IEnumerator TranslatePage() {
        // Guards against running two slide coroutines at once.
        if (translating)
            yield break;

        translating = true;

        Vector3 startPagePosition = new Vector3(pageTurn.transform.position.x, pageTurn.transform.position.y, pageTurn.transform.position.z);

        while (pageTurn.Progress < 1) {
            // Once Progress passes startProgress, x moves from the start position toward 2.35 as
            // Progress goes to 1. With startProgress 0.5, a Progress of 0.75 gives t 0.5, which
            // puts the page halfway there.
            if (pageTurn.Progress > startProgress) {
                pageTurn.transform.position = new Vector3(Mathf.Lerp(startPagePosition.x, 2.35f, (pageTurn.Progress - startProgress) / (1 - startProgress)), startPagePosition.y, startPagePosition.z);
            }
            yield return new WaitForEndOfFrame();
        }    

        translating = false;
    }

    private List<Texture2D> Screen(Vector2 position) {
        // The grabber lists need at least two entries before indexes 0 and 1 are written, or the
        // writes would throw. Both entries are set to the same region.
        if (screenGrabber.camXY.Count < 1) {
            screenGrabber.camXY.Add(new Vector2());
        }
        if (screenGrabber.camXY.Count < 2) {
            screenGrabber.camXY.Add(new Vector2());
        }
        if (screenGrabber.camWH.Count < 1) {
            screenGrabber.camWH.Add(new Vector2());
        }
        if (screenGrabber.camWH.Count < 2) {
            screenGrabber.camWH.Add(new Vector2());
        }
        screenGrabber.camXY[0] = position;
        screenGrabber.camXY[1] = position;
        screenGrabber.camWH[0] = VH;
        screenGrabber.camWH[1] = VH;

        return screenGrabber.Grab(false);
    }

    private void SetUpPivots() {
        if (DirectX) {
            PivotsDirectX();
        }
        else {
            PivotsOpenGL();
        }

    }

    /// <summary>
    /// Top-left origin: the screen points are divided by the screen size and y is flipped. On a
    /// 1000x500 screen, LT at (100,400) and RB at (300,100) give a pivot of (0.1, 0.2) and a VH of
    /// (0.2, 0.6).
    /// </summary>
    private void PivotsDirectX() {
        grabbingPivot = screenshotCamera.WorldToScreenPoint(PivotLT.position);
        grabbingPivot.x /= UnityEngine.Screen.width;
        grabbingPivot.y /= UnityEngine.Screen.height;
        grabbingPivot.y = 1.0f - grabbingPivot.y;
        Vector3 secondaryPivot = screenshotCamera.WorldToScreenPoint(PivotRB.position);
        secondaryPivot.x /= UnityEngine.Screen.width;
        secondaryPivot.y /= UnityEngine.Screen.height;
        secondaryPivot.y = 1.0f - secondaryPivot.y;
        VH = new Vector2(Math.Abs(secondaryPivot.x - grabbingPivot.x), Math.Abs(secondaryPivot.y - grabbingPivot.y));
    }

    /// <summary>
    /// Bottom-left origin: the pivot takes LT's x and RB's y. With the same example points, this
    /// gives a pivot of (0.1, 0.2) and a VH of (0.2, 0.6).
    /// </summary>
    private void PivotsOpenGL() {
        grabbingPivot = screenshotCamera.WorldToScreenPoint(PivotLT.position);
        grabbingPivot.x /= UnityEngine.Screen.width;
        grabbingPivot.y = screenshotCamera.WorldToScreenPoint(PivotRB.position).y;
        grabbingPivot.y /= UnityEngine.Screen.height;
        Vector3 secondaryPivot = screenshotCamera.WorldToScreenPoint(PivotRB.position);
        secondaryPivot.x /= UnityEngine.Screen.width;
        secondaryPivot.y = screenshotCamera.WorldToScreenPoint(PivotLT.position).y;
        secondaryPivot.y /= UnityEngine.Screen.height;
        VH = new Vector2(Math.Abs(secondaryPivot.x - grabbingPivot.x), Math.Abs(secondaryPivot.y - grabbingPivot.y));


    }

    void OnDestroy() {
        if (pageTurn != null) {
            pageTurn.DestroyTextures();
        }

    }

}
