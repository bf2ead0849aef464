using Xunit;

// The tests share the catalogue file and the user settings of the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
