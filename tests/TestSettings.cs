// The engine stand-in is one global player loop and object registry, which most tests reset and
// drive: test classes run one after another, not side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
