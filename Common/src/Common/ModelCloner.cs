/*
 * Deep-copies the known model types by calling their copy constructors. It picks a constructor by
 * runtime type checks and throws for any other type, so every DeepClone in the model depends on
 * this list.
 */
using System;

namespace Common
{
    // Model objects below are simple data holders, so explicit copy constructors are the most
    // predictable deep-copy implementation. This also works when .NET serialization is disabled.
    internal static class ModelCloner
    {
        internal static T Clone<T>(T value)
        {
            // A null input returns default(T) rather than throwing.
            if (ReferenceEquals(value, null))
                return default(T);

            object source = value;
            // A byte array holds values only, so Array.Clone gives a full independent copy.
            if (source is byte[])
                return (T)(object)(((byte[])source).Clone());
            if (source is AutoResponseLines)
                return (T)(object)(new AutoResponseLines((AutoResponseLines)source));
            if (source is AutoResponseLine)
                return (T)(object)(new AutoResponseLine((AutoResponseLine)source));
            if (source is FilterRuleLines)
                return (T)(object)(new FilterRuleLines((FilterRuleLines)source));
            if (source is FilterRuleLine)
                return (T)(object)(new FilterRuleLine((FilterRuleLine)source));
            if (source is Sequences)
                return (T)(object)(new Sequences((Sequences)source));
            if (source is Sequence)
                return (T)(object)(new Sequence((Sequence)source));
            if (source is SequenceLines)
                return (T)(object)(new SequenceLines((SequenceLines)source));
            if (source is SequenceLine)
                return (T)(object)(new SequenceLine((SequenceLine)source));

            // Types not listed here are refused rather than copied shallowly.
            throw new NotSupportedException("DeepClone has no explicit copy implementation for " +
                source.GetType().FullName);
        }
    }
}
