/*
 * Builds a list of the string forms of eight ViewName members in a fixed order, once, when the
 * class is first used, for code that needs view names as text.
 */
using System.Collections.Generic;

namespace braleTo.QuestionAction.Contracts.Entities.Views
{
    public static class ViewNames
    {
        public static List<string> List = new List<string>
        {
            ViewName.MainMenu.ToString(),
            ViewName.Lobby.ToString(),
            ViewName.Settings.ToString(),
            ViewName.Addins.ToString(),
            ViewName.HowToPlay.ToString(),
            ViewName.Result.ToString(),
            ViewName.Albums.ToString(),
            ViewName.Game.ToString()
        };
    }
}
