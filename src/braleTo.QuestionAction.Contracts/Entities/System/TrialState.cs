/*
 * Three licensing states, numbered 0, 1 and 2 by declaration order.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.System
{
    [DataContract]
    public enum TrialState
    {
        FreeVersion,
        TrialVersion,
        PaidVersion
    }
}
