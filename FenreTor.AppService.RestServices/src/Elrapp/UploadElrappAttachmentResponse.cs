/*
 * Response for an attachment upload that adds no fields to the base response.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{    
    public class UploadElrappAttachmentResponse : AppServiceResponse
    {        
        
    }
}
