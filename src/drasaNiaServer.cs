/*
 * Tracks one named server with a keep-alive count that a one-second timer lowers and reset()
 * restores, plus a list of distinct user names. Counting starts only after start(). stop()
 * disposes the timer, so it cannot be started again.
 */
namespace DrasaNia
{
	public class drasaNiaServer
	{
		#region Variables
		public string myName;
		public int myKeepAliveCurrent;
		public int myKeepAliveDefault;
		public System.Timers.Timer myKeepAliveTimer;
		public bool myAskedToJoin;
		public System.Collections.ArrayList myUsers = new System.Collections.ArrayList();
		#endregion Variables
		#region Methods
		public drasaNiaServer(string name)
		{
			myName = name;
			// Five update periods in one-second ticks: an update rate of 2500 ms gives 12 ticks,
			// 500 ms gives 2.
			myKeepAliveDefault = ((drasaNiaForm.myXMLSettings.DRASANIA_USER_UPDATERATE * 5) / 1000);
			myKeepAliveCurrent = myKeepAliveDefault;
			myKeepAliveTimer = new System.Timers.Timer(1000);
			myKeepAliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(myKeepAliveTimer_Elapsed);
			myAskedToJoin = false;
		}

		protected void myKeepAliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so the count is changed atomically. Nothing
			// stops it at zero, so it can go negative.
			System.Threading.Interlocked.Decrement(ref myKeepAliveCurrent);
		}
		
		public void addUser(string name)
		{
			if (!myUsers.Contains(name))
				myUsers.Add(name);
		}

		public void reset()
		{
			System.Threading.Interlocked.Exchange(ref myKeepAliveCurrent, myKeepAliveDefault);
		}
		
		public void start()
		{
			myKeepAliveTimer.Start();
		}
		
		public void stop()
		{
			myKeepAliveTimer.Dispose();
		}
		#endregion Methods
	}
}
