using System;

namespace Begun.Ads.WindowsPhone7
{
    /// <summary>
    /// Handler signature receiving the raising object and a BegunAdvEventArgs.
    /// </summary>
    public delegate void BegunAdvEventHandler(
            Object source,
            BegunAdvEventArgs args);
}
