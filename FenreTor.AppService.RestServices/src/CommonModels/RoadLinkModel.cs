/*
 * Flat record of one road link's identifiers, its classification, and its tunnel and bridge flags.
 */
namespace FenreTor.AppService.RestServices.CommonModels
{
    public class RoadLinkModel
    {
        public int RoadLinkId { get; set; }
        public int RoadLinkMapId { get; set; }
        public string RoadLinkName { get; set; }
        public int PriorityId { get; set; }
        public int GeoAreaId { get; set; }
        public int MunicipalityId { get; set; }
        public int RoadNumberId { get; set; }
        public bool Edited { get; set; }
        public int ImportedPriorityId { get; set; }
        public bool Tunnel { get; set; }
        public int RoadResponsibleId { get; set; }
        public int RoadTypeId { get; set; }
        public int RoadAccountId { get; set; }
        public bool IsBridge { get; set; }
        public string BridgeId { get; set; }
        /// <summary>
        /// Stored as a nullable int, not as ProtectionGrades, so null means no grade and this class
        /// does no conversion to the enum.
        /// </summary>
        public int? ProtectionGrade { get; set; }
    }
}
