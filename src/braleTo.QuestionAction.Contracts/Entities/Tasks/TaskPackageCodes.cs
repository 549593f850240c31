/*
 * Serializable codes for task packages; Free is 0, Full 1, HandMade 2.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum TaskPackageCodes
	{
		[EnumMember]
		Free,
		[EnumMember]
		Full,
		[EnumMember]
		HandMade
	}
}
