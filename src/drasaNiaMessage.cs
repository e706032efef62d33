/*
 * Groups a sending socket, a receiving socket, a remote endpoint and a fixed-size byte buffer into
 * one object.
 */
using System.Net;
using System.Net.Sockets;
namespace DrasaNia
{
	public class drasaNiaMessage
	{
		#region Variables
		public Socket mySendingSocket;
		public Socket myRecievingSocket;
		public EndPoint myEndPoint;
		public byte[] myBuffer;
		#endregion Variables
		#region Methods
		public drasaNiaMessage(Socket ss, Socket rs, int bufferSize, IPEndPoint iep)
		{
			mySendingSocket = ss;
			myRecievingSocket = rs;
			myBuffer = new byte[bufferSize];
			myEndPoint = iep;
		}

		public void resetBuffer()
		{
			// Swaps in a fresh zeroed array of equal length rather than clearing the old one.
			myBuffer = new byte[myBuffer.Length];
		}
		#endregion Methods
	}
}
