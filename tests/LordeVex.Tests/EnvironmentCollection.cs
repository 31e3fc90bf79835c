namespace LordeVex.Tests;

/// <summary>
/// Tests that set environment variables, or read the scoring options that they override, run one
/// at a time.
/// </summary>
[CollectionDefinition("Environment", DisableParallelization = true)]
public class EnvironmentCollection;
