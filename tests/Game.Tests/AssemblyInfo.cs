using Xunit;

// The engine stand-in is one process-wide world (scenes, clock, PlayerPrefs): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
