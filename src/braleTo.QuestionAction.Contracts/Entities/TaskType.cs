using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	/// <summary>
	/// Numbering starts at 1, so the default value 0 matches no member.
	/// </summary>
	[DataContract]
	public enum TaskType
	{
		/// <summary>
		/// Normal questions
		/// </summary>
		[EnumMember]
		Question = 1,
		/// <summary>
		/// Action dares
		/// </summary>
		[EnumMember]
		Action = 2
	}
}
