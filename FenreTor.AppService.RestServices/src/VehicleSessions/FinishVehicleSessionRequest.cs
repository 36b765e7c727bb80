/*
 * Request to finish a vehicle session. It carries an optional session id, a comment, weather and
 * distance, amounts of material and solution material, and a platoon flag.
 */
namespace FenreTor.AppService.RestServices.VehicleSessions
{
    public class FinishVehicleSessionRequest : Request
    {
        public int? VehicleSessionId { get; set; }
        public bool FinishImmediately { get; set; }
        public string Comment { get; set; }
        public string Weather { get; set; }
        public double? Distance { get; set; }
        /// <summary>
        /// Material and SolutionMaterial are int ids, and each has its own nullable amount.
        /// </summary>
        public int? Material { get; set; }
        public double? MaterialAmount { get; set; }
        public int? SolutionMaterial { get; set; }
        public double? SolutionMaterialAmount { get; set; }
        public bool IsPlatoon { get; set; }
    }
}
