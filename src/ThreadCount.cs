/// <summary>
/// Describes number of threads to use for multithreading.
/// 
/// Automatic means that the EU will try to figure out a good number of threads to use depending
/// on how many CPU cores the machine has.
/// 
/// LowLoad means that the EU will try create more threads (if possible), but will only use one thread
/// at a time (remember that YIELD must be included for this to have any effect, otherwise the threads
/// will just hog the CPU without giving up the time).
/// 
/// None means no threads will be used, not even coroutines.
/// 
/// One and upwards is the actual number of threads that should be spawned.
/// </summary>
public enum ThreadCount
{
    /// <summary>
    /// Automatic modes are negative, so check the sign before using the value as a thread count;
    /// None is 0.
    /// </summary>
    AutomaticLowLoad = -1,
    AutomaticHighLoad = -2,
    None = 0,
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8
}
