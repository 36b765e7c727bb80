/*
 * Empty base type shared by the sensor sample models.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class VehicleExtraDataModel
    {
    }
}
