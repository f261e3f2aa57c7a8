using System.Net.NetworkInformation;

namespace CommunicationCore.Communucation
{
	public class ConnectionUtility
	{
		/// <summary>
		/// Indicates whether the user can reach the Google website.
		/// </summary>
		public static bool Ping()
		{
			// Any ping failure other than PingException, such as a timeout or an unreachable host,
			// shows up as a non-success status and returns false.
			Ping p = new Ping();
			string host = "google.com";
			byte[] buffer = new byte[32];
			int timeout = 1000;
			PingOptions po = new PingOptions();
			try
			{
				PingReply pr = p.Send(host, timeout, buffer, po);

				return IPStatus.Success == pr.Status;
			}
			catch (PingException)
			{
				return false;
			}
		}
	}
}
