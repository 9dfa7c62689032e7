/*
 * Lists sequence line kinds: sending, timed or response-matched waits, message output, and
 * variable tests and updates.
 */
namespace Common
{
    public enum SequenceLineMode
	{
		Send,

		Wait_Milliseconds,

		Wait_ResponseExact,

		Wait_ResponseContains,

		Wait_ResponseRegExMatch,

		Wait_ResponseStartsWith,

		WriteToMsgWindow,

		IfVarGreaterThan,

		IfVarEquals,

		IfVarLessThan,

		SetVar,

		IncrementVar,

		DecrementVar,
	}
}
