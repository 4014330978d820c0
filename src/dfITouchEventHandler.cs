/// <summary>
/// Animation event callback that receives the dfTweenPlayableBase that raised it.
/// </summary>
[dfEventCategory("Animation Events")]
public delegate void TweenNotification( dfTweenPlayableBase sender );
