/*
 * Determines the screen resolution from the host's scale factor: 100 gives WVGA, 160 gives WXGA
 * and 150 gives HD720p. Any other scale factor throws InvalidOperationException, which callers
 * must handle.
 */
using System;
using System.Windows;
using braleTo.QuestionAction.Resources;


namespace braleTo.QuestionAction.Helpers
{
    public static class ResolutionHelper
    {
        private static bool IsWvga
        {
            get { return Application.Current.Host.Content.ScaleFactor == 100; }
        }

        private static bool IsWxga
        {
            get { return Application.Current.Host.Content.ScaleFactor == 160; }
        }

        private static bool Is720p
        {
            get { return Application.Current.Host.Content.ScaleFactor == 150; }
        }

        public static Resolution CurrentResolution
        {
            get
            {
                if (IsWvga) return Resolution.WVGA;
                if (IsWxga) return Resolution.WXGA;
                if (Is720p) return Resolution.HD720p;
                throw new InvalidOperationException("Unknown resolution");
            }
        }
    }
}
