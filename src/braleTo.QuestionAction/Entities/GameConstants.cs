/*
 * Holds the compile-time flag WP8, set to true.
 */
namespace braleTo.QuestionAction.Entities
{
    public static class GameConstants
    {
        public const bool WP8 = true;
    }
}
