using Xunit;

// The program keeps its state in static members (the event manager, the imported records, the projects)
[assembly: CollectionBehavior(DisableTestParallelization = true)]
