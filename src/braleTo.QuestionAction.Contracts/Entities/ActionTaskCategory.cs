using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Tasks
{
	[DataContract]
	public enum ActionTaskCategory
	{
		/// <summary>
		/// Misc is 0, the default; the serializer writes members by name, so renaming one changes
		/// the wire format.
		/// </summary>
		[EnumMember]
		Misc,
		/// <summary>
		/// Social commands, such as say hello command
		/// </summary>
		[EnumMember]
		SocialServices,
		/// <summary>
		/// Movement commands, such as Move command
		/// </summary>
		[EnumMember]
		Movement,
		/// <summary>
		/// Dialog commands, such as say command
		/// </summary>
		[EnumMember]
		SpeechAndVoice,
		/// <summary>
		/// Dialog interactions, such as is there any interaction commands
		/// </summary>
		[EnumMember]
		Interaction
	}
}
