/*
 * Four protection grades, ordered HIGHWAY through LOW, with values zero to three.
 */
namespace FenreTor.AppService.RestServices.CommonModels
{
    public enum ProtectionGrades
    {
        HIGHWAY,
        HIGH,
        MEDIUM,
        LOW
    }
}
