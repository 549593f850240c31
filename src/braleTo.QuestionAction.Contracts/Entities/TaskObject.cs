/*
 * Serializable gender filter for a task: any, same or opposite, valued 0 to 2.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum TaskObject
	{
		[EnumMember]
		AnyGender,
		[EnumMember]
		SameGender,
		[EnumMember]
		OppositeGender
	}
}
