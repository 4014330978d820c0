using Assets._Others.Tools;
using Xunit;

public class BlockingQueueTests
{
    // The debug manager queues remote log lines here: a full queue drops, an empty one answers false.
    [Fact]
    public void FullQueueDropsAndEmptyQueueAnswersFalse()
    {
        var queue = new BlockingQueue<int>(2);
        queue.TryEnqueue(1);
        queue.TryEnqueue(2);
        queue.TryEnqueue(3);
        int value;
        Assert.True(queue.TryDequeue(out value));
        Assert.Equal(1, value);
        Assert.Equal(2, queue.Dequeue());
        Assert.False(queue.TryDequeue(out value));
    }
}
