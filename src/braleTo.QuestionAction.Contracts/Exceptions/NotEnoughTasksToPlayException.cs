/*
 * Exception type with only a parameterless constructor; catch it by type, since it carries no
 * custom message or data.
 */
using System;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Exceptions
{
    [DataContract]
    public class NotEnoughTasksToPlayException : Exception
    {
        public NotEnoughTasksToPlayException()
            : base()
        {
        }
    }
}
