using Xunit;

// The parts share process-wide state (connection and log settings, Mono's certificate stores, the
// WinForms thread): the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
