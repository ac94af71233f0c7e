using Xunit;

// Mono 6.8 has been seen to crash while test classes load their types in parallel: the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
