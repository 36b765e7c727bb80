/*
 * Microphone sample holding one decibel reading.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class MicrophoneDataModel : VehicleExtraDataModel
    {
        public double Decibel { get; set; }
    }
}
