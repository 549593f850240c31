/*
 * Derives from AdControl without adding or overriding anything, so it behaves exactly like its
 * base control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using braleTo.Common.Ads;


namespace braleTo.QuestionAction.Helpers
{
    public class AdControlWrapper : AdControl
    {
        
    }
}
