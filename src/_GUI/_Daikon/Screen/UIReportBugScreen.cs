/*
 * Runs the in-game bug report screen: it captures a scaled screenshot and lets the player draw red
 * marks over it on a smaller canvas texture. It also collects a title and description and posts
 * them with the log and drawn segments as a form. Show records the ticket type, blocks input on
 * the other layouts and starts Show_Coroutine. For screenshots that coroutine freezes time,
 * captures, clears the canvas and shows the drawing tools, and for log tickets it opens the form
 * directly. Send starts from OnSendClick through Prepare or from SendReport, and closes the screen
 * when the request finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using _GUI._Daikon.Core;

namespace _GUI._Daikon.Screen
{
		public class UIReportBugScreen : UIElement
		{
				/// <summary>
				/// Screenshot size is the screen divided by this, and the canvas uses
				/// CANVAS_RES_DIV, so with 2 and 8 a canvas pixel spans four screenshot pixels.
				/// </summary>
				public static float SCREEN_RES_DIV = 2f;
				public static float CANVAS_RES_DIV = 8f;
				
				public static UIReportBugScreen instance = null;

				private static bool resDivScaled = false;

				/// <summary>
				/// Keeps one instance: a second copy destroys its own GameObject at once and hands
				/// back the existing one, while the first is kept across scene loads.
				/// </summary>
				protected UIReportBugScreen InstanceCheck(UIReportBugScreen instanceCheck)
				{
						if (instanceCheck != null && instanceCheck != this)
						{
								DestroyImmediate(base.gameObject);
								return instanceCheck;
						}
						else
						{
								DontDestroyOnLoad(base.gameObject);
								return this;
						}
				}

				protected virtual void OnDestroy()
				{
						instance = null;
				}
	
				protected override void Awake()
				{
						base.Awake();
		
						// Assigning the result after the call matters: destroying a duplicate runs
						// OnDestroy, which clears instance, and this assignment puts the surviving
						// instance back.
						instance = InstanceCheck(instance);
						// The divisors are static, so they are doubled only once per run; their
						// ratio stays the same.
						if(!resDivScaled && SystemInfo.systemMemorySize <= 512)
						{
								resDivScaled = true;
								SCREEN_RES_DIV *= 2;
								CANVAS_RES_DIV *= 2;
						}
		
				}
		
				public dfButton buttonSend = null;
				public dfButton buttonAddText = null;
				public dfButton buttonReset = null;
				public dfButton buttonClose = null;
				public dfTextureSprite canvas = null;
				public dfTextureSprite screenshot = null;
				public Collider canvasCollider = null;
				public dfSprite textFieldBG = null;
		
				public dfLabel labelTitle;
				public dfLabel labelDescription;
				public dfLabel labelMessage = null;
		
				public dfTextbox textFieldTitle;
				public dfTextbox textFieldDescription;
		
				private Vector2 screenTextureSize;
				private Vector2 canvasTextureSize;
		
				private Vector2 dragStart;
				private Vector2 dragEnd;
				private Vector2 preDrag;
		
				private Texture2D screenshotTexture;
				private Texture2D canvasTexture;
		
				private bool canDraw = false;
		
				private bool canResetTitle = true;
				private bool canResetDescription = true;
		
				private bool isPreparing = false;
				
				/// <summary>
				/// Drawn segments as [x1, y1, x2, y2] in screenshot pixels; rebuilt by Reset and
				/// sent as JSON.
				/// </summary>
				private static List<int[]> canvasLines;

				/// <summary>
				/// Titles of every report sent this run; Send rewrites the log to list them.
				/// </summary>
				private static List<string> ticketTitles = new List<string>();
				
				TicketType ticketType;

				public void OnEnterFocusTitle(dfControl control, dfFocusEventArgs args)
				{
				    // The first focus after a show or reset clears the placeholder text that
				    // ShowForm puts in.
				    if(canResetTitle)
				    {
				        textFieldTitle.Text = String.Empty;
				        canResetTitle = false;
				    }
				}
		
				public void OnEnterFocusDescription(dfControl control, dfFocusEventArgs args)
				{
				    if(canResetDescription)
				    {
				        textFieldDescription.Text = string.Empty;
				        canResetDescription = false;
				    }
				}
		
				private void DestroyTexture2D(Texture2D texture)
				{
				    if (texture != null)
						{
					  		// Apply with makeNoLongerReadable drops the CPU copy before the object
					  		// is destroyed.
					  		texture.Apply(false, true);
					  		DestroyImmediate(texture);
					    	// This only clears the parameter; the caller's field still refers to
					    	// the destroyed texture, which Unity then compares equal to null.
					    	texture = null;
								GC.Collect();
						}
				}
		
				/// <summary>
				/// The Show helpers switch states by hiding and showing a fixed set of controls;
				/// ShowCapturing and ShowPreparing differ only in the message text.
				/// </summary>
				private void ShowCapturing()
				{
					textFieldBG.Show();
					labelMessage.Show();
					labelMessage.Text = "Capturing...";

					buttonAddText.Hide();
					buttonReset.Hide();
					buttonClose.Hide();
				  	buttonSend.Hide();

				  	labelTitle.Hide();
				  	labelDescription.Hide();
		
				    textFieldTitle.Hide();
				    textFieldDescription.Hide();
				}
		
				private void ShowScreenshot()
				{
				    buttonAddText.Show();
					buttonReset.Show();
					buttonClose.Show();
					
				    textFieldBG.Hide();
					labelMessage.Hide();
				    buttonSend.Hide();
				    labelTitle.Hide();
				    labelDescription.Hide();
		
				    textFieldTitle.Hide();
				    textFieldDescription.Hide();
				}
		
				private void ShowForm()
				{
				    // Placeholders that the focus handlers clear on first focus.
				    textFieldTitle.Text = "Bug #";
				    textFieldDescription.Text = "Bug description...";
		
				    textFieldBG.Show();
				    labelTitle.Show();
				    labelDescription.Show();
		
				    textFieldTitle.Show();
				    textFieldDescription.Show();
					
					buttonSend.Show();
					buttonAddText.Hide();
				}
		
				private void ShowPreparing()
				{
					textFieldBG.Show();
					labelMessage.Show();
					labelMessage.Text = "Preparing...";
	
					buttonAddText.Hide();
					buttonReset.Hide();
					buttonClose.Hide();
				  	buttonSend.Hide();
	
				  	labelTitle.Hide();
				  	labelDescription.Hide();
		
				    textFieldTitle.Hide();
				    textFieldDescription.Hide();
				}
				
				private void HideMessage()
				{
						textFieldBG.Hide();
						labelMessage.Hide();
				}

				public override void Show()
				{
						// A plain Show opens a screenshot ticket.
						this.Show(TicketType.Screenshot);
				}

				/// <summary>
				/// Takes input from the layouts until Hide gives it back; the screenshot and the
				/// drawing canvas are the screen divided by their divisors.
				/// </summary>
				public void Show(TicketType type)
				{
						this.ticketType = type;
						base.Show();

						this.canvasCollider.gameObject.SetActive(true);
						// With 1280x720 and divisors 2 and 8 this gives a 640x360 screenshot size
						// and a 160x90 canvas size.
						screenTextureSize = new Vector2(UnityEngine.Screen.width / SCREEN_RES_DIV, UnityEngine.Screen.height / SCREEN_RES_DIV);
						canvasTextureSize = new Vector2(UnityEngine.Screen.width / CANVAS_RES_DIV, UnityEngine.Screen.height / CANVAS_RES_DIV);

						// Menu and game layouts may be absent and are checked; the common layout
						// is used without a check here and in Hide.
						if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
								PersistentSingleton<GUIManager>.instance.MenuLayout.DisableInput();
						if(PersistentSingleton<GUIManager>.instance.GameLayout != null)
								PersistentSingleton<GUIManager>.instance.GameLayout.DisableInput();
						PersistentSingleton<GUIManager>.instance.CommonLayout.DisableInput();

						StartCoroutine(Show_Coroutine());
				}

				public override void Hide()
				{
						base.Hide();

						// Deactivating the canvas collider leaves nothing for PickPoint's ray to
						// hit.
						this.canvasCollider.gameObject.SetActive(false);

						if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
						{
								PersistentSingleton<GUIManager>.instance.MenuLayout.EnableInput();
								PersistentSingleton<GUIManager>.instance.MenuLayout.MenuContainer.Show();
						}
						if(PersistentSingleton<GUIManager>.instance.GameLayout != null)
						{
								PersistentSingleton<GUIManager>.instance.GameLayout.EnableInput();
						}
						PersistentSingleton<GUIManager>.instance.CommonLayout.EnableInput();
				}
				
				IEnumerator Show_Coroutine()
				{
				    if(ticketType == TicketType.Screenshot)
						{
								this.ShowCapturing();
								// The previous time scale is saved and restored after the capture,
								// so gameplay stays frozen only while the screenshot is taken.
								yield return new WaitForFixedUpdate();
						
								float currentTimeSacale = Time.timeScale;
								Time.timeScale = 0;
						
						    yield return StartCoroutine(Capture());
						    // Reset builds a fresh clear canvas and empty segment list before
						    // drawing is enabled.
						    this.Reset();
						    this.ShowScreenshot();
						
						    Time.timeScale = currentTimeSacale;
						
						    this.canDraw = true;
				    }
				    else if(ticketType == TicketType.Log)
				    {
				        this.ShowForm();
				        this.canDraw = false;
				    }
				
				    this.canResetTitle = true;
				    this.canResetDescription = true;
				}
		
				public void OnCloseClick(dfControl control, dfMouseEventArgs mouseEvent)
				{
				    this.OnClose();
				}
		
				public void OnClose()
				{
				    // Hide restores input on the other layouts; both textures are then destroyed,
				    // so a new Show must capture again.
				    this.Hide();
		
				    this.canDraw = false;
		
				    this.DestroyTexture2D(screenshotTexture);
				    this.DestroyTexture2D(canvasTexture);
				
				    this.isPreparing = false;
				}
		
				public void OnResetClick(dfControl control, dfMouseEventArgs mouseEvent)
				{
				    this.Reset();
				
				    this.canResetTitle = true;
				    this.canResetDescription = true;
				
				    // Screenshot tickets return to the drawing tools; log tickets return to a
				    // blank form.
				    if(ticketType == TicketType.Screenshot)
				    {
				        this.ShowScreenshot();
				        this.canDraw = true;
				    }
				    else if(ticketType == TicketType.Log)
				    {
				        this.ShowForm();
				        this.canDraw = false;
				    }
				}
		
				public void OnAddTextClick(dfControl control, dfMouseEventArgs mouseEvent)
				{
				    this.ShowForm();
				    this.canDraw = false;
				}
		
				public void OnSendClick(dfControl control, dfMouseEventArgs mouseEvent)
				{
				    // isPreparing blocks a second send until OnClose clears it.
				    if(isPreparing)
						return;
				
						if(textFieldTitle.Text.IsEmptyOrNull())
								return;
						
				    this.StartCoroutine(Prepare());
				}
		
				private Vector2 PickPoint(Vector3 position)
				{
				    Ray r = PersistentSingleton<GUIManager>.instance.mainLayout.dfInputManager.RenderCamera.ScreenPointToRay(position);
				    RaycastHit hitInfo;
				    // Only the Canvas layer is hit; a miss returns Vector2.zero, which Brush
				    // treats as no second point.
				    LayerMask mask = 1 << LayerMask.NameToLayer("Canvas");
				    if (!Physics.Raycast(r, out hitInfo, Mathf.Infinity, mask))
				        return Vector2.zero;
				
				    // textureCoord is filled for mesh colliders and holds UV in 0..1, scaled here
				    // to canvas pixels: UV (0.5, 0.25) on a 160 by 160 canvas gives (80, 40).
				    Vector2 pixelUV = hitInfo.textureCoord;
				    pixelUV.x *= canvasTexture.width;
				    pixelUV.y *= canvasTexture.height;
				    
				    return pixelUV;
				}
		
				IEnumerator Capture()
				{
						// Waiting for end of frame lets the frame finish rendering before the
						// cameras are redirected; the message is hidden so it stays out of the
						// shot.
						yield return new WaitForEndOfFrame();
						this.HideMessage();
		
				    RenderTexture screenshotSourceTexture = new RenderTexture((int)screenTextureSize.x, (int)screenTextureSize.y, 24 );
				    Camera.main.targetTexture = screenshotSourceTexture;
				    if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
						PersistentSingleton<GUIManager>.instance.MenuLayout.dfInputManager.RenderCamera.targetTexture = screenshotSourceTexture;
		        if(PersistentSingleton<GUIManager>.instance.GameLayout != null)
				    PersistentSingleton<GUIManager>.instance.GameLayout.dfInputManager.RenderCamera.targetTexture = screenshotSourceTexture;
				    PersistentSingleton<GUIManager>.instance.CommonLayout.dfInputManager.RenderCamera.targetTexture = screenshotSourceTexture;
				
				    // Rendering the scene camera first and then each GUI camera layers the GUI
				    // over the scene in one texture.
				    Camera.main.Render();
						if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
						PersistentSingleton<GUIManager>.instance.MenuLayout.dfInputManager.RenderCamera.Render();
		        if(PersistentSingleton<GUIManager>.instance.GameLayout != null)
						PersistentSingleton<GUIManager>.instance.GameLayout.dfInputManager.RenderCamera.Render();
				    PersistentSingleton<GUIManager>.instance.CommonLayout.dfInputManager.RenderCamera.Render();
				
				    // ReadPixels copies from the active render texture, so it is set before the
				    // read and cleared after.
				    RenderTexture.active = screenshotSourceTexture;
				
				    // The capture texture is screenTextureSize.x by screenTextureSize.y, matching
				    // what ReadPixels reads.
				    screenshotTexture = new Texture2D((int)screenTextureSize.x, (int)screenTextureSize.y, TextureFormat.RGB24, false);
				    screenshotTexture.ReadPixels(new Rect(0, 0, (int)screenTextureSize.x, (int)screenTextureSize.y), 0, 0);
				    screenshotTexture.Apply();
				
				    // Targets are set back to null so every camera draws to the screen again.
				    Camera.main.targetTexture = null;
						if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
						PersistentSingleton<GUIManager>.instance.MenuLayout.dfInputManager.RenderCamera.targetTexture = null;
		        if(PersistentSingleton<GUIManager>.instance.GameLayout != null)
				    PersistentSingleton<GUIManager>.instance.GameLayout.dfInputManager.RenderCamera.targetTexture = null;
				    PersistentSingleton<GUIManager>.instance.CommonLayout.dfInputManager.RenderCamera.targetTexture = null;
				
				    RenderTexture.active = null;
				
				    DestroyImmediate(screenshotSourceTexture);
		
				    screenshotSourceTexture = null;
				
				    GC.Collect();
		
				    screenshot.Texture = screenshotTexture;
		
				    // The menu container stays hidden while the report is open; Hide shows it
				    // again.
				    if(PersistentSingleton<GUIManager>.instance.MenuLayout != null)
				    {
						PersistentSingleton<GUIManager>.instance.MenuLayout.MenuContainer.Hide();
					}
				}
		
				private void Reset()
				{
				    this.DestroyTexture2D(canvasTexture);
						
						// The canvas is canvasTextureSize.x on both sides; with 1280x720 and
						// divisor 8 it is 160 by 160.
						canvasTexture = new Texture2D((int)canvasTextureSize.x, (int)canvasTextureSize.x, TextureFormat.RGBA32, false);
				    canvas.Texture = canvasTexture;
				
				    Color[] pixels = canvasTexture.GetPixels();
				    // Every pixel is written clear so marks start on a transparent canvas.
				    for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.clear;
				    canvasTexture.SetPixels(pixels);
				    canvasTexture.Apply();
				
				    pixels = null;
				    GC.Collect();
				
				    canvasLines = new List<int[]>();
				}
		
				IEnumerator Prepare()
				{
				    // The flag goes up before the first yield, so a second click during the wait
				    // is ignored.
				    isPreparing = true;
				    ShowPreparing();
				    yield return new WaitForFixedUpdate();
				
				    string canvasLines_JSON = String.Empty;
				    // Log tickets send an empty points field; screenshot tickets send every
				    // recorded segment.
				    if(ticketType == TicketType.Screenshot)
				        canvasLines_JSON = JsonSerializer.Encode(canvasLines.ToArray());
				
				    if (ticketType == TicketType.Log)
				    {
				        // Log tickets have no screenshot, so a 1x1 texture read from the current
				        // render target gives Send something to encode.
				        screenshotTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
				        screenshotTexture.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
				        screenshotTexture.Apply();
				    }
				
				    StartCoroutine(Send(textFieldTitle.Text, textFieldDescription.Text, screenshotTexture, canvasLines_JSON));
				}
				
				public void SendReport(string title, string descritpion, Texture2D texture)
				{
						// Lets other code file a report with its own texture and an empty point
						// list, skipping the form.
						this.StartCoroutine (Send (title, descritpion, texture, JsonSerializer.Encode (new int[0])));
				}

		IEnumerator Send(string title, string description, Texture2D texture, string canvasLines)
		{
			// The image and log are encoded before the log is rewritten below.
			byte[] image_bytes = texture.EncodeToJPG();
			
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] log_bytes = encoding.GetBytes(LogCatcher.fullLog.ToString());
			
			Debug.Log("Send: " + title);
			
			ticketTitles.Add(title);
			// The log is emptied and refilled with one line per title sent so far, so each later
			// report's log begins with the earlier titles.
			LogCatcher.fullLog.Length = 0;
			foreach(string tt in ticketTitles)
				LogCatcher.fullLog.AppendLine("Before: " + tt);
			
			labelMessage.Text = "Sending...";
			
			WWWForm form = new WWWForm();
			form.AddField ("uuid", "unity_editor");
			form.AddField ("proj_id", LegalityCheck.PROJECT_PC_ID);
			form.AddField ("title", title);
			description = description + "\nAuthor: " + LegalityCheck.UserEmail;
			form.AddField ("description", description);
			form.AddField ("points", canvasLines);
			// The version field gets a match ID appended only while a network instance and a
			// current room exist.
			form.AddField ("version", Singleton<BuildInfo>.instance.FullVersion + (Singleton<NetworkManager>.instance.photonInstance != null && Singleton<NetworkManager>.instance.CurrentRoom != null ? " matchId: " + Singleton<NetworkManager>.instance.CurrentRoom.matchID.ToString() : string.Empty));
			form.AddBinaryData ("file_screen", image_bytes);
			form.AddBinaryData ("file_log", log_bytes);

			string url = "http://bugtracker.example/api/issue/add";
			WWW www = new WWW (url, form);
			
			// The coroutine resumes when the request completes; OnClose then runs whether it
			// succeeded or failed, destroying the textures already encoded.
			yield return www;

			this.OnClose();

			if (string.IsNullOrEmpty (www.error) && !string.IsNullOrEmpty (www.text)) {
				
				Debug.Log ("Bug sending result: " + www.text);
				
				// A non-empty response without error is decoded as JSON into a Hashtable.
				Hashtable result = (Hashtable)JsonSerializer.Decode (www.text);
				if (result != null)
				{
					bool success = (bool)result["result"];
				}
			
			} else {
				
				Debug.Log ("Bug sending failed: " + www.error);
			}
		}
		
				private void Brush(Vector2 p1, Vector2 p2)
				{
				    // A zero end point, PickPoint's miss value, collapses the segment to one
				    // point, and a zero-length segment draws nothing.
				    if(p2 == Vector2.zero)
				        p2 = p1;
						
				    if(p1 == p2)
				        return;
				    
						PaintLine(p1, p2, 3f, Color.red, 1f, canvasTexture);
						
				    // Canvas points are scaled to screenshot pixels by CANVAS_RES_DIV /
				    // SCREEN_RES_DIV: with 8 and 2, canvas (10, 5) is stored as (40, 20).
				    canvasLines.Add(
				        new int[4] {
				                (int)(p1.x * (CANVAS_RES_DIV / SCREEN_RES_DIV)),
				                (int)(p1.y * (CANVAS_RES_DIV / SCREEN_RES_DIV)),
				                (int)(p2.x * (CANVAS_RES_DIV / SCREEN_RES_DIV)),
				                (int)(p2.y * (CANVAS_RES_DIV / SCREEN_RES_DIV))}
				        );
				}
				
				public static Texture2D PaintLine(Vector2 from, Vector2 to, float rad, Color col, float hardness, Texture2D tex)
				{
				    //Optimization to avoid going through every pixel on the texture
				    float doubleRad = rad * 2.0f;
				    float searchRad = rad;
				    // tX holds the clamped minimum y and tY the minimum x; the box is the
				    // segment's bounds padded by rad: from (10,10) to (20,10) with rad 3 gives x
				    // and y from 7, width 16, height 6.
				    float tX = Mathf.Clamp(Mathf.Min(from.y, to.y) - searchRad, 0.0f, (float)tex.height);
				    float tY = Mathf.Clamp(Mathf.Min(from.x, to.x) - searchRad, 0.0f, (float)tex.width);
				    float tmaxY = Mathf.Clamp(Mathf.Max(from.y, to.y) + searchRad, 0.0f, (float)tex.height);
				    float tmaxX = Mathf.Clamp(Mathf.Max(from.x, to.x) + searchRad, 0.0f, (float)tex.width);
				
				    float width = Mathf.Round(tmaxX - tY);
				    float height = Mathf.Round(tmaxY - tX);
		        
				    float sqrRad = rad * rad;
				
				    // Pixels are tested against rad + 1 so the soft edge just past the radius is
				    // still blended.
				    float sqrRad2 = (rad + 1) * (rad + 1);
				
				    Color[] cols = tex.GetPixels((int)tY, (int)tX, (int)width, (int)height, 0);
				
				    Vector2 temp = new Vector2(tY, tX);
				
				    for (int i = 0; i < height; ++i)
				    {
				        for (int j = 0; j < width; ++j)
				        {
				            Vector2 pt = new Vector2(j, i) + temp;
				            // Distances are measured from pixel centres.
				            Vector2 ptHalf = pt + new Vector2(0.5f, 0.5f);
				            float dist = (ptHalf - (Vector2)NearestPointStrict(from, to, ptHalf)).sqrMagnitude;

				            if(dist > sqrRad2)
				                continue;

				            // The falloff times hardness is the blend weight toward the brush
				            // colour.
				            dist = GaussFalloff(Mathf.Sqrt(dist), rad) * hardness;
				
				            Color tcol;
				            if(dist > 0)
				                tcol = Color.Lerp(cols[i * (int)width + j], col, dist);
				            else
				                tcol = cols[i * (int)width + j];
				
				            cols[i * (int)width + j] = tcol;
				        }
				    }
				
				    // The edited block is written back at the same origin it was read from.
				    tex.SetPixels((int)temp.x, (int)temp.y, (int)width, (int)height, cols, 0);
				    tex.Apply();
				    cols = null;
				    GC.Collect();
				    return tex;
				}
				
				public static float GaussFalloff(float distance, float inRadius)
				{
				  // At distance 0 this gives 360^-0.01, about 0.94, and at a distance equal to the
				  // radius about 0.0026, so marks fade out near the edge.
				  return Mathf.Clamp01( Mathf.Pow(360.0f, -Mathf.Pow( distance / inRadius, 2.5f ) - 0.01f) );
				}
				
				public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
				{
				    Vector3 lineDirection = lineEnd - lineStart;
				    Vector3 lineDirectionNormal = Vector3.Normalize(lineDirection);
				    // Projects the point onto the unit direction and clamps to the segment's
				    // length, so points beyond either end map to that end; the divisor is 1 for a
				    // unit vector.
				    float closestPoint = Vector3.Dot((point - lineStart), lineDirectionNormal) / Vector3.Dot(lineDirectionNormal, lineDirectionNormal);
				    return lineStart + (Mathf.Clamp(closestPoint, 0.0f, Vector3.Magnitude(lineDirection)) * lineDirectionNormal);
				}
				
				/// <summary>
				/// Returns the live static list, so changes by callers affect what Send writes into
				/// later logs.
				/// </summary>
				public static List<string> GetTicketTitles()
				{
						return ticketTitles;
				}
		}
}
