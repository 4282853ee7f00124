/*
 * Defines an exception for licensing failures that carries only a message.
 */
namespace talsalio.license
{
	public class LicenseException : System.Exception
	{
		public LicenseException(string message) : base(message)
		{
		}
	}
}
