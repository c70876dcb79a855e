using Xunit;

// The engine stand-in keeps its scene and time in static state: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
