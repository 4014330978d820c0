using System.Collections.Generic;
using Assets._Controller.Executor;
using ExitGames.Client.Photon;
using Assets._Network.Codes;

public class HeroInputLocalDispatcher : HeroInputDispatcher
{
    /// <summary>
    /// Commands run 100 ms of server time after they were stamped, which mimics network delay.
    /// </summary>
    private const int inputLag = 100;
     
    private readonly Queue<Hashtable> queue = new Queue<Hashtable>(); 

    public override void Initialize()
    {
        base.Initialize();
        enabled = true;
    }

    /// <summary>
    /// Local dispatcher is responsible for creating command packet and enqueuing it.
    /// </summary>
    /// <param name="data"> Data containing command ready to send to executor.</param>
    protected override void SendCommand(Hashtable data)
    {
        // Slots 0 and 1 carry the hero id and the timestamp the queue uses for ordering; slot 2
        // holds the action code set by each caller.
        data[(byte)0] = hero.Id;
        data[(byte)1] = NetworkManager.instance.ServerTimeInMilliSeconds;
        queue.Enqueue(data);
    }

    public override void UpdateDispatcher()
    {
        base.UpdateDispatcher();

        if (queue.Count == 0) return;

        // Commands are stamped in rising time order, so checking the front is enough; the first
        // one not yet due stops the loop.
        int currentTime = NetworkManager.instance.ServerTimeInMilliSeconds - inputLag;

        while ((int) queue.Peek()[(byte)1] <= currentTime)
        {
            HeroCommandExecutor.ExecuteCommands(queue.Dequeue(), null);
            // The empty check has to come before the next Peek, which would throw on an empty
            // queue.
            if (queue.Count == 0) return;
        }
    }
}
