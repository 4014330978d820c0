/*
 * Builds the main scene with a camera, a dfInputManager and the common layout on the GUI object, a
 * report screen whose controls are bare children, and a tracker server that requests for
 * "bugtracker.example" are sent to. The test shows the screen, waits for the screenshot, checks
 * that mouse input is taken from the common layout, sets a title and sends. It then waits for the
 * screen to close and checks the one issue folder the tracker wrote for its title, screenshot
 * bytes and log. Dispose puts the time scale back and stops the tracker.
 */
using System;
using System.IO;
using System.Linq;
using Tracker;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Screen;
using UnityEngine;
using Xunit;

/// <summary>
/// The bug report as the HUD's button opens it: the screen takes the layouts' input, captures the
/// screen under its strokes, and sending the form posts the report to the bug tracker (the start's
/// stand-in, on loopback) and closes the screen, which gives the input back.
/// </summary>
public class ReportBugTests : IDisposable
{
    private readonly UIReportBugScreen report;
    private readonly UICommonLayout common;
    /// <summary>
    /// Port 0 lets the tracker pick a free port; each kept issue is a folder under TestIssues in
    /// the test output directory.
    /// </summary>
    private readonly TrackerServer tracker = new TrackerServer(Path.Combine(AppContext.BaseDirectory, "TestIssues"), 0);

    public ReportBugTests()
    {
        PlayerLoop.Reset();
        tracker.Start();
        // The host map sends requests for this host to the loopback tracker's URL.
        PlayerLoop.hosts["bugtracker.example"] = tracker.Url;
        GuiScene.MainScene();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        // The common layout on the GUI object the main scene holds.
        GameObject gui = DontDestroyGUI.instance.gameObject;
        gui.AddComponent<dfInputManager>().RenderCamera = camera.camera;
        // The same layout is kept in a field so the test can read its input manager's UseMouse
        // before and after the report.
        common = LayoutManager.instance.currentCommonLayout = gui.AddComponent<UICommonLayout>();

        var screen = new GameObject("ReportBug");
        screen.AddComponent<dfPanel>();
        report = screen.AddComponent<UIReportBugScreen>();
        // Every reference is a fresh child of its own, not a control from the layout.
        report.buttonSend = GuiScene.Child<dfButton>(report);
        report.buttonAddText = GuiScene.Child<dfButton>(report);
        report.buttonReset = GuiScene.Child<dfButton>(report);
        report.buttonClose = GuiScene.Child<dfButton>(report);
        report.canvas = GuiScene.Child<dfTextureSprite>(report);
        report.screenshot = GuiScene.Child<dfTextureSprite>(report);
        report.canvasCollider = GuiScene.Child<BoxCollider>(report);
        report.textFieldBG = GuiScene.Child<dfSprite>(report);
        report.labelTitle = GuiScene.Child<dfLabel>(report);
        report.labelDescription = GuiScene.Child<dfLabel>(report);
        report.labelMessage = GuiScene.Child<dfLabel>(report);
        report.textFieldTitle = GuiScene.Child<dfTextbox>(report);
        report.textFieldDescription = GuiScene.Child<dfTextbox>(report);
        // One frame lets the new components start before Show is called.
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        // Puts the time scale back even when a test fails after the screen changed it.
        Time.timeScale = 1;
        PlayerLoop.Reset();
        tracker.Dispose();
    }

    [Fact]
    public void ReportScreenCapturesTheScreenAndClosesOnceTheTrackerKeptTheReport()
    {
        report.Show();
        // The capture takes frames, so wait for both the texture and the add-text button.
        GuiScene.RunUntil(() => report.screenshot.Texture != null && report.buttonAddText.IsVisible);
        // The width is the screen width divided by SCREEN_RES_DIV and truncated; with a divisor of
        // 2, a 1025-pixel screen would give 512.
        Assert.Equal((int)(Screen.width / UIReportBugScreen.SCREEN_RES_DIV), report.screenshot.Texture.width);
        Assert.NotNull(report.canvas.Texture);
        Assert.False(common.dfInputManager.UseMouse);
        Assert.Equal(1f, Time.timeScale);

        report.OnAddTextClick(null, null);
        Assert.Equal("Bug #", report.textFieldTitle.Text);
        report.textFieldTitle.Text = "Bug #1";
        // The log as it stands before sending; the uploaded file_log has to start with it, since
        // sending adds lines such as "Before: Bug #1".
        string log = LogCatcher.fullLog.ToString();
        report.OnSendClick(null, null);
        GuiScene.RunUntil(() => !report.IsVisible);
        Assert.False(report.IsVisible);
        Assert.True(common.dfInputManager.UseMouse);
        Assert.Contains("Before: Bug #1", LogCatcher.fullLog.ToString());

        // Single also proves that sending kept exactly one issue.
        string issue = tracker.Issues.Single();
        Assert.Equal("Bug #1", GuiScene.Part(issue, "title"));
        // The stored screenshot has to equal the JPG encoding of the shown texture, byte for byte.
        Assert.Equal(((Texture2D)report.screenshot.Texture).EncodeToJPG(), File.ReadAllBytes(Path.Combine(issue, "file_screen")));
        Assert.StartsWith(log, GuiScene.Part(issue, "file_log"));
    }
}
