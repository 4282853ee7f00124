// Stand-in for the stereo driver's drivers_message(), which reports on the stereo device: there is
// no stereo driver or device here, so it says so through the message box stand-in.
internal static unsafe partial class NativeMethods
{
	public static void drivers_message()
	{
		fixed (char* text = "No stereo driver is installed on this machine.", caption = "obtaVio stereo driver")
		{
			MessageBoxW(null, text, caption, 0);
		}
	}
}
