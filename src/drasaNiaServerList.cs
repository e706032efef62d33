/*
 * Keeps a named collection of drasaNiaServer objects and runs a background thread that, once a
 * second, stops and drops any server whose keep-alive counter has gone below zero. addServer,
 * removeServer, getServer and serverExists all lock the list and scan a snapshot, so they never
 * overlap with a sweep. addServer refuses a name already present.
 */
using System.Collections;

namespace DrasaNia
{
    public class drasaNiaServerList : ArrayList
    {
        /// <summary>
        /// This field is static, so a second list overwrites the reference to the first list's
        /// thread while both threads keep running.
        /// </summary>
        public static System.Threading.Thread myServerBouncer;

        public drasaNiaServerList()
            : base()
        {
            // The sweep thread starts inside the constructor and loops forever.
            myServerBouncer = new System.Threading.Thread(new System.Threading.ThreadStart(this.RunBouncer));
            myServerBouncer.Start();
        }

        public void RunBouncer()
        {
            try
            {
                while (true)
                {
                    // Iterates over a snapshot so removing entries does not invalidate the
                    // enumeration; the list is locked against the receiving thread.
                    lock (this)
                    {
                        foreach (drasaNiaServer serverEntry in this.ToArray())
                        {
                            // A server with a counter of 0 survives this pass. Only at -1 is it
                            // stopped and removed.
                            if (serverEntry.myKeepAliveCurrent < 0)
                            {
                                serverEntry.stop();
                                this.Remove(serverEntry);
                            }
                        }
                    }

                    // The sleep comes after the lock is released, so other callers can reach the
                    // list between passes.
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.Exception e)
            {
                // Any exception ends the loop, and no further sweeps happen after the message is
                // shown.
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        public bool addServer(string serverName)
        {
            try
            {
                lock (this)
                {
                    foreach (drasaNiaServer server in this.ToArray())
                    {
                        // Names are matched with exact, case-sensitive string equality.
                        if (server.myName.Equals(serverName))
                            return false;
                    }

                    // The server is started before it is added. If construction or start throws,
                    // nothing is added and false is returned.
                    drasaNiaServer newServer = new drasaNiaServer(serverName);
                    newServer.start();
                    this.Add(newServer);
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public void removeServer(string serverName)
        {
            try
            {
                lock (this)
                {
                    foreach (drasaNiaServer server in this.ToArray())
                    {
                        // Every entry with this name is stopped and removed. Any exception is
                        // ignored.
                        if (server.myName.Equals(serverName))
                        {
                            server.stop();
                            this.Remove(server);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public drasaNiaServer getServer(string serverName)
        {
            lock (this)
            {
                foreach (drasaNiaServer server in this.ToArray())
                {
                    // The first match is returned and then used by the caller outside the lock.
                    if (server.myName.Equals(serverName))
                        return server;
                }
            }

            return null;
        }

        public bool serverExists(string serverName)
        {
            lock (this)
            {
                foreach (drasaNiaServer server in this.ToArray())
                {
                    if (server.myName.Equals(serverName))
                        return true;
                }
            }

            return false;
        }
    }
}
