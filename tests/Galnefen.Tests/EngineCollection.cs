using Xunit;

// Tests that touch the stand-in's static engine state (objects, frame loop, Time, logs) run one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }
