/*
 * Two scheme types, SKREDFARE and SKRED, with SKREDFARE as the zero default.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum R11SchemeType
	{
        SKREDFARE,
        SKRED
    }
}
