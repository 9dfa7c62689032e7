namespace Common.HelperClasses
{
    /// <summary>
    /// What the program remembers between runs, in CommunicationsSimulatorLocalInstance.settings.
    /// </summary>
    public class ProgramState
    {
        public string LastFileOpenPath { get; set; }
    }
}
