/*
 * Keeps a list of peer clients in step with a text update. fillList ages every client, drops those
 * whose keep-alive count has hit zero, refreshes those named in the buffer and appends ones not
 * yet listed. Clients are matched by IP string alone, here and in userExists.
 */
using System;
using System.Collections;
namespace DrasaNia
{
	#region class drasaNiaClientList
	public class drasaNiaClientList : ArrayList
	{
		#region Methods
		#region fillList()
		public void fillList(string buffer)
		{
			try
			{
				foreach (drasaNiaClient client in this)
				{
					client.keepAliveTick();
				}
				// Removal walks a copy, since removing from the list inside its own foreach would
				// throw.
				foreach (drasaNiaClient client in new ArrayList(this))
				{
					if (client.myKeepAlive == 0)
					{
						this.Remove(client);
					}
				}
				// Entferne führendes Leerzeichen & trenne @
				string newBuffer = buffer.Trim();
				newBuffer = newBuffer.Remove(0, 1);
				string[] buffers = newBuffer.Split('@');
				foreach (drasaNiaClient client in this)
				{
					foreach (string buff in buffers)
					{
                        string[] fields = buff.Split(':');
                        if (client.myIPString.Equals(fields[1]))
                        {
                            client.resetKeepAlive();
                        }
					}
				}
				foreach (string buff in buffers)
				{
					string[] fields = buff.Split(':');
				    drasaNiaClient newClient = new drasaNiaClient(fields[0], fields[1], fields[2]);
					if (!userExists(newClient))
					{
						this.Add(newClient);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion fillList()
		
		public bool userExists(drasaNiaClient client)
		{
			foreach (drasaNiaClient c in this)
			{
				if (c.myIPString.Equals(client.myIPString))
				{
					return true;
				}
			}
			return false;
		}
		
		public int getActiveUsers()
		{
			int num = 0;
			foreach (drasaNiaClient client in this)
			{
				if (client.isActive == true)
				{
					num++;
				}
			}
			return num;
		}
		#endregion Methods
	}
	#endregion class drasaNiaClientList
}
