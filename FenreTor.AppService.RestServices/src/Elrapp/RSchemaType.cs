/*
 * Known R-schema form types; Unknown is zero and so the default of an unset field.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum RSchemaType
    {
        Unknown,
        R11,
        R2,
        R5
    }
}
