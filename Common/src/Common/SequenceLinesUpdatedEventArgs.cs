/*
 * Delegate signature passing a sender and a SequenceLines instance to handlers.
 */
namespace Common
{
    public delegate void SequenceLinesUpdatedEventArgs(object sender, SequenceLines sequenceLines);
}
