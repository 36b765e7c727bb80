/*
 * Platform kinds exposed by IPlatformHandler.Platform; WindowsPhone is explicitly set to 4.
 */
namespace FenreTor.Apps.PlatformHandler
{
	public enum Platform
	{
		Unknown,
		Android,
		iOS,
		WindowsPhone = 4
	}
}
