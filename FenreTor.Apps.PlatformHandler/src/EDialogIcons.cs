/*
 * Icon choices passed as dialogIcon to IPlatformHandler's ShowMessageNonBlocking.
 */
namespace FenreTor.Apps.PlatformHandler
{
	public enum eDialogIcons
	{
		NONE,
		ALERT,
		INFO,
		QUESTION
	}
}
