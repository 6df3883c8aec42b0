// The engine stand-in, the game's singletons and ButtonEvents are static: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
