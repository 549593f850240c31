namespace Torranor.Nokia.Ad
{
    /// <summary>
    /// Event handlers of the Nokia Developer.
    /// </summary>
    public abstract class IaAdEventHandlers : Torranor.Ad.IaAdEventHandlers
    {
        /// <summary>
        /// Empty on purpose; the Nokia DisplayAd overloads accept only handlers derived from this
        /// class.
        /// </summary>
        public IaAdEventHandlers()
        {
        }
    }
}
