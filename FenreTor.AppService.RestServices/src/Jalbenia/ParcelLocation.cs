/*
 * Names a parcel location by its Id and by which of four kinds it is, given by the nested
 * ParcelLocationType.
 */
namespace FenreTor.AppService.RestServices.Jalbenia
{
    public class ParcelLocation
    {
        public int Id { get; set; }
        public ParcelLocationType LocationType { get; set; }

        public enum ParcelLocationType
        {
            Warehouse,
            TranshipmentCenter,
            Vehicle,
            Order,
        }
    }
}
