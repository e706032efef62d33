using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using System.Net;

namespace DrasaNia
{
    public static class methods
    {
        /// <summary>
        /// Computes a hashcode from the bytes 12 to 23 of a packet
        /// </summary>
        /// <param name="b">
        /// A binary <see cref="System.Byte[]"/>
        /// </param>
        /// <returns>
        /// The sum of bytes 12 to 19 plus the product of the sums of bytes 20-21 and 22-23
        /// </returns>
        public static int getHashCode(byte[] b)
        {
            // Byte order does not matter within each sum, so packets differing only in swapped
            // bytes get the same value; b must be at least 24 bytes long.
            int r;
            r = b[12] + b[13] + b[14] + b[15];
            r = r + b[16] + b[17] + b[18] + b[19];
            r += ((b[20] + b[21]) * (b[22] + b[23]));
            return r;
        }

        /// <summary>
        /// <para> Serialises a given object into a byte array, in a raw format
        /// </para>
        /// </summary>
        /// <param name="o">
        /// A object to serialise
        /// </param>
        /// <returns>
        /// A <see cref="System.Byte[]"/>
        /// </returns>
        public static byte[] RawSerializeEx(object o)
        {
            // Marshal.SizeOf needs a type with a defined layout; a reference type without one
            // throws here.
            int rawsize = Marshal.SizeOf(o);
            byte[] rawdata = new byte[rawsize];

            // Pinning keeps the array from moving while StructureToPtr writes through its address;
            // the handle must be freed afterwards or the array stays pinned.
            GCHandle handle = GCHandle.Alloc(rawdata, GCHandleType.Pinned);
            IntPtr buffer = handle.AddrOfPinnedObject();

            Marshal.StructureToPtr(o, buffer, false);

            handle.Free();
            return rawdata;
        }

        /// <summary>
        /// Serialises a given object into a byte array, in a raw format
        /// </summary>
        /// <param name="o">
        /// A object to serialise
        /// </param>
        /// <returns>
        /// A <see cref="System.Byte[]"/>
        /// </returns>
        public static byte[] RawSerialize(object o)
        {
            int rawsize = Marshal.SizeOf(o);
            // Unmanaged memory is not collected, so FreeHGlobal must run; an exception from
            // StructureToPtr or Copy leaves the block allocated.
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(o, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }
        /// <summary>
        /// Converts a byte array to an array of ushorts
        /// </summary>
        /// <param name="b">
        /// A <see cref="System.Byte[]"/>
        /// </param>
        /// <returns>
        /// <array type="System.UInt16"/>
        /// </returns>
        public static ushort[] getUshortArray(byte[] b)
        {
            // Each ushort holds two bytes in machine order, so 4 bytes give 2 values.
            int size = b.Length / 2;
            if (b.Length % 2 != 0)
                size = b.Length / 2 + 1;

            ushort[] us = new ushort[size];
            // BlockCopy counts in bytes, so b.Length bytes fill the first b.Length / 2 values plus
            // half of the next one when the length is odd.
            Buffer.BlockCopy(b, 0, us, 0, b.Length);
            return us;
        }

        /// <summary>
        /// Converts a ipv4 address value from string to int
        /// </summary>
        /// <param name="a">
        /// A <see cref="System.String"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        public static int IPAddressToInt(string a)
        {
            IPAddress ip = IPAddress.Parse(a);
            byte[] c = ip.GetAddressBytes();
            return BitConverter.ToInt32(c, 0);
        }

        /// <summary>
        /// <para>Gets the local ip address of the active network interface. </para>
        /// </summary>
        /// <returns>
        /// A <see cref="IPAddress"/>
        /// </returns>
        public static IPAddress getInternalIp()
        {
            ManagementClass configuredConnections = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection adapters = configuredConnections.GetInstances();
            IPAddress address;
            foreach (ManagementObject adapter in adapters)
            {
                if ((bool)adapter["IPEnabled"])
                {
                    string[] ips = (string[])adapter["IPAddress"];
                    // When the first address starts with "5" the second is used, if there is one.
                    if (ips[0].StartsWith("5") && ips.Length > 1)
                        address = IPAddress.Parse(ips[1]);
                    else
                        address = IPAddress.Parse(ips[0]);
                    // Only an IPv4, non-loopback address on an adapter with a default gateway is
                    // returned; otherwise IPAddress.None.
                    if (adapter["DefaultIPGateway"] != null && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    {
                        return address;
                    }
                }
                adapter.Dispose();
            }
            return IPAddress.None;
        }

        public static ushort htnus(ushort us)
        {
            // Reversing the machine-order bytes swaps order only on little-endian hardware, e.g.
            // 0x1234 becomes 0x3412.
            byte[] arr = BitConverter.GetBytes(us);
            Array.Reverse(arr);
            return BitConverter.ToUInt16(arr, 0);
        }
        public static uint HostToNetworkUInt32(uint ui)
        {
            byte[] arr = BitConverter.GetBytes(ui);
            Array.Reverse(arr);
            return BitConverter.ToUInt32(arr, 0);
        }
        public static byte[] getChatMessage(int dst, short port, string sender, string message)
        {
            cncNetcodec.packets.encode.chat ch = new cncNetcodec.packets.encode.chat(dst, port, sender, message);
            return RawSerialize(ch);
        }
        /// <summary>
        /// Computes a UDP checksum for a given UDP datagram
        /// </summary>
        /// <param name="udpLength">
        /// A <see cref="System.UInt16"/>
        /// </param>
        /// <param name="src">
        /// A <see cref="System.Byte"/>
        /// </param>
        /// <param name="dst">
        /// A <see cref="System.Byte"/>
        /// </param>
        /// <param name="buffer">
        /// A <see cref="System.Byte"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.UInt16"/>
        /// </returns>
        public static ushort udpChecksum(ushort udpLength, byte[] src, byte[] dst, byte[] buffer)
        {
            //assumes buffer contains a complete udp packet
            ushort proto_udp = 17; // assigned numbers RFC 1700
            /// The checksum field is the 16 bit one's complement of the one's complement sum of a pseudo header of information from the IP header, the UDP header, and the data, padded as needed with
            /// zero octets at the end to make a multiple of two octets.
            ushort terminator = 0x0//needed for if the buffer has an odd number of bytes
;
            // An odd length gets one zero pad byte written into buffer at index udpLength, so
            // buffer must be at least udpLength + 1 long; the caller's array is changed.
            if (udpLength % 2 != 0)
            {
                terminator = 1;
                buffer[udpLength] = 0x0;
            }
            ushort c;
            uint sum = 0;
            // Words are read big-endian, high byte first, as the checksum defines them; with
            // terminator set the last word is the final data byte followed by the zero pad, e.g.
            // length 9 reads bytes 0 to 9.
            for (int i = 0; i < udpLength + terminator; i += 2)
            {
                c = (ushort)((buffer[i] << 8 & 0xff00) + (buffer[i + 1] & 0xff));
                sum += c;
            }
            for (int i = 0; i < (4) // the length of the src (1 byte x 4 bytes)
            ; i += 2)
            {
                c = (ushort)((src[i] << 8 & 0xff00) + (src[i + 1] & 0xff));
                sum += c;
            }
            for (int i = 0; i < (4) // the length of the destination 1 byte * 4 (ivp4)
            ; i += 2)// for ipv4
            {
                c = (ushort)((dst[i] << 8 & 0xff00) + (dst[i + 1] & 0xff));
                sum += c;
            }
            // The pseudo header adds source, destination, protocol and UDP length; the length is
            // counted once here, so any length field inside buffer is summed as well.
            sum = sum + proto_udp + udpLength;
            // End-around carry folds the upper half back in until the sum fits 16 bits, e.g.
            // 0x1FFFE becomes 0xFFFF.
            while ((sum >> 16) != 0)
            {
                sum = (sum & 0xFFFF) + (sum >> 16);
            }
            // Only the low 16 bits of the complement are kept by the cast.
            sum = ~sum;
            return (ushort)sum;
        }

        /// <summary>
        /// Returns true if a given packet is of the CnC packet class
        /// </summary>
        /// <param name="b">
        /// A <see cref="System.Byte"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>
        /// </returns>
        public static bool isCnCPacket(byte[] b)
        {
            // Bytes 29 and 30 hold 0x34 then 0x12; b must be at least 31 bytes long.
            if (b[29].Equals(0x34) && b[30].Equals(0x12))
                return true;
            return false;
        }

        //Returns if a given packet is a broadcast
        public static bool isBroadcast(byte[] b)
        {
            // b must be at least 50 bytes long, since byte 49 is read.
            if (isCnCPacket(b) && b[31].Equals(0x01) && b[49].Equals(0x00))
                return true;
            return false;
        }
    }
}
