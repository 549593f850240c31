/*
 * Exception type with only a parameterless constructor, so it carries no message of its own and
 * callers recognise it by its type.
 */
using System;
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Exceptions
{
    [DataContract]
    public class AppSettingNotFoundException : Exception
    {
        public AppSettingNotFoundException() : base()
        {
        }
    }
}
