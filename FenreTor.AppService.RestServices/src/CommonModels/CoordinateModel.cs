namespace FenreTor.AppService.RestServices.CommonModels
{
    public class CoordinateModel
    {
        /// <summary>
        ///     North South
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        ///     West East
        /// </summary>
        public double Lng { get; set; }
    }
}
