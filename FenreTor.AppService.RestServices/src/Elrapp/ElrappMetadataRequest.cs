/*
 * Empty request type; only the client timestamp inherited from Request is sent.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ElrappMetadataRequest : Request
    {
    }
}
