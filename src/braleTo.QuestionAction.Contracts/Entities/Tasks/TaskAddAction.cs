/*
 * Serializable choice of how tasks are added, with values 0 to 2 in declared order.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum TaskAddAction
	{
		[EnumMember]
		ReUpload,
		[EnumMember]
		UploadIfNotExists,
		[EnumMember]
		AddToExisting
	}
}
