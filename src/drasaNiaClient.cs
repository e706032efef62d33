/*
 * Holds one peer's name and address in several forms (parsed IP, original string, integer form,
 * port and endpoint), plus an active flag and a keep-alive counter. The counter starts at 5, is
 * lowered by keepAliveTick and is set back to 5 by resetKeepAlive.
 */
namespace DrasaNia
{
    public class drasaNiaClient
    {
        public string myName;
        public System.Net.IPAddress myIPAddress;
        public string myIPString;
        public int myIPint;
        public ushort myPort;
        public System.Net.IPEndPoint myIPEndPoint;
        public System.Net.EndPoint myEndPoint;
        public bool isActive;
        public byte myKeepAlive;

        /// <summary>
        /// Parse throws on a malformed ip or on a port outside 0–65535, so no object is built from
        /// bad input.
        /// </summary>
        public drasaNiaClient(string name, string ip, string port)
        {
            this.myName = name;
            this.myIPAddress = System.Net.IPAddress.Parse(ip);
            this.myIPString = ip;
            this.myIPint = methods.IPAddressToInt(ip);
            this.myPort = System.UInt16.Parse(port);
            this.myIPEndPoint = new System.Net.IPEndPoint(this.myIPAddress, this.myPort);
            // Both endpoint fields refer to the same IPEndPoint object.
            this.myEndPoint = this.myIPEndPoint;
            this.isActive = false;
            this.myKeepAlive = 5;
        }

        public void changeClientPort(System.UInt16 p)
        {
            myPort = p;
            // Both endpoint fields are replaced together so they stay in step with myPort.
            this.myIPEndPoint = new System.Net.IPEndPoint(this.myIPAddress, p);
            this.myEndPoint = this.myIPEndPoint;
        }

        public void resetKeepAlive()
        {
            this.myKeepAlive = 5;
        }

        public void keepAliveTick()
        {
            // Five ticks without a reset take the counter from 5 to 0.
            this.myKeepAlive--;
        }

    }
}
