/*
 * Checks the packet codec against fixed byte layouts: building and reading 66-byte game packets,
 * the NAT-PMP request, chat messages, the UDP checksum and the byte-order helpers. rawGamePacket
 * builds a whole received datagram by hand, so the decoders and the packet tests see what a raw
 * socket would deliver. ProgramTests reuses rawGamePacket to send real traffic. The assembly
 * attribute makes every test class in this assembly run one after another rather than in parallel.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;
using static DrasaNia.cncNetcodec.packets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrasaNia.Tests
{
    public class CodecTests
    {
        /// <summary>A whole IPv4/UDP datagram as the raw socket reads it, carrying a 66-byte game packet.</summary>
        public static byte[] rawGamePacket(string src, string dst, int number, byte type, string sender)
        {
            // A 20-byte IPv4 header, an 8-byte UDP header and a 66-byte payload make 94 bytes.
            byte[] b = new byte[94];
            // Version 4 with a header length of 5 words, that is 20 bytes, so the UDP header
            // starts at byte 20.
            b[0] = 0x45;
            // Protocol 17 is UDP.
            b[9] = 17;
            IPAddress.Parse(src).GetAddressBytes().CopyTo(b, 12);
            IPAddress.Parse(dst).GetAddressBytes().CopyTo(b, 16);
            // The UDP length field is at 20 + 4. htnus swaps 74, so on a little-endian host
            // BitConverter writes it as 00 4A, big-endian as on the wire.
            BitConverter.GetBytes(methods.htnus(74)).CopyTo(b, 24);
            // The payload starts at 28. The packet type is at payload offset 0, the number at 4,
            // the data type at 20 and the sender from 21, the same offsets the chat test reads.
            BitConverter.GetBytes(CLIENT_PACKET).CopyTo(b, 28);
            BitConverter.GetBytes(number).CopyTo(b, 32);
            b[48] = type;
            Encoding.ASCII.GetBytes(sender).CopyTo(b, 49);
            return b;
        }

        [Fact]
        public void BroadCastOne_encodes_a_66_byte_ping_that_decodes_back()
        {
            byte[] ping = new broadCastOne(7).getBytes();
            Assert.Equal(66, ping.Length);
            Assert.Equal(new byte[] { 0x01, 0x34, 0x12, 0x01 }, ping.Take(4));
            broadCastOne read = new broadCastOne(ping);
            Assert.Equal(CLIENT_PACKET, read.packetType);
            Assert.Equal(7, read.packetNumber);
            Assert.Equal(-1, read.packetDestination);
            Assert.Equal(-1, read.packetPort);
            Assert.Equal(INFO_END, read.packetInfoEnd);
            broadCastTwo two = new broadCastTwo(new broadCastTwo(3, "game").getBytes());
            Assert.Equal(66, two.getBytes().Length);
            Assert.Equal(3, two.packetNumber);
        }

        [Fact]
        public void NatPmpPacket_writes_its_fields_in_order()
        {
            byte[] b = new encode.natPmpPacket(0, 1, 0, 0x1F76, 0x1F76, 3600).getBytes();
            // Fields go out in host order with no byte swap. Port 0x1F76 (8054) becomes 76 1F,
            // lifetime 3600 = 0x0E10 becomes 10 0E 00 00, and the reserved field takes two bytes.
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0x76, 0x1F, 0x76, 0x1F, 0x10, 0x0E, 0, 0 }, b);
        }

        [Fact]
        public void ChatMessage_marks_short_and_long_messages_and_needs_two_characters()
        {
            byte[] longer = methods.getChatMessage(0x0100007F, 8054, "alice", "hello");
            Assert.Equal(66, longer.Length);
            // Byte 20 holds 0x0A in the data-type position rawGamePacket uses, the sender starts
            // at 21 and the message text starts at 33.
            Assert.Equal(0x0A, longer[20]);
            Assert.Equal("alice", Encoding.ASCII.GetString(longer, 21, 5));
            Assert.Equal("hello", Encoding.ASCII.GetString(longer, 33, 5));
            // The address integer comes out byte-reversed: 0x0100007F is written as 01 00 00 7F,
            // not as BitConverter's 7F 00 00 01.
            Assert.Equal(new byte[] { 1, 0, 0, 0x7F }, new ArraySegment<byte>(longer, 12, 4));
            // Byte 61 depends on the message: 0x51 for five characters and 0x41 for two, while a
            // one-character message throws.
            Assert.Equal(0x51, longer[61]);
            Assert.Equal(0x41, methods.getChatMessage(1, 8054, "a", "hi")[61]);
            Assert.Throws<IndexOutOfRangeException>(() => methods.getChatMessage(1, 8054, "a", "h"));
        }

        [Fact]
        public void RawSerialize_and_RawSerializeEx_give_the_same_bytes()
        {
            encode.confirmationPacket p = new encode.confirmationPacket(5, 0x1234, 9);
            byte[] b = methods.RawSerialize(p);
            Assert.Equal(20, b.Length);
            // Both serializers give the same 20 bytes, and the first four hold REPLY_PACKET as a
            // little-endian int.
            Assert.Equal(b, methods.RawSerializeEx(p));
            Assert.Equal(REPLY_PACKET, BitConverter.ToInt32(b, 0));
        }

        [Fact]
        public void UdpChecksum_of_a_datagram_with_its_checksum_in_place_is_zero()
        {
            byte[] src = { 10, 0, 0, 1 }, dst = { 10, 0, 0, 2 };
            foreach (ushort length in new ushort[] { 12, 13 })
            {
                // The buffer is one byte longer than length and that byte stays zero, so the odd
                // length 13 still has a zero byte after the data.
                byte[] udp = new byte[length + 1];
                udp[0] = 0x1F; udp[1] = 0x76; udp[2] = 0x1F; udp[3] = 0x76;
                // The UDP length goes big-endian into bytes 4 and 5, and the checksum field at 6
                // and 7 is still zero while the first sum is taken.
                udp[4] = 0; udp[5] = (byte)length;
                for (int i = 8; i < length; i++) udp[i] = (byte)(i * 37);
                ushort sum = methods.udpChecksum(length, src, dst, udp);
                // The sum is stored big-endian. Recomputing over a datagram that already holds its
                // ones'-complement checksum must then give 0.
                udp[6] = (byte)(sum >> 8); udp[7] = (byte)sum;
                Assert.Equal(0, methods.udpChecksum(length, src, dst, udp));
            }
        }

        [Fact]
        public void Packet_class_tests_read_the_game_header()
        {
            byte[] b = rawGamePacket("10.0.0.2", "255.255.255.255", 1, 0x00, "");
            Assert.True(methods.isCnCPacket(b));
            Assert.True(methods.isBroadcast(b));
            // A first sender character at byte 49 is enough to make it no longer a broadcast.
            b[49] = (byte)'b';
            Assert.False(methods.isBroadcast(b));
            // Clearing the second byte of CLIENT_PACKET makes the packet unrecognised, and
            // isBroadcast then fails too, so it depends on the same header check.
            b[29] = 0;
            Assert.False(methods.isCnCPacket(b));
            Assert.False(methods.isBroadcast(b));
        }

        [Fact]
        public void Byte_order_and_address_helpers()
        {
            Assert.Equal((ushort)0x3412, methods.htnus(0x1234));
            Assert.Equal(0x78563412u, methods.HostToNetworkUInt32(0x12345678));
            Assert.Equal(0x0200000A, methods.IPAddressToInt("10.0.0.2"));
            Assert.Equal("10.0.0.2", drasaNiaForm.getIpFromInt(methods.IPAddressToInt("10.0.0.2")));
            byte[] b = new byte[24];
            for (int i = 12; i < 24; i++) b[i] = 1;
            // getHashCode of 24 bytes with bytes 12 to 23 set to 1 gives 12.
            Assert.Equal(8 + 2 * 2, methods.getHashCode(b));
            // Bytes pair little-endian into ushorts, and an odd last byte becomes the low byte of
            // a final ushort whose high byte is zero.
            Assert.Equal(new ushort[] { 0x0201, 0x0403 }, methods.getUshortArray(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new ushort[] { 0x0201, 0x0403, 0x0005 }, methods.getUshortArray(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void RawCncPacket_and_cncData_decode_a_received_datagram()
        {
            byte[] b = rawGamePacket("10.0.0.2", "10.0.0.1", 4, 0x01, "alice<x");
            decode.rawCncPacket p = new decode.rawCncPacket(b);
            Assert.Equal(methods.IPAddressToInt("10.0.0.2"), p.IPSrcAddr);
            Assert.Equal(methods.IPAddressToInt("10.0.0.1"), p.IPDestAddr);
            Assert.Equal(4, p.CNCpacketNumber);
            Assert.Equal(0x01, p.dataType);
            Assert.StartsWith("alice<x", p.dataSender);
            // UDPLength is stored big-endian, so htnus gives back 74, and cncData then takes the
            // 66 bytes from offset 28, after both headers.
            decode.cncData data = new decode.cncData(b, methods.htnus(p.UDPLength));
            Assert.Equal(66, data.packetData.Length);
            Assert.Equal(new ArraySegment<byte>(b, 28, 66), data.packetData);
            // A 60-byte buffer is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new decode.rawCncPacket(new byte[60]));
        }
    }
}
