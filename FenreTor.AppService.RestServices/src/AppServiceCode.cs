/*
 * Result codes a service response can carry; Ok comes first and so has the value zero.
 */
namespace FenreTor.AppService.RestServices
{
    public enum AppServiceCode
    {
        Ok,
        Denied,
        Unauthorized,
        InvalidRequest,
        NotFound,
        InternalError,
        Duplicate,
        ChangePasswordRequired
    }
}
