using Xunit;

// The runtime's singletons, the endpoint cache file and the OPC database are shared by the whole
// process, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
