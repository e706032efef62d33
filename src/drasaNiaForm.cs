/*
 * Keeps a hidden tray window that relays the game's LAN multiplayer traffic to players listed by a
 * web database. At construction it checks for a client update and exits if one is installed or the
 * check fails; otherwise it loads settings and the game path, works out the internal, external and
 * gateway addresses, and calls connect. connect starts databaseWorkerRun on its own thread, which
 * polls the database, refills myClientList, pings every client and updates the tray. It also arms
 * a raw UDP receive chain: onReceive copies the local game's announce and options broadcasts to
 * every client, records hosted games in myServerList with a balloon alert, and marks clients that
 * answer as active. The threads share state through static fields, and all tray changes from them
 * go through onFormThread, while the same hidden form serves as the options dialog that writes the
 * game path and the Run key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Drawing;
using System.Management;
using static DrasaNia.cncNetcodec;
using static DrasaNia.cncNetcodec.packets.decode;
using static DrasaNia.cncNetcodec.packets;
using System.Diagnostics;
using System.Reflection;




namespace DrasaNia
{
    public partial class drasaNiaForm : System.Windows.Forms.Form
    {
        

        /// <summary>
        /// Built only when GeoIP.dat exists in the working directory; getCountryOfIP reaches it
        /// only while myUseGeoLocation is true.
        /// </summary>
        public static drasaNiaCountryLookup myCountryLookup;
        public static drasaNiaXml  myXMLSettings = new drasaNiaXml();
        public static drasaNiaIni  myINISettings;
        public static Thread myDatabaseThread;
        /// <summary>
        /// Refilled by databaseWorkerRun on every poll while sendBroadcast and onReceive walk it
        /// from other threads, through ToArray copies or under a lock on the list itself.
        /// </summary>
        public static drasaNiaClientList myClientList = new drasaNiaClientList();
        public static drasaNiaServerList myServerList = new drasaNiaServerList();
        public static Socket myDatabaseSocket;
        public static Socket myPortCheckerSocket;
        public static IPEndPoint myReceivingEndPoint;
        public static IPAddress myExternalAddress;
        public static IPAddress myInternalAddress;
        public static IPAddress myGatewayAddress;
        /// <summary>
        /// The internal address as an int, compared against the IPSrcAddr and IPDestAddr fields of
        /// decoded packets in onReceive; set by getClientInfo.
        /// </summary>
        public static int myInternalAdressInt;
        public static string myGamePath = string.Empty;
        public static bool myConnected = false;
        public static bool myPortForwarded = false;
        public static bool myUseGeoLocation = false;
        /// <summary>
        /// Pipe-separated external IP, user port and escaped user name, sent as the b query
        /// parameter on every database poll.
        /// </summary>
        public static string myClientDetails = null;
        public static byte[] myListRequest = null;
        public static int myPortForwardChecks = 0;
        /// <summary>
        /// Network-order and host-order copies of the configured user port; myUserPortHost is the
        /// port the raw receive socket binds to.
        /// </summary>
        public static ushort myUserPortNetwork = 0;
        public static ushort myUserPortHost = 0;
        public static ushort myDosboxPortNetwork = 0;
        public static ushort myDosboxPortHost = 0;
        public static Boolean myGameRunning = false;
        /// <summary>
        /// True while a receive chain is armed. onReceive stops re-arming once it is false and
        /// clears it on any error, which is what lets databaseWorkerRun start a fresh chain on its
        /// next poll.
        /// </summary>
        public static Boolean myReceiveRunning = false;



       /// <summary>
       /// Order matters: initilizeObjects needs the menu built by InitializeComponent and fills the
       /// user name that getClientInfo, inside initilizeComms, escapes into myClientDetails.
       /// initilizeComms also sets the internal address the receive socket binds to during connect.
       /// </summary>
       public drasaNiaForm(){
           if (updateClient())
           { 
               // Exit code 101 is also what updateClient uses when the update check throws, so
               // both outcomes end the process here.
               System.Environment.Exit(101);
               return;
            }
            firstRun();
            InitializeComponent();
            initilizeVariables();
            initilizeObjects();
            initilizeComms();
            // the network threads hand their tray work to the form's thread (onFormThread), which needs its handle
            CreateHandle();
            connect();
        }     

       /// <summary>
       /// Resets the shared flags so a fresh instance starts disconnected, and caches the
       /// configured user port in both byte orders.
       /// </summary>
       private void initilizeVariables() {
           myConnected = false;
           myPortForwarded = false;
           myPortForwardChecks = 0;
           myGameRunning = false;
           myReceiveRunning = false;
           myUseGeoLocation = false; 
           myUserPortNetwork = methods.htnus(myXMLSettings.DRASANIA_USER_PORT);
           myUserPortHost = myXMLSettings.DRASANIA_USER_PORT;
           myDosboxPortNetwork = methods.htnus(myXMLSettings.DRASANIA_USER_PORT);
           myDosboxPortHost = 8054;        


       }
       /// <summary>
       /// Chooses the game path: a saved path wins, otherwise the InstallPath value under the
       /// game's LocalMachine registry key, and either way the Launch item is enabled. Any
       /// exception is shown in a message box and skips the rest, including the GeoIP check.
       /// </summary>
       private void initilizeObjects()
       {
           try
           {
               if (myXMLSettings.DRASANIA_USER_GAMEPATH.Trim().Length.Equals(0))
               {
                   RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Westwood\Command & Conquer Windows 95 Edition");
                   if (rk != null)
                   {
                       myGamePath = rk.GetValue("InstallPath").ToString();
                       // Find with searchAllChildren true looks the item up by its Name, so
                       // renaming Launch in the designer would leave launchBtn empty and throw on
                       // the next line.
                       ToolStripItem[] launchBtn = drasaNiaMenu.Items.Find("Launch", true);
                       launchBtn[0].Enabled = true;
                   }
               } else {
                   myGamePath = myXMLSettings.DRASANIA_USER_GAMEPATH;
                   ToolStripItem[] launchBtn = drasaNiaMenu.Items.Find("Launch", true);
                   launchBtn[0].Enabled = true;
               }

               // With a known path, the player handle from the MultiPlayer section of the game's
               // ini file becomes the user name advertised to the database.
               if (!myGamePath.Equals(string.Empty)) {
                   myINISettings = new drasaNiaIni(myGamePath);
                   myXMLSettings.DRASANIA_USER_NAME = myINISettings.IniReadValue("MultiPlayer", "Handle");
               }

               //GeoLocation
               if (File.Exists("GeoIP.dat"))
               {
                   myCountryLookup = new drasaNiaCountryLookup("GeoIP.dat");
                   myUseGeoLocation = true;
               }

           }
           catch (System.Exception e)
           {
               MessageBox.Show(e.ToString());
           }          

       }
       public void firstRun() {
            if (!myXMLSettings.DRASANIA_USER_VERSION.Equals("1.2.0.0")) {
                myXMLSettings.DRASANIA_USER_VERSION = "1.2.0.0";
                myXMLSettings.DRASANIA_DATABASE_HOST = "http://updates.example/";
                myXMLSettings.DRASANIA_USER_UPDATECLIENTHOST = "http://updates.example/";
                myXMLSettings.DRASANIA_USER_UPDATECLIENTSRC  = "http://updates.example/DrasaNia.upd";
            }
        }
       private void getClientInfo()
       {
           try
           {
               myInternalAddress  = methods.getInternalIp();
               myInternalAdressInt = methods.IPAddressToInt(myInternalAddress.ToString());
               myClientDetails = getExternalIp() + "|" + myXMLSettings.DRASANIA_USER_PORT + "|" + Uri.EscapeDataString(myXMLSettings.DRASANIA_USER_NAME);
               foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
               {
                   System.Net.NetworkInformation.UnicastIPAddressInformationCollection unicastAddresses = nic.GetIPProperties().UnicastAddresses;
                   foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddress in unicastAddresses)
                   {
                       if (myInternalAddress.Equals(unicastAddress.Address))
                       {
                           myGatewayAddress = nic.GetIPProperties().GatewayAddresses[0].Address;
                       }
                   }
               }  
           }
           catch (System.Exception e)
           {
               debug("getClientInfo()-" + e.Message);
           }
       }    
       /// <summary>
       /// Returns true only after replacing the running executable, and the caller then exits. Any
       /// exception, including an unreachable update host, shows a message and exits the process
       /// with code 101, so the client cannot start without reaching that host.
       /// </summary>
       public bool updateClient()
       {
           try
           {
               //close client.
               foreach (Process p in Process.GetProcessesByName(myXMLSettings.DRASANIA_USER_UPDATECLIENTDST))
               {
                   p.Kill();
                   p.WaitForExit();
               }

                //check update
               WebClient wc = new WebClient();
               Stream stream = wc.OpenRead(myXMLSettings.DRASANIA_USER_UPDATECLIENTHOST + "version.txt");
               StreamReader sr = new StreamReader(stream);
               // Only the first line of version.txt is compared, trimmed, against the string from
               // getCurrentAssemblyVersion; any difference triggers the update, not only a newer
               // server version.
               String serverVersion = sr.ReadLine().Trim();
               String clientVersion = this.getCurrentAssemblyVersion();
               stream.Close();
              
               //compare versions
               if (!clientVersion.Equals(serverVersion))
               { 
                   //update
                   wc.DownloadFile(myXMLSettings.DRASANIA_USER_UPDATECLIENTSRC, myXMLSettings.DRASANIA_USER_UPDATECLIENTDST);
                   //apply update
                   String runningPath = Application.ExecutablePath;
                   // Turns the executable path into the .upd path by cutting four characters from
                   // the last dot: C:\Apps\DrasaNia.exe becomes C:\Apps\DrasaNia, then
                   // C:\Apps\DrasaNia.upd.
                   runningPath = runningPath.Remove(runningPath.LastIndexOf('.'),4);
                   runningPath = runningPath + ".upd";
                   // File.Delete does not throw when no .bak exists, so the first update proceeds;
                   // the executable being replaced is then kept as the new .bak.
                   File.Delete(Application.ExecutablePath + ".bak");
                   File.Move(Application.ExecutablePath, Application.ExecutablePath + ".bak");   
                   File.Move(runningPath, Application.ExecutablePath);
                   MessageBox.Show("Client has been updated to ["+serverVersion+"] please restart client", "Update Complete");
                   return true;
               }
                  
               return false;
           }
           catch (System.Exception f)
           {
               MessageBox.Show("Net/Server error, unable to update");
               System.Environment.Exit(101);
                 return false;
           }
       }
       /// <summary>
       /// Creates a TCP socket that connect later replaces and gathers the addresses and identity
       /// string; failures are only reported through debug.
       /// </summary>
       public void initilizeComms() {            
            try
            {
              myDatabaseSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
              getClientInfo();
            }
            catch (System.Exception e) {
                debug("initilizeComms()-" + e.Message);
            }
        
        }


        /// <summary>
        /// Stops the poll thread and receive chain before starting fresh ones.
        /// </summary>
        public void reconnect() {
            disconnect();
            connect();
        }
        /// <summary>
        /// The external address is parsed first, so a response that is not a bare IP throws and
        /// neither the worker nor the receive chain starts. The database poll runs on its own
        /// thread, while the receive socket is armed from the calling thread and its callbacks then
        /// run on thread-pool threads.
        /// </summary>
        public void connect() {
            try
            {
                //get ip address
                myExternalAddress = IPAddress.Parse(getExternalIp());
                myDatabaseSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                myDatabaseThread = new System.Threading.Thread(new ThreadStart(databaseWorkerRun));
                myDatabaseThread.Start();
                myReceiveWorkerRun();
            }
            catch (System.Exception e) {
                debug("connect()-" + e.Message);
            }
        }        
        /// <summary>
        /// Clearing myConnected ends the poll loop at its next check, and clearing myReceiveRunning
        /// stops onReceive from re-arming. The thread is then aborted in case it is blocked in a
        /// request or a sleep. The icon is set directly, so this must run on the form's thread.
        /// </summary>
        public void disconnect() {
            try
            {
                myConnected = false;
                myReceiveRunning = false;
                myDatabaseSocket.Close();
                myDatabaseThread.Abort();
                drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "disconnected.ico");
            }
            catch (System.Exception e) {
                debug("disconnect()-" + e.Message);
            }
        }
        /// <summary>
        /// Each pass fetches the client list, refills myClientList, pings every client, restarts
        /// the receive chain if an error stopped it, updates the tray text and sleeps
        /// DRASANIA_USER_UPDATERATE milliseconds. A non-OK status shows Disconnected and ends the
        /// loop. An exception also ends it but leaves myConnected true, so a tray double-click then
        /// takes the disconnect branch.
        /// </summary>
        private void databaseWorkerRun()
        {
            try
            {
                myConnected = true;
                onFormThread(delegate { drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "connected.ico"); });
                while (myConnected)
                {
                    //create string builder to hold request
                    System.Text.StringBuilder requestString = new StringBuilder();
                    byte[] readBuffer = new byte[8192];
                    //create server to request
                    HttpWebRequest serverRequest = (HttpWebRequest)WebRequest.Create(myXMLSettings.DRASANIA_DATABASE_HOST + "drasania.php?a=2&b=" + myClientDetails);
                    //get request
                    HttpWebResponse serverResponse = (HttpWebResponse)serverRequest.GetResponse();
                    if (serverResponse.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        //read response
                        Stream responseStream = serverResponse.GetResponseStream();
                        string responseString = null;
                        int bytesRead = 0;
                        do
                        {
                            // The body is read in 8192-byte chunks, each decoded as ASCII and
                            // appended, until Read returns 0 at the end of the stream.
                            bytesRead = responseStream.Read(readBuffer, 0, readBuffer.Length);
                            if (bytesRead != 0)
                            {
                                responseString = Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
                                requestString.Append(responseString);
                            }
                        } while (bytesRead > 0);
                        serverResponse.Close();
                        //decode client.list
                        myClientList.fillList(requestString.ToString());
                        sendBroadcast();
                        // onReceive clears myReceiveRunning when it fails, so listening is
                        // re-armed within one poll interval.
                        if (!myReceiveRunning) {
                            myReceiveWorkerRun();
                        }
                        // Example: 12 clients, 5 of them active, and 2 known games give "Players:
                        // 12(5) Games: 2".
                        onFormThread(delegate { drasaNiaTray.Text = "Players: " + myClientList.Count + "(" + myClientList.getActiveUsers() + ") Games: " + myServerList.Count; });

                        Thread.Sleep(myXMLSettings.DRASANIA_USER_UPDATERATE);
                    }
                    else
                    {
                        serverResponse.Close();
                        onFormThread(delegate {
                            drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "disconnected.ico");
                            drasaNiaTray.Text = "Disconnected!";
                        });
                        myConnected = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                debug("databaseWorkerRun()-" +e.Message);
            }
        }
        /// <summary>
        /// Binds a raw UDP socket to the internal address and user port, and through
        /// IOControlCode.ReceiveAll it receives every IP packet the adapter sees, not only those
        /// for this socket; this is how the game's own LAN traffic is observed. The first
        /// BeginReceive hands onReceive a drasaNiaMessage holding both sockets and the buffer, and
        /// onReceive keeps the chain going.
        /// </summary>
        private void myReceiveWorkerRun()
        {
            try
            {
                // Set before any socket work. If setup then throws, the flag stays true, so
                // databaseWorkerRun will not try to arm the chain again.
                myReceiveRunning = true;
                Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                Socket receiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Udp);
                receiveSocket.ReceiveBufferSize = myXMLSettings.DRASANIA_USER_BUFFERSIZE;
                receiveSocket.Bind(new IPEndPoint(myInternalAddress, myUserPortHost));                                
                receiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AcceptConnection, true);
                byte[] InByte = new byte[4] { 1, 0, 0, 0 };
                byte[] OutByte = new byte[4] { 1, 0, 0, 0 };
                receiveSocket.IOControl(IOControlCode.ReceiveAll, InByte, OutByte);
                //create drasaNiaMessage to pass information to the recieveworker          
                drasaNiaMessage myNetMessage = new drasaNiaMessage(sendSocket, receiveSocket, myXMLSettings.DRASANIA_USER_BUFFERSIZE, new IPEndPoint(myInternalAddress, myXMLSettings.DRASANIA_USER_PORT));
                receiveSocket.BeginReceive(myNetMessage.myBuffer, 0, myNetMessage.myBuffer.Length, SocketFlags.None, new AsyncCallback(onReceive), myNetMessage);
            }
            catch (System.Exception e)
            {
                debug("myReceiveWorkerRun:" + e.Message);
            }
           
        }

        /// <summary>
        /// Each completed receive is classified by its decoded headers. CNC packets with a nonzero
        /// packet number are game data, split into those sent from this machine and those addressed
        /// to it; packet number 0 is handled as a reply. Unless myReceiveRunning was cleared, the
        /// buffer is reset and another receive started whatever the packet was. An exception stops
        /// the chain and clears the flag.
        /// </summary>
        private void onReceive(IAsyncResult ar) {
            try
            {
                //get message from async result
                drasaNiaMessage myAsyncMessage = (drasaNiaMessage)ar.AsyncState;
                //stop receiving data
                myAsyncMessage.myRecievingSocket.EndReceive(ar);

                if (myReceiveRunning)
                {
                    if (methods.isCnCPacket(myAsyncMessage.myBuffer))
                    {
                        receiving();
                        cncNetcodec.packets.decode.rawCncPacket recvPacket = new rawCncPacket(myAsyncMessage.myBuffer);
                        if (recvPacket.CNCpacketNumber != 0)
                        {
                            //***************************SENDER************************//
                            if (recvPacket.IPSrcAddr.Equals(myInternalAdressInt))
                            {
                                
                                if (recvPacket.IPDestAddr.Equals(-1))
                                {
                                    switch (recvPacket.dataType) { 
                                        // Host, connection-error, loading and load-complete
                                        // broadcasts are seen but not forwarded.
                                        case 0x01://GAME_HOST
                                        case 0x08://GAME_CONNECTION_ERROR
                                        case 0x09://GAME_LOADING
                                        case 0x0A://GAME_LOAD_COMPLETE

                                            break;
                                        // Announce and options broadcasts are copied unicast to
                                        // every listed client, each through a fresh socket closed
                                        // after sending. The packet is cut to the UDP length taken
                                        // from the header through methods.htnus, and ToArray lets
                                        // the poll thread refill the list meanwhile.
                                        case 0x00://GAME_ANNOUNCE
                                            //repeat packet
                                            cncData myAnnouncePacket = new cncData(myAsyncMessage.myBuffer, methods.htnus(recvPacket.UDPLength));
                                            foreach (drasaNiaClient currClient in myClientList.ToArray())
                                            {
                                                Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                                sendSocket.SendTo(myAnnouncePacket.packetData, currClient.myIPEndPoint);
                                                sendSocket.Close();
                                            }
                                            break;
                                        case 0x02://GAME_OPTIONS
                                            cncData myOptionsPacket = new cncData(myAsyncMessage.myBuffer, methods.htnus(recvPacket.UDPLength));
                                            foreach (drasaNiaClient currClient in myClientList.ToArray())
                                            {
                                                Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                                                sendSocket.SendTo(myOptionsPacket.packetData, currClient.myIPEndPoint);
                                                sendSocket.Close();
                                            }


                                            break;
                                    }

                                }else{
                                    switch (recvPacket.dataType)
                                    {
                                        case 0x01://GAME_HOST
                                            // The host name is the text before the first '<'.
                                            // addServer returns true only for a name not yet
                                            // listed, which raises the balloon; a repeat resets
                                            // the existing entry instead.
                                            string serverName = recvPacket.dataSender.Split('<')[0].Trim();
                                            if (myServerList.addServer(serverName))
                                            {
                                                string country = getCountryOfIP(recvPacket.IPSrcAddr);
                                                alert("Game Hosted!", country + serverName + " has hosted a game");
                                            }
                                            else
                                            {
                                                myServerList.getServer(serverName).reset();
                                            }
                                            break;
                                        case 0x02:
                                            //new game joined..
                                            if (recvPacket.IPSrcAddr.Equals(myInternalAdressInt))
                                            {
                                                
                                                // dataSender is read as name<host with NUL padding,
                                                // so Raider<Base1 followed by NULs gives name Raider
                                                // and host Base1. Without a '<', IndexOf returns -1
                                                // and Substring throws, which ends the receive chain
                                                // through the catch.
                                                int separator = recvPacket.dataSender.IndexOf("<");
                                                string name = recvPacket.dataSender.Substring(0, separator);
                                                string host = recvPacket.dataSender.Substring(separator+1, recvPacket.dataSender.Length - separator-1).TrimEnd('\0');
                                                debug(host+" "+name);
                                                // getServer returns null for a host not yet seen,
                                                // and the join is then dropped.
                                                drasaNiaServer server = myServerList.getServer(host);
                                                if(server != null){
                                                    debug("[INFO] user["+name+"] joined game["+host+"]");
                                                    server.addUser(name);
                                                }
                                                
                                            }                                               
                                            break;
                                    }
                                }
                                
                            }//***************************RECIEVER************************//
                            else
                            {
                                // Packets from elsewhere matter only when addressed to this
                                // machine and carrying a host packet, which is handled exactly
                                // like a locally sent one.
                                if (recvPacket.IPDestAddr.Equals(myInternalAdressInt))
                                {
                                    if (!recvPacket.IPDestAddr.Equals(-1))
                                    {
                                        switch (recvPacket.dataType)
                                        {
                                            case 0x01://GAME_HOST
                                                string serverName = recvPacket.dataSender.Split('<')[0].Trim();
                                                if (myServerList.addServer(serverName))
                                                {
                                                    string country = getCountryOfIP(recvPacket.IPSrcAddr);
                                                    alert("Game Hosted!", country + serverName + " has hosted a game");
                                                }
                                                else
                                                {
                                                    myServerList.getServer(serverName).reset();
                                                }
                                                break;
                                        }
                                    }
                                }

                            }

                            

                        }
                        else
                        {

                            //***************************ACK************************//
                            //this packet is a response to our ack
                            if (recvPacket.IPDestAddr.Equals(myInternalAdressInt) && !recvPacket.IPDestAddr.Equals(-1))
                            {
                                // Only data type 0x00 is acted on: the client whose int address
                                // matches the source is marked active, and getActiveUsers counts
                                // these in the tray text. The loop runs under a lock on the list
                                // rather than over a ToArray copy.
                                switch (recvPacket.dataType)
                                
                                {
                                    case 0x00:
                                        lock (myClientList)
                                        {
                                            foreach (drasaNiaClient client in myClientList)
                                            {
                                                if (client.myIPint.Equals(recvPacket.IPSrcAddr))
                                                {
                                                    client.isActive = true;
                                                }
                                            }
                                        }
                                        break;
                                }
                            
                            }
                        
                        }   
                        
                        
                    }
                    // Clears the reused buffer so bytes of a longer earlier packet do not linger
                    // behind a shorter one.
                    myAsyncMessage.resetBuffer();
                    //resume listening
                    myAsyncMessage.myRecievingSocket.BeginReceive(myAsyncMessage.myBuffer, 0, myAsyncMessage.myBuffer.Length, SocketFlags.None, new AsyncCallback(onReceive), myAsyncMessage);
                }
            }
            catch (System.Exception e) {
                debug("OnReceive:" + e.Message);
                myReceiveRunning = false;
            }
        }

        /// <summary>
        /// Sends the packet built by broadCastOne(0) to every listed client. Each goes from a fresh
        /// socket bound to the internal address and configured user port, so it leaves from the
        /// port advertised in myClientDetails, and answers are matched in the ACK branch of
        /// onReceive. A failure for one client skips the rest of the round until the next poll.
        /// </summary>
        private void sendBroadcast()
        {
            try
            {
                byte[] ack = new cncNetcodec.packets.broadCastOne(0).getBytes();
                foreach (drasaNiaClient currClient in myClientList.ToArray())
                {
                    Socket broadcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    broadcastSocket.Ttl = 255;
                    broadcastSocket.Bind(new IPEndPoint(myInternalAddress, myXMLSettings.DRASANIA_USER_PORT));
                    broadcastSocket.SendTo(ack, currClient.myIPEndPoint);
                    broadcastSocket.Close();
                }
            }
            catch (System.Exception e)
            {
                debug("sendPacketToClients()-" + e.Message);
            }
        }

        /// <summary>
        /// Substring match on process names: true at the first process whose name merely contains
        /// the argument.
        /// </summary>
        public Boolean checkGameisRunning(String game)
        {
            foreach (System.Diagnostics.Process o in Process.GetProcesses())
            {
                if (o.ProcessName.Contains(game))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Quotes are stripped because the path is stored wrapped in double quotes, and the game is
        /// started with -lan. Any start failure, including an empty or wrong path, shows the
        /// message pointing at Select CC95 path.
        /// </summary>
        public void launchGame() {
            try
            {                
                Process proc = new Process();
                proc.StartInfo.Arguments = "-lan";
                proc.StartInfo.FileName = myGamePath.Replace("\"", "");
                proc.Start();
            }
            catch (System.Exception e) {
                MessageBox.Show("Invalid C&C95 directory, please specify in -> Select CC95 path");
            }
        }
              
     
        /// <summary>
        /// disconnect runs first so the poll thread and receive chain are stopped before the form
        /// is disposed and the process exits with code 1.
        /// </summary>
        public void closeApplication()
        {   
            disconnect();
            Hide();
            // the tray icon goes first: under Mono it is left to the finalizer otherwise, which hangs or crashes the exit
            drasaNiaTray.Dispose();
            this.Dispose(true);
            System.Environment.Exit(1);            
        }

        //Utils
        public static string getIpFromInt(int i)
        {
            // BitConverter writes the int in machine byte order, which on little-endian machines
            // puts the low byte first: 0x0100007F gives 127.0.0.1.
            IPAddress ip = new IPAddress(BitConverter.GetBytes(i));
            return ip.ToString();
        }        
        /// <summary>
        /// Returns a prefix ready to put before a name, such as "[Canada] ", or an empty string
        /// when geolocation is off or the lookup throws.
        /// </summary>
        public static string getCountryOfIP(int ip)
        {
            try
            {
                if (myUseGeoLocation)
                {
                    return "[" + myCountryLookup.lookupCountryName(getIpFromInt(ip)) + "] ";
                }
                else
                {
                    return "";
                }
            }
            catch (System.Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Returns the trimmed AssemblyConfiguration attribute value, empty if the assembly has
        /// none, and updateClient compares exactly this string with the server's version.txt.
        /// </summary>
        public String getCurrentAssemblyVersion()
        {            
            Assembly assemblyOfApp = Assembly.Load(Assembly.GetExecutingAssembly().FullName);
            String configuration = string.Empty;

            foreach (Attribute attribute in assemblyOfApp.GetCustomAttributes(true))
            {
                if (attribute is AssemblyConfigurationAttribute)
                {
                    configuration = (attribute as AssemblyConfigurationAttribute).Configuration.Trim();
                }
            }

            return configuration;
        }
        /// <summary>
        /// Debug messages appear only as tray balloons and only when DRASANIA_USER_DEBUG is set;
        /// otherwise they are dropped.
        /// </summary>
        public void debug(string s) {
            if (myXMLSettings.DRASANIA_USER_DEBUG)
            {
                alert("Debug", s);
            }            
        }
        /// <summary>
        /// Can be called from the network threads because the balloon is shown through
        /// onFormThread, with a requested display time of 1500 ms.
        /// </summary>
        public void alert(string title, string text) {
            onFormThread(delegate { drasaNiaTray.ShowBalloonTip(1500, title, text, ToolTipIcon.Info); });
        }
        public void receiving() {
            onFormThread(delegate {
                drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "recieving.ico");
                drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "connected.ico");
            });
        }
        // the tray's windows are drawn by the form's own thread: the network threads hand their tray work to it
        private void onFormThread(MethodInvoker work) {
            // Off the form's thread, the work is queued with BeginInvoke and the caller does not
            // wait for it; on the form's thread it runs at once.
            if (InvokeRequired)
                BeginInvoke(work);
            else
                work();
        }
        
        
        
        /// <summary>
        /// Closing the options window ends the whole application, whereas Cancel only hides it.
        /// </summary>
        private void drasaNiaForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            closeApplication();
        }
        /// <summary>
        /// Double-click toggles the connection. The disconnect branch blocks the form's thread for
        /// a second before setting the icon again.
        /// </summary>
        private void drasaNiaTray_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (!myConnected)
            {
                connect();
            }
            else
            {
                disconnect();
                System.Threading.Thread.Sleep(1000);
                drasaNiaTray.Icon = new System.Drawing.Icon(GetType(), "disconnected.ico");
            }
        }                
        /// <summary>
        /// Dispatches on the item's Name. Options has its own Click handler and matches no case
        /// here; Chat, Forums, Forward and How open pages in the default browser.
        /// </summary>
        private void drasaNiaMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            
            ToolStripItem t = e.ClickedItem;
            switch (t.Name) { 
                case "Startup":                
                    break;
                case "Exit":
                    closeApplication();
                    break;
                case "Chat":
                    System.Diagnostics.Process.Start("http://community.example/community/chat/index.php");
                    break;
                case "Forums":
                    System.Diagnostics.Process.Start("http://community.example/community/index.php?board=71.0");
                    break;
                case "Forward":
                    System.Diagnostics.Process.Start("http://updates.example/?page=setup");
                    break; 
                case "How":
                    System.Diagnostics.Process.Start("http://updates.example/?page=setup");
                    break;
                case "Launch":
                    launchGame();
                    break;
                case "Specify":
                    // A chosen folder is stored quoted with the executable name appended, so
                    // D:\Games\CC95 becomes "D:\Games\CC95\C&C95.exe". Cancelling leaves
                    // SelectedPath empty and changes nothing.
                    FolderBrowserDialog dialog = new FolderBrowserDialog();
                    dialog.ShowDialog();
                    if(dialog.SelectedPath != ""){
                        myXMLSettings.DRASANIA_USER_GAMEPATH =  '"'+dialog.SelectedPath+@"\C&C95.exe" +'"';
                        myGamePath = myXMLSettings.DRASANIA_USER_GAMEPATH;
                    }
                    break;
            }
        }

        /// <summary>
        /// Also wired to the tray icon's Click; the Forward item is enabled only while
        /// myPortForwarded is false.
        /// </summary>
        private void drasaNiaMenu_Opened(object sender, EventArgs e)
        {
            ToolStripItem[] forwardBtn = drasaNiaMenu.Items.Find("Forward", true);
            forwardBtn[0].Enabled = (!myPortForwarded);
        }
        /// <summary>
        /// The app starts as a tray icon only: the form is hidden, borderless and left out of the
        /// taskbar until Options_Click reverses this.
        /// </summary>
        private void drasaNiaForm_Load(object sender, EventArgs e)
        {
            FormBorderStyle = FormBorderStyle.None;
            Visible = false;
            this.ShowInTaskbar = false;
            this.Hide();
        }
        /// <summary>
        /// Adds an extended-style bit to the creation parameters of the form's window, on top of
        /// the hiding done in drasaNiaForm_Load.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x80;
                return cp;
            }
        }

        /// <summary>
        /// Returns the whole body of the DRASANIA_USER_EXTERNALIP response as ASCII text. Callers
        /// parse or embed it as is, and any network failure propagates to them.
        /// </summary>
        private String getExternalIp()
        {
            System.Text.StringBuilder requestString = new StringBuilder();
            byte[] readBuffer = new byte[8192];
            //create server to request
            HttpWebRequest serverRequest = (HttpWebRequest)WebRequest.Create(myXMLSettings.DRASANIA_USER_EXTERNALIP);
            //get request
            HttpWebResponse serverResponse = (HttpWebResponse)serverRequest.GetResponse();
            Stream responseStream = serverResponse.GetResponseStream();
            string responseString = null;
            int bytesRead = 0;
            do
            {
                bytesRead = responseStream.Read(readBuffer, 0, readBuffer.Length);
                if (bytesRead != 0)
                {
                    responseString = Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
                    requestString.Append(responseString);
                }
            } while (bytesRead > 0);
            serverResponse.Close();
            return requestString.ToString();
        }

        /// <summary>
        /// Shown is raised only the first time the form is displayed, so the labels keep the
        /// addresses known at that moment. The startup choice shows whether a DrasaNia value exists
        /// under the current user's Run key.
        /// </summary>
        private void drasaNiaForm_Shown(object sender, EventArgs e)
        {
            lblInternalIP.Text = "Internal IP: "+myInternalAddress;
            lblExternalIP.Text = "External IP: " + myExternalAddress;
            lblGatewayIP.Text = "Gateway IP: " + myGatewayAddress;
            tbxPath.Text = myXMLSettings.DRASANIA_USER_GAMEPATH;
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);                    
            
            if (rk.GetValue("DrasaNia") == null)
            {
                radStartupNo.Checked = true;
            }
            else
            {
                radStartupYes.Checked = true;

            }

        }

        /// <summary>
        /// Undoes the hiding from drasaNiaForm_Load to present the options dialog.
        /// </summary>
        private void Options_Click(object sender, EventArgs e)
        {
            Show();
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Visible = true;
            this.ShowInTaskbar = true;
        }

        /// <summary>
        /// Only hides the form: edits stay in the controls and nothing is saved.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// A folder browser opens every time the path box gains focus; a cancelled dialog leaves
        /// the text unchanged.
        /// </summary>
        private void tbxPath_Enter(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.ShowDialog();
            if (dialog.SelectedPath != "")
            {
                tbxPath.Text =dialog.SelectedPath;                
            }
        }

        /// <summary>
        /// tbxPath starts out holding the stored, already-quoted value, so OK without browsing
        /// leaves the path alone; a browsed folder differs and is wrapped and completed as in
        /// Specify. For Yes the Run key value holds the executable path. For No it is deleted with
        /// throwOnMissingValue false, so an absent value is not an error.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {            
            if (!tbxPath.Text.Equals(myXMLSettings.DRASANIA_USER_GAMEPATH))
            {
                myXMLSettings.DRASANIA_USER_GAMEPATH = '"' + tbxPath.Text + @"\C&C95.exe" + '"';
                myGamePath = myXMLSettings.DRASANIA_USER_GAMEPATH;
            }
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);        
            if (this.radStartupYes.Checked)
            {
                
                rk.SetValue("DrasaNia", Application.ExecutablePath);
            }
            else
            {
                rk.DeleteValue("DrasaNia",false);
            }

            Hide();
        }
    }
}
