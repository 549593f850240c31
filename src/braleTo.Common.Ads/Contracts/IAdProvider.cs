using System;
using System.Windows;
using System.Windows.Controls;

namespace braleTo.Common.Ads.Contracts
{
    public enum AdProviderType
    {
        Money = 1,
        AdExchange = 2,
        CustomLocalControl = 3
    }

    /// <summary>
    /// One instance per provider is kept and reused. LoadAdControl can be called again on every
    /// rotation.
    /// </summary>
    public interface IAdProvider : IDisposable
    {
        #region Public methods

        /// <summary>
        /// Loads the ad control.
        /// </summary>
        /// <returns></returns>
        FrameworkElement LoadAdControl();

        /// <summary>
        ///  Initializes the probability of getting selected in the common list of ad providers and fills the value of ApplicationID1,2.
        /// </summary>
        void InitializeProbability();

        #endregion

        #region Public properties

        /// <summary>
        /// Returns some code for the provider
        /// </summary>
        string Code
        {
            get;
        }


        /// <summary>
        /// AppId used by most of the ad providers
        /// </summary>
        string AppId1
        {
            get;
            set;
        }


        /// <summary>
        /// Second AppId required by some of the ad providers
        /// </summary>
        string AppId2
        {
            get;
            set;
        }


        /// <summary>
        /// When true, the provider raises NoAdToShow on failure, so the pool can try the next
        /// provider. The pool's first pick, Dice(true), only considers providers that return true.
        /// </summary>
        bool SupportsOnNoAdToShowEvent
        {
            get;
        }

        /// <summary>
        /// Type of the ad provider
        /// </summary>
        AdProviderType AdProviderType
        {
            get;
        }

        /// <summary>
        /// Probability of the ad provider getting selected when displaying.
        /// </summary>
        int Probability
        {
            // This is a weight, not a percentage. The pool lays the weights of eligible providers
            // over a roll of 0 to 999. A value of 0 or less removes the provider from selection.
            get;
        }

        #endregion

        #region Events

        /// <summary>
        /// Ad is clicked
        /// </summary>
        event EventHandler<AdClickedEventArgs> AdClicked;

        /// <summary>
        /// No ad to show.
        /// </summary>
        event EventHandler NoAdToShow;

        /// <summary>
        /// Ad is shown.
        /// </summary>
        event EventHandler<AdShownEventArgs> AdShown;

        /// <summary>
        /// Event occurs when the ad control is unloaded
        /// </summary>
        event EventHandler ControlUnloaded;

        #endregion
    }
}
