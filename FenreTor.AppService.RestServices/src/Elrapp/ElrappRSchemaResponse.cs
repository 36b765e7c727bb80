/*
 * Reply holding one loaded form in one of three typed slots: R2, R5 or R11.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ElrappRSchemaResponse : AppServiceResponse
    {
        public R2FormModel R2Model { get; set; }
        public R5FormModel R5Model { get; set; }
        public R11FormModel R11Model { get; set; }
    }
}
