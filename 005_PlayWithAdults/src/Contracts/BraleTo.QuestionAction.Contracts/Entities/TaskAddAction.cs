using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum TaskAddAction
	{
		ReUpload,
		UploadIfNotExists,
		AddToExisting
	}
}
