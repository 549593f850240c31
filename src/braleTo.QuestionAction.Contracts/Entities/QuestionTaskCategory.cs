/*
 * Serializable category for question tasks; Misc, value 0, is its only member.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum QuestionTaskCategory
	{
		[EnumMember]
		Misc
	}
}
