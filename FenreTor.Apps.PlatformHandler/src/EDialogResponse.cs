/*
 * Button or back responses that IPlatformHandler dialog callbacks receive as their first argument.
 */
namespace FenreTor.Apps.PlatformHandler
{
	public enum eDialogResponse
	{
        POSITIVE,
        NEGATIVE,
		NEUTRAL,
		BACK
	}
}
