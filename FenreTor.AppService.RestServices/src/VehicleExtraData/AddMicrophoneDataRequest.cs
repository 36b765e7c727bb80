/*
 * Request that wraps one microphone sample.
 */
namespace FenreTor.AppService.RestServices.VehicleExtraData
{
    public class AddMicrophoneDataRequest : Request
    {
        public MicrophoneDataModel Data { get; set; }
    }
}
