namespace Tests
{
    // Tests that set Utilities.SimulatorVariablesReference, which the whole program shares, hold
    // this lock, since xunit runs test classes in parallel.
    internal static class VariablesLock
    {
        public static readonly object Instance = new object();
    }
}
