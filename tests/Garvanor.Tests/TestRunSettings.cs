using Xunit;

// The Windows Forms tests share Mono's one message loop: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
