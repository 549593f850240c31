/*
 * Base class for ad providers in the pool. Subclasses supply the code, type and probability, and
 * build the control in LoadAdControlCore. They report what happened through the protected On*
 * methods, each of which raises the matching public event. Every raiser checks for subscribers
 * first, so a provider with no listeners can call them freely.
 */
using System;
using System.Windows;
using braleTo.Common.Ads.Contracts;

namespace braleTo.Common.Ads.Core
{
    public abstract class AdProviderBase : IAdProvider
    {
        #region Public methods

        /// <summary>
        /// Public entry point; it forwards straight to the subclass's LoadAdControlCore.
        /// </summary>
        public FrameworkElement LoadAdControl()
        {
            return LoadAdControlCore();
        }

        public abstract void InitializeProbability();

        public virtual void Dispose()
        {
        }

        #endregion

        #region Public properties

        public abstract string Code { get; }

        public string AppId1 { get; set; }

        public string AppId2 { get; set; }

        public abstract bool SupportsOnNoAdToShowEvent { get; }

        public abstract AdProviderType AdProviderType { get; }

        /// <summary>
        /// Only subclasses can set this, normally in InitializeProbability; until then it is zero.
        /// </summary>
        public int Probability { get; protected set; }

        #endregion

        #region Events

        public event EventHandler<AdClickedEventArgs> AdClicked;

        public event EventHandler NoAdToShow;

        public event EventHandler<AdShownEventArgs> AdShown;

        public event EventHandler ControlLoaded;

        public event EventHandler ControlUnloaded;

        #endregion

        #region Protected members

        /// <summary>
        /// A fixed height of 80 that subclasses can use to size their controls.
        /// </summary>
        protected double AdControlHeight
        {
            get { return 80; }
        }

        protected abstract FrameworkElement LoadAdControlCore();

        /// <summary>
        /// adControl may be null, as the AdDuplex provider passes; AdType is always this provider's
        /// Code.
        /// </summary>
        protected void OnAdShown(FrameworkElement adControl)
        {
            if (AdShown != null)
            {
                AdShown(this, new AdShownEventArgs { AdType = Code, AdControl = adControl });
            }
        }

        protected void OnNoAdToShow()
        {
            if (NoAdToShow != null)
            {
                NoAdToShow(this, EventArgs.Empty);
            }
        }

        protected void OnAdClicked(string adUrl)
        {
            if (AdClicked != null)
            {
                AdClicked(this, new AdClickedEventArgs { AdUrl = adUrl });
            }
        }

        protected void OnControlLoaded()
        {
            if (ControlLoaded != null)
            {
                ControlLoaded(this, EventArgs.Empty);
            }
        }

        protected void OnControlUnloaded()
        {
            if (ControlUnloaded != null)
            {
                ControlUnloaded(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
