/// <summary>
/// Callback that receives the finished Tutorial and the don't-show-again choice.
/// </summary>
public delegate void OnTutorialFinish(Tutorial tut, bool dontShowAgain);
