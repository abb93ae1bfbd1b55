using Xunit;

// The engine keeps its state in statics (CommunicationUtils, the registry, environment
// variables), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
