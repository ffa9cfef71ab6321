// The engine stand-in, UpdateManager and Message keep global state: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
