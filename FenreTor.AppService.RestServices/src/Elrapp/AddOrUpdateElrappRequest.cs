/*
 * Request body for adding or updating a form; carries R2, R5 and R11 models plus a send flag.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class AddOrUpdateElrappRequest : Request
    {
        public R2FormModel R2Model { get; set; }
        public R5FormModel R5Model { get; set; }
        public R11FormModel R11Model { get; set; }
        public bool SendToElrapp { get; set; }
    }
}
