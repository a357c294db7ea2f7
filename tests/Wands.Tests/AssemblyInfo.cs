using Xunit;

// The stand-in engine, Photon and PlayFab keep static state, as Unity does: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
