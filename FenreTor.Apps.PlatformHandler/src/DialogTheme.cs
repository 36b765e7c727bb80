/*
 * Visual theme choices that the IPlatformHandler dialog overloads take as a parameter.
 */
namespace FenreTor.Apps.PlatformHandler
{
    public enum DialogTheme
    {
        Default,
        Elevated,
        KnownSituation,
    }
}
