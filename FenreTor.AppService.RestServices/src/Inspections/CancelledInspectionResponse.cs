/*
 * Reply with no extra fields; only Code and Message apply.
 */
namespace FenreTor.AppService.RestServices.Inspections
{
    public class CancelledInspectionResponse : AppServiceResponse
    {
    }
}
