public enum PathState
{
    /// <summary>
    /// Declared in lifecycle order; keep it so if stages are compared numerically.
    /// </summary>
    Created,                //# Path created

    //# Processing
    PathQueue,											//# On the Path Queue
    Processing,											//# Being processed right now
    ReturnQueue,										//# Calculation complete. Waiting for return to seeker
    Returned,												//# Returned to seeker
}
