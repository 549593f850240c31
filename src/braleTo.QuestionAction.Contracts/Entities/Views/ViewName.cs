/*
 * Serializable identifiers of views; some numeric values are set explicitly, so the sequence has
 * gaps.
 */
using System.Runtime.Serialization;

namespace braleTo.QuestionAction.Contracts.Entities.Views
{
	[DataContract]
	public enum ViewName
	{
		[EnumMember]
		MainMenu,
		[EnumMember]
		Lobby,
		[EnumMember]
		Settings,
		[EnumMember]
		Addins,
		[EnumMember]
		HowToPlay = 5,
		[EnumMember]
		Result = 7,
		/// <summary>
		/// Implicit values continue from Result = 7, so TaskPackage is 8, Albums 9 and Game 10,
		/// while 4 and 6 stay unused.
		/// </summary>
		[EnumMember]
		TaskPackage,
		[EnumMember]
		Albums,
		[EnumMember]
		Game
	}
}
