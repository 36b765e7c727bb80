/*
 * Reply to an add-or-update call, giving the form id and an optional created action point id.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class AddOrUpdateElrappResponse : AppServiceResponse
    {
        public int ElrappRSchemaId { get; set; }
        public int? CreatedActionPointId { get; set; }
    }
}
