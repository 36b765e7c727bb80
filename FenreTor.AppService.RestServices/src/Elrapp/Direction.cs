/*
 * Direction of a metering, with explicit values so that Unknown is zero, the default of an unset
 * field.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum Direction
    {
        Unknown = 0,
        Forward = 1,
        Backwards = 2
    }
}
