/*
 * Two lane codes, V and H; V is zero and so the default.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum R11Lane
	{
        V,
        H
    }
}
