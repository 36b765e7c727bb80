/*
 * Road reference of a point or stretch: category, number, section and its parts, meter values with
 * a direction, and NS and EW coordinates.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class VSRDataModel
    {
        public string Category { get; set; }
		public int Number { get; set; }
		public int Section { get; set; }
		public int SectionPart { get; set; }
        public double? Meter { get; set; }
		public int? CrossSystemPart { get; set; }
		public int? SideFacilityPart { get; set; }
		public double MeterFrom { get; set; }
		public double MeterTo { get; set; }
		/// <summary>
		/// Falls back to Unknown, value zero, when not set.
		/// </summary>
		public Direction MeterDirection { get; set; }
		public int? MetersFromStart { get; set; }
        public double NS { get; set; }
        public double EW { get; set; }
    }
}
