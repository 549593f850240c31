/*
 * Exception type raised by type alone; its parameterless constructor passes no message or inner
 * exception to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Exceptions
{
    [DataContract]
    public class CannotMakeInvisibleAllTasksException : Exception
    {
        public CannotMakeInvisibleAllTasksException()
            : base()
        {
        }
    }
}
