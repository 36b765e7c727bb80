/*
 * Ties a road link map id and road category to a sequence id and a relative position on that
 * sequence.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class VSRRoadReferenceBasisModel
    {

        public int RoadLinkMapId { get; set; }

        public string RoadCategory { get; set; }
        public int VSRSequenceId { get; set; }
        public double RelativePositionOnSequence { get; set; }
    }
}
