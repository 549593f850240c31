namespace braleTo.QuestionAction.Core.Repositories
{
    /// <summary>
    /// Definiše metode za ocenjivanje aplikacije.
    /// </summary>
    public interface IRateRepository
    {
        /// <summary>
        /// Čuvanje stanja da je aplikacija ocenjena.
        /// </summary>
        void MarkAsRated();

        /// <summary>
        /// Provera da li je aplikacija već ocenjena.
        /// </summary>
        bool HasRated();
    }
}
