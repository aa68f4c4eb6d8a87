using Xunit;

// The tests share the process's trace switches, configuration and TCP ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
