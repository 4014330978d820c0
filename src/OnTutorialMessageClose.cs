/// <summary>
/// Callback that carries only whether the message should not show again.
/// </summary>
public delegate void OnTutorialMessageClose(bool dontShowAgain);
