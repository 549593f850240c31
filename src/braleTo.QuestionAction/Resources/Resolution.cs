/*
 * Names three screen resolutions; WVGA, declared first, has value zero and is the enum's default.
 */
namespace braleTo.QuestionAction.Resources
{
    public enum Resolution
    {
        WVGA,
        WXGA,
        HD720p
    }
}
