/*
 * Attachment categories with fixed numeric values 48 and 49, so neither one is the zero default.
 */
namespace FenreTor.AppService.RestServices.Elrapp
{
    public enum R5AttachmentCategory
    {
        Damage = 48,
        Improvement = 49
    }
}
