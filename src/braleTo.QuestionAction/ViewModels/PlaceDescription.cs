/*
 * Holds one podium place: comma-joined names of tied players and their points.
 */
namespace braleTo.QuestionAction.ViewModels
{
    public class PlaceDescription
    {
        public string PlayerNames { get; set; }

        public int? Points { get; set; }
    }
}
