/*
 * Builds and parses the fixed-layout datagrams of a multiplayer game lobby protocol, plus one
 * NAT-PMP request. The packet base class appends values to a growing byte array with BitConverter,
 * and reads them back through a BinaryReader that each parsing subclass creates over packetData
 * before its first get call. The decode structs read fields at fixed offsets from a raw buffer,
 * most of them past a 28-byte prefix, which is the length of the IP plus UDP header that
 * rawCncPacket reads. The encode structs are sequential, one-byte-packed layouts, most with an
 * explicit Size, so their marshaled images have fixed lengths. Most begin with the same 20-byte
 * header: a direction constant, a number, a source, a destination, a port and INFO_END.
 */
using System;
using System.Text;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;

namespace DrasaNia
{
	public class cncNetcodec
	{
		public cncNetcodec()
		{

		}
		
		#region packets

		/// <summary>
		/// Groups the protocol constants, the length-prefixed string pair, the packet builder and
		/// reader, and the nested decode and encode families.
		/// </summary>
		public class packets
		{
			public packets()
			{
				
			}
			
			/// <summary>
			/// Values written as the first int of a header. The three differ only in the top hex
			/// digit: 0x0123401 for servers, 0x1123401 for clients, 0x2123401 for replies.
			/// </summary>
			public static readonly int CLIENT_PACKET = 0x1123401;
			public static readonly int SERVER_PACKET = 0x123401;
			public static readonly int REPLY_PACKET = 0x2123401;
			/// <summary>
			/// Follows the port field in every 20-byte header built here; on a little-endian host
			/// it becomes the bytes 01 AA.
			/// </summary>
			public static readonly ushort INFO_END = 0xAA01;

			/// <summary>
			/// Result of getString. myLength is the prefix byte as read, so if the stream ended
			/// early, ReadBytes returns fewer bytes and myString is shorter than myLength.
			/// </summary>
			public struct pString
			{
				public byte myLength;
				public string myString;
				public pString(byte l, string s)
				{
					myLength = l;
					myString = s;
				}
			}
			
			/// <summary>
			/// Serves as both writer and reader. The add methods grow packetData, and the get
			/// methods use packetReader, which this class never creates, so get calls need a
			/// subclass constructor that has set up packetStream and packetReader first.
			/// </summary>
			public class packet
			{		
				protected MemoryStream packetStream;
				protected BinaryReader packetReader;
				/// <summary>
				/// Starts empty so that the first addValue call takes the branch that adopts the
				/// incoming array.
				/// </summary>
				protected byte[] packetData = new byte[0];

				
				public packet()
				{
					
				}
				
				/// <summary>
				/// Appends b by allocating a new array of the combined length and copying the old
				/// bytes, then the new ones. For example, a = [1,2] and b = [3,4] give [1,2,3,4],
				/// with i running 2..3 while j runs 0..1. Every call reallocates, so a packet built
				/// byte by byte is copied once per byte.
				/// </summary>
				private void addValue(byte[] b)
				{
					
					byte[] a = packetData;
					packetData = new byte[a.Length + b.Length];

					// When nothing has been added yet, the array of the combined length is
					// discarded and b itself becomes packetData. The packet then shares the
					// caller's array until the next append copies it.
					if (a.Length > 0)
					{
						Array.Copy(a, packetData, a.Length);
						int j = 0;
						for (int i = a.Length; i < packetData.Length; i++)
						{
							packetData[i] = b[j];
							j++;
						}
						
					}
					else
					{
						packetData = b;
					}
				}
				
				/// <summary>
				/// Wraps the byte in a one-element array so it goes through the same append path as
				/// the wider types.
				/// </summary>
				public void addByte(byte b)
				{
					byte[] a = new byte[1];
					a[0] = b;
					addValue(a);
				}
				
				/// <summary>
				/// BitConverter emits host byte order. On a little-endian host, -1 becomes FF FF
				/// and 0x1234 becomes 34 12.
				/// </summary>
				public void addShort(short s)
				{
					addValue(BitConverter.GetBytes(s));
				}
				
				public void addUShort(ushort us)
				{
					addValue(BitConverter.GetBytes(us));
				}

				public void addInt(int i)
				{
					addValue(BitConverter.GetBytes(i));
				}
				
				public void addUInt(uint ui)
				{
					addValue(BitConverter.GetBytes(ui));
				}

				public void addLong(long l)
				{
					addValue(BitConverter.GetBytes(l));
				}
				
				public void addULong(ulong ul)
				{
					addValue(BitConverter.GetBytes(ul));
				}
				
				/// <summary>
				/// Writes a one-byte length and then the ASCII bytes; "abc" becomes 03 61 62 63.
				/// Only strings shorter than 255 characters are written; longer ones add nothing at
				/// all. Encoding.ASCII turns characters outside ASCII into '?', so the length still
				/// matches the byte count.
				/// </summary>
				public void addString(string s)
				{
					if (255 > s.Length)
					{
						this.addByte(Convert.ToByte(s.Length));
						addValue(Encoding.ASCII.GetBytes(s));
					}						
				}
				
				/// <summary>
				/// The byte parameter caps the padding at 255 zeros, and 0 appends nothing.
				/// </summary>
				public void addZeroBytes(byte length)
				{
					for(int i = 0; i < length; i++)
					{
						addByte(0x00);
					}
				}
				
				/// <summary>
				/// Appends each byte through addByte, so an empty array adds nothing and a null
				/// array throws.
				/// </summary>
				public void addBytes(byte[] b)
				{
					for(int i = 0; i < b.Length; i++)
					{
						addByte(b[i]);
					}
				}

				/// <summary>
				/// All get methods advance the same reader. BinaryReader decodes little-endian
				/// regardless of host and throws EndOfStreamException when too few bytes remain.
				/// </summary>
				public byte getByte()
				{
					return packetReader.ReadByte();
				}
				
				public short getShort()
				{
					return packetReader.ReadInt16();
				}
				
				public ushort getUShort()
				{
					return packetReader.ReadUInt16();
				}
				
				public int getInt()
				{
					return packetReader.ReadInt32();
				}
				
				public uint getUInt()
				{
					return packetReader.ReadUInt32();
				}
				
				public long getLong()
				{
					return packetReader.ReadInt64();
				}
				
				public ulong getULong()
				{
					return packetReader.ReadUInt64();
				}
				
				/// <summary>
				/// Mirrors addString: reads one length byte, then that many bytes decoded as ASCII.
				/// </summary>
				public pString getString()
				{
					byte l = this.getByte();
					byte[] bytes = packetReader.ReadBytes(Convert.ToInt32(l));
					string s = Encoding.ASCII.GetString(bytes);
					return new pString(l, s);
				}
				
				/// <summary>
				/// Returns the internal array itself, so changes the caller makes to it also change
				/// this packet.
				/// </summary>
				public byte[] getBytes()
				{
					return packetData;
				}

			}
			
			/// <summary>
			/// Parses a whole captured datagram from byte 0 with the inherited reader. It reads 20
			/// bytes of IP header and 8 of UDP header, then the 20-byte protocol header, so
			/// dataType sits at offset 48. Sender and message are read as length-prefixed strings,
			/// unlike the fixed 12- and 24-byte fields of decode.rawCncPacket. Multi-byte fields
			/// are read little-endian, so values stored in network order come out byte-swapped.
			/// </summary>
			public class rawCncPacketTest : packet
			{
			     public byte IPVerLen;
				 public byte IPTOS;
				 public short IPLength;
				 public short IPID;
				 public short IPOffset; 
				 public byte IPTTL;
				 public byte IPProtocol;
				 public short IPChecksum;
				 public int IPSrcAddr; 
				 public int IPDestAddr;    
				 public ushort UDPsourcePort;
				 public ushort UDPdestPort;
				 public ushort UDPLength;
				 public ushort UDPcheckSum;
				 public int CNCpacketDirection;
				 public int CNCpacketNumber;
				 public int CNCpacketSource;
				 public int CNCpacketDest;
				 public short CNCpacketPort;
				 public short CNCpacketHeaderEnd;
				 public byte dataType;
				 public pString dataSender;
				 public pString dataMessage;
				 public int dataPackOne;
				 public int dataPackTwo;
				 public byte dataPackEnd;

			     /// <summary>
			     /// Stores the caller's array without copying and reads every field in wire order.
			     /// A buffer that runs short makes the constructor throw EndOfStreamException
			     /// partway through.
			     /// </summary>
			     public rawCncPacketTest(byte[] packet)
			     {
			     	packetData = packet;
					packetStream = new MemoryStream(packetData);
					packetReader = new BinaryReader(packetStream);
					IPVerLen = this.getByte();
					IPTOS = this.getByte();
					IPLength = this.getShort(); 
					IPID = this.getShort(); 
					IPOffset = this.getShort(); 
					IPTTL = this.getByte();
					IPProtocol = this.getByte();
					IPChecksum = this.getShort();
					IPSrcAddr = this.getInt();
					IPDestAddr = this.getInt();    
					UDPsourcePort = this.getUShort();
					UDPdestPort = this.getUShort();
					UDPLength = this.getUShort();
					UDPcheckSum = this.getUShort();
					CNCpacketDirection = this.getInt();
					CNCpacketNumber = this.getInt();
					CNCpacketSource = this.getInt();
					CNCpacketDest = this.getInt();
					CNCpacketPort = this.getShort();
					CNCpacketHeaderEnd = this.getShort();
					dataType = this.getByte();
					dataSender = this.getString();
					dataMessage = this.getString();
					dataPackOne = this.getInt();
					dataPackTwo = this.getInt();
					dataPackEnd = this.getByte();
			     }
			}

			/// <summary>
			/// The int constructor writes a client header with source, destination and port all set
			/// to -1, so those 14 bytes are FF. After it come one zero byte and 45 more zeros,
			/// giving 16 + 2 + 2 + 1 + 45 = 66 bytes, the same size as the encode structs.
			/// </summary>
			public class broadCastOne : packet
			{
				public int packetType;
				public int packetNumber;
				public int packetSource;
				public int packetDestination;
				public short packetPort;
				public ushort packetInfoEnd;

				public broadCastOne(int number)
				{
					this.addInt(packets.CLIENT_PACKET);
					this.addInt(number);
					this.addInt(-1);
					this.addInt(-1);
					this.addShort(-1);
					this.addUShort(packets.INFO_END);
					this.addByte(0x00);
					this.addZeroBytes(45);
				
				}
				
				/// <summary>
				/// Reads only the 20-byte header from offset 0 of b, so b must start at the
				/// protocol header and not at the IP header. Any bytes after the header are left
				/// unread.
				/// </summary>
				public broadCastOne(byte[] b)
				{
					packetData = b;
					packetStream = new MemoryStream(packetData);
					packetReader = new BinaryReader(packetStream);
					packetType = this.getInt();
					packetNumber = this.getInt();
					packetSource = this.getInt();
					packetDestination = this.getInt();
					packetPort = this.getShort();
					packetInfoEnd = this.getUShort();				
				}
			}
			
			/// <summary>
			/// The building constructor writes the same 20-byte client header as broadCastOne,
			/// followed by 46 zero bytes, which again gives 66 bytes.
			/// </summary>
			public class broadCastTwo : packet
			{
				public int packetType;
				public int packetNumber;
				public int packetSource;
				public int packetDestination;
				public short packetPort;
				public ushort packetInfoEnd;
				public byte dataId;
				public string dataName;
				
				public broadCastTwo(int number, string serverName)
				{
					this.addInt(packets.CLIENT_PACKET);
					this.addInt(number);
					this.addInt(-1);
					this.addInt(-1);
					this.addShort(-1);
					this.addUShort(packets.INFO_END);
					this.addZeroBytes(46);
					
				}
				
				/// <summary>
				/// Like broadCastOne's parsing constructor, it reads the 20-byte header from the
				/// start of b.
				/// </summary>
				public broadCastTwo(byte[] b)
				{
					packetData = b;
					packetStream = new MemoryStream(packetData);
					packetReader = new BinaryReader(packetStream);
					packetType = this.getInt();
					packetNumber = this.getInt();
					packetSource = this.getInt();
					packetDestination = this.getInt();
					packetPort = this.getShort();
					packetInfoEnd = this.getUShort();		
				}
			}
			
			/// <summary>
			/// Each struct here opens a MemoryStream window of fixed offset and length on the
			/// caller's array. The offset is 28 for the payload-only structs, 0 for rawCncPacket
			/// and 58 for cncDosboxData. MemoryStream throws ArgumentException when offset plus
			/// count exceeds the array length, so every buffer must be at least that long.
			/// </summary>
			public class decode
			{
				public decode()
				{
					
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct rawCncPacket
				{
				     public byte IPVerLen;
					 public byte IPTOS;
					 public short IPLength;
					 public short IPID;
					 public short IPOffset; 
					 public byte IPTTL;
					 public byte IPProtocol;
					 public short IPChecksum;
					 public int IPSrcAddr; 
					 public int IPDestAddr;    
					 public ushort UDPsourcePort;
					 public ushort UDPdestPort;
					 public ushort UDPLength;
					 public ushort UDPcheckSum;
					 public int CNCpacketDirection;
					 public int CNCpacketNumber;
					 public int CNCpacketSource;
					 public int CNCpacketDest;
					 public short CNCpacketPort;
					 public short CNCpacketHeaderEnd;
					 public byte dataType;
					 public byte[] dataSenderBytes;
					 public string dataSender;			 
					 public byte[] dataMessageBytes;
					 public string dataMessage;
					 public int dataPackOne;
					 public int dataPackTwo;
					 public byte dataPackEnd;

				     public rawCncPacket(byte[] packet)
				     {
						// The 94-byte window is exactly the sum of the reads that follow: 28 bytes
						// of IP and UDP header, a 20-byte protocol header, a type byte, 12 + 24
						// bytes of text, 4 + 4, and one end byte.
						MemoryStream rawCncPacketStream = new MemoryStream(packet, 0, 94);
						BinaryReader rawCncPacketReader = new BinaryReader(rawCncPacketStream);
						IPVerLen = rawCncPacketReader.ReadByte();
						IPTOS = rawCncPacketReader.ReadByte();
						IPLength = rawCncPacketReader.ReadInt16(); 
						IPID = rawCncPacketReader.ReadInt16(); 
						IPOffset = rawCncPacketReader.ReadInt16(); 
						IPTTL = rawCncPacketReader.ReadByte();
						IPProtocol = rawCncPacketReader.ReadByte();
						IPChecksum = rawCncPacketReader.ReadInt16();
						IPSrcAddr = rawCncPacketReader.ReadInt32();
						IPDestAddr = rawCncPacketReader.ReadInt32();    
						UDPsourcePort = rawCncPacketReader.ReadUInt16();
						UDPdestPort = rawCncPacketReader.ReadUInt16();
						UDPLength = rawCncPacketReader.ReadUInt16();
						UDPcheckSum = rawCncPacketReader.ReadUInt16();
						CNCpacketDirection = rawCncPacketReader.ReadInt32();
						CNCpacketNumber = rawCncPacketReader.ReadInt32();
						CNCpacketSource = rawCncPacketReader.ReadInt32();
						CNCpacketDest = rawCncPacketReader.ReadInt32();
						CNCpacketPort = rawCncPacketReader.ReadInt16();
						CNCpacketHeaderEnd = rawCncPacketReader.ReadInt16();
						dataType = rawCncPacketReader.ReadByte();
						// Sender and message are fixed-width fields. Encoding.ASCII keeps any NUL
						// padding, so the resulting strings can end in '\0' characters.
						dataSenderBytes = rawCncPacketReader.ReadBytes(12);
						dataMessageBytes = rawCncPacketReader.ReadBytes(24);
						dataSender = System.Text.Encoding.ASCII.GetString(dataSenderBytes);
						dataMessage = System.Text.Encoding.ASCII.GetString(dataMessageBytes);
						dataPackOne = rawCncPacketReader.ReadInt32();
						dataPackTwo = rawCncPacketReader.ReadInt32();
						dataPackEnd = rawCncPacketReader.ReadByte();
				     }			
				}
				
				/// <summary>
				/// Follows the same reading sequence and length-prefixed strings as
				/// packets.rawCncPacketTest, starting at byte 0 of the whole datagram.
				/// </summary>
				public class rawCncPacketTest : packet
				{
				     public byte IPVerLen;
					 public byte IPTOS;
					 public short IPLength;
					 public short IPID;
					 public short IPOffset; 
					 public byte IPTTL;
					 public byte IPProtocol;
					 public short IPChecksum;
					 public int IPSrcAddr; 
					 public int IPDestAddr;    
					 public ushort UDPsourcePort;
					 public ushort UDPdestPort;
					 public ushort UDPLength;
					 public ushort UDPcheckSum;
					 public int CNCpacketDirection;
					 public int CNCpacketNumber;
					 public int CNCpacketSource;
					 public int CNCpacketDest;
					 public short CNCpacketPort;
					 public short CNCpacketHeaderEnd;
					 public byte dataType;
					 public pString dataSender;
					 public pString dataMessage;
					 public int dataPackOne;
					 public int dataPackTwo;
					 public byte dataPackEnd;
	
				     public rawCncPacketTest(byte[] packet)
				     {
				     	packetData = packet;
						packetStream = new MemoryStream(packetData);
						packetReader = new BinaryReader(packetStream);
						IPVerLen = this.getByte();
						IPTOS = this.getByte();
						IPLength = this.getShort(); 
						IPID = this.getShort(); 
						IPOffset = this.getShort(); 
						IPTTL = this.getByte();
						IPProtocol = this.getByte();
						IPChecksum = this.getShort();
						IPSrcAddr = this.getInt();
						IPDestAddr = this.getInt();    
						UDPsourcePort = this.getUShort();
						UDPdestPort = this.getUShort();
						UDPLength = this.getUShort();
						UDPcheckSum = this.getUShort();
						CNCpacketDirection = this.getInt();
						CNCpacketNumber = this.getInt();
						CNCpacketSource = this.getInt();
						CNCpacketDest = this.getInt();
						CNCpacketPort = this.getShort();
						CNCpacketHeaderEnd = this.getShort();
						dataType = this.getByte();
						dataSender = this.getString();
						dataMessage = this.getString();
						dataPackOne = this.getInt();
						dataPackTwo = this.getInt();
						dataPackEnd = this.getByte();
				     }
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct cncData
				{
					public byte[] packetData;							
				
				     /// <summary>
				     /// Copies length - 8 bytes starting at offset 28; with length 74 it takes the
				     /// 66 bytes at offsets 28..93. The ushort is promoted to int, so a length
				     /// below 8 gives a negative count, and the MemoryStream constructor throws
				     /// ArgumentOutOfRangeException.
				     /// </summary>
				     public cncData(byte[] packet, ushort length)
				     {

						MemoryStream cncDataStream = new MemoryStream(packet, 28, length - 8);
						BinaryReader cncDataReader = new BinaryReader(cncDataStream);
						packetData = cncDataReader.ReadBytes(length - 8);
				     }			
				
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct cncDosboxData
				{
					public byte[] packetData;							
				
				     /// <summary>
				     /// Same as cncData but starts at offset 58. A length of 74 reads offsets
				     /// 58..123, so the buffer must hold at least 124 bytes.
				     /// </summary>
				     public cncDosboxData(byte[] packet, short length)
				     {
						MemoryStream cncDosboxDataStream = new MemoryStream(packet, 58, length - 8);
						BinaryReader cncDosboxDataReader = new BinaryReader(cncDosboxDataStream);
						packetData = cncDosboxDataReader.ReadBytes(length - 8);
				     }			
				
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct lobbyPacket
				{
						public int packetDirection;
						public int packetNumber;						
						public int packetSource;			
						public int packetDest;				
						public short packetPort;		
						public long packetDataOne;
						public long packetDataTwo;
						public long packetDataThree;
						public long packetDataFour;
						public long packetDataFive;
						public long packetDataSix;
					
				     /// <summary>
				     /// The 66-byte window is 4 ints, a short and 6 longs (16 + 2 + 48). Because
				     /// there is no INFO_END field here, the two bytes after the port become the
				     /// low bytes of packetDataOne.
				     /// </summary>
				     public lobbyPacket(byte[] packet)
				     {
						MemoryStream lobbyPacketStream = new MemoryStream(packet, 28, 66);
						BinaryReader lobbyPacketReader = new BinaryReader(lobbyPacketStream);
						packetDirection = lobbyPacketReader.ReadInt32();
						packetNumber = lobbyPacketReader.ReadInt32();						
						packetSource = lobbyPacketReader.ReadInt32();			
						packetDest = lobbyPacketReader.ReadInt32();				
						packetPort = lobbyPacketReader.ReadInt16();		
						packetDataOne = lobbyPacketReader.ReadInt64();
						packetDataTwo = lobbyPacketReader.ReadInt64();
						packetDataThree = lobbyPacketReader.ReadInt64();
						packetDataFour = lobbyPacketReader.ReadInt64();
						packetDataFive = lobbyPacketReader.ReadInt64();
						packetDataSix = lobbyPacketReader.ReadInt64();
				     }			
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct broadCastTwo
				{
						public int packetDirection;
						public int packetNumber;						
						public int packetSource;			
						public int packetDest;				
						public short packetPort;	
						public short packetHeaderEnd;
						public byte packetDataId;
						public byte[] packetDataName;
					
				     public broadCastTwo(byte[] packet)
				     {
							// The 32-byte window covers the 20-byte header, the id byte and an
							// 11-byte name field.
							MemoryStream broadCastTwoStream = new MemoryStream(packet, 28, 32);
							BinaryReader broadCastTwoReader = new BinaryReader(broadCastTwoStream);
							packetDirection = broadCastTwoReader.ReadInt32();
							packetNumber = broadCastTwoReader.ReadInt32();						
							packetSource = broadCastTwoReader.ReadInt32();			
							packetDest = broadCastTwoReader.ReadInt32();				
							packetPort = broadCastTwoReader.ReadInt16();	
							packetHeaderEnd = broadCastTwoReader.ReadInt16();	
							packetDataId = broadCastTwoReader.ReadByte();
							packetDataName = broadCastTwoReader.ReadBytes(11);
				     }			
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct joinRequest
				{
					public int packetDirection;
					public int packetNumber;						
					public int packetSource;			
					public int packetDest;				
					public short packetPort;	
					public short packetHeaderEnd;
					public byte packetDataId;
					public byte[] packetDataName;
					public string packetDataNameString;
					public byte packetDataSide, packetDataColour;
					

					public joinRequest(byte[] packet)
					{
						// The 35-byte window is the 32 bytes of broadCastTwo plus one skipped
						// byte, side and colour. This is the same field order that
						// encode.joinRequestReply writes before its Size padding.
						MemoryStream joinRequestStream = new MemoryStream(packet, 28, 35);
						BinaryReader joinRequestReader = new BinaryReader(joinRequestStream);
						packetDirection = joinRequestReader.ReadInt32();
						packetNumber = joinRequestReader.ReadInt32();						
						packetSource = joinRequestReader.ReadInt32();			
						packetDest = joinRequestReader.ReadInt32();				
						packetPort = joinRequestReader.ReadInt16();	
						packetHeaderEnd = joinRequestReader.ReadInt16();	
						packetDataId = joinRequestReader.ReadByte();
						packetDataName = joinRequestReader.ReadBytes(11);
						// The name keeps any NUL padding from the 11-byte field.
						packetDataNameString = System.Text.Encoding.ASCII.GetString(this.packetDataName);
						// Discards the byte between name and side, the position that
						// joinRequestReply fills with dataPadOne, so that side and colour land on
						// the right offsets.
						joinRequestReader.ReadByte();
						packetDataSide = joinRequestReader.ReadByte();
						packetDataColour = joinRequestReader.ReadByte();
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct messagePacket
				{
					public int packetDirection;
					public int packetNumber;						
					public int packetSource;			
					public int packetDest;				
					public short packetPort;	
					public short packetEnd;
					public byte dataType;
					public byte[] dataSenderBytes;
					public string dataSender;			 
					public byte[] dataMessageBytes;
					public string dataMessage;
					public int dataPackOne;
					public int dataPackTwo;
					public byte dataPackEnd;

					public messagePacket(byte[] packet)
					{
						// Reads the same 66-byte payload layout as rawCncPacket does from offset
						// 28: header, type, 12-byte sender, 24-byte message, two ints and an end
						// byte.
						MemoryStream dataStream = new MemoryStream(packet, 28, 66);
						BinaryReader dataReader = new BinaryReader(dataStream);
						packetDirection = dataReader.ReadInt32();
						packetNumber = dataReader.ReadInt32();						
						packetSource = dataReader.ReadInt32();			
						packetDest = dataReader.ReadInt32();				
						packetPort = dataReader.ReadInt16();	
						packetEnd = dataReader.ReadInt16();	
						dataType = dataReader.ReadByte();
						dataSenderBytes = dataReader.ReadBytes(12);
						dataMessageBytes = dataReader.ReadBytes(24);
						dataSender = System.Text.Encoding.ASCII.GetString(dataSenderBytes);
						dataMessage = System.Text.Encoding.ASCII.GetString(dataMessageBytes);
						dataPackOne = dataReader.ReadInt32();
						dataPackTwo = dataReader.ReadInt32();
						dataPackEnd = dataReader.ReadByte();
				     }			
				}		

				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct gamePacket
				{
					public int packetId;
					public int packetNumber;
					public byte dataType;
					public short dataNumber;
					public byte dataInfoOne;
					public short dataLocation;
					public int dataScenario;
					public short dataInfoTwo;
					public byte dataPackEnd;
					
					public gamePacket(byte[] packet)
					{
						// The 21-byte window matches the fields exactly (4 + 4 + 1 + 2 + 1 + 2 + 4
						// + 2 + 1) and the Size of encode.gamePacket.
						MemoryStream dataStream = new MemoryStream(packet, 28, 21);
						BinaryReader dataReader = new BinaryReader(dataStream);
						packetId = dataReader.ReadInt32();
						packetNumber = dataReader.ReadInt32();						
						dataType = dataReader.ReadByte();
						dataNumber = dataReader.ReadInt16();
						dataInfoOne = dataReader.ReadByte();			
						dataLocation = dataReader.ReadInt16();
						dataScenario = dataReader.ReadInt32();
						dataInfoTwo = dataReader.ReadInt16();
						dataPackEnd = dataReader.ReadByte();
					}
				}
			}

			/// <summary>
			/// Outgoing packets. natPmpPacket uses the byte builder. The rest are sequential
			/// one-byte-packed structs, and where Size is set, the marshaled image is that many
			/// bytes even when the fields end sooner.
			/// </summary>
			public class encode
			{
				public encode()
				{
					
				}
				
				public class natPmpPacket : packet
				{
					public byte version;
					public byte opCode;
					public ushort reserved;
					public ushort internalPort;
					public ushort externalPort;
					public uint duration;
					
					/// <summary>
					/// Writes 1 + 1 + 2 + 2 + 2 + 4 = 12 bytes in the NAT-PMP mapping-request
					/// order. BitConverter uses host order, while NAT-PMP fields are big-endian, so
					/// on a little-endian host the multi-byte arguments must already be
					/// byte-swapped.
					/// </summary>
					public natPmpPacket(byte v, byte op, ushort r, ushort iPort, ushort ePort, uint d)
					{
						this.addByte(v);
						this.addByte(op);
						this.addUShort(r);
						this.addUShort(iPort);
						this.addUShort(ePort);
						this.addUInt(d);
					}
					
				}

				/// <summary>
				/// The fields take 20 + 1 + 36 = 57 bytes, and Size stretches the image to 75.
				/// dataId 0x4B follows a client header with source, destination and port all -1.
				/// ByValTStr keeps room for a terminator, so at most 35 characters of text survive
				/// marshaling.
				/// </summary>
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 75)]
				public struct cncChatPacket
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
			        public string data;

					public cncChatPacket(string text)
					{
						packetType = packets.CLIENT_PACKET;
						packetNumber = 0;
						packetSource = -1;
						packetDestination = -1;
						packetPort = -1;
						packetInfoEnd = packets.INFO_END;
						dataId = 0x4B;
						data = text;
					}
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 20)]
				public struct confirmationPacket
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;

					/// <summary>
					/// A 20-byte header-only packet marked REPLY_PACKET. Unlike most structs here,
					/// dst and port are stored exactly as passed, without byte swapping.
					/// </summary>
					public confirmationPacket(int dst, short port, int number)
					{
						packetType = packets.REPLY_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = port;
						packetInfoEnd = packets.INFO_END;
					}
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct broadCastReplyOne
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
			        public string dataName;
					public short dataPadOne;
					public uint dataPadTwo;
					public int dataPadThree;
					public int dataPadFour;
					public int dataPadFive;
					public int dataPadSix;
					public uint dataPadSeven;
					public int dataPadEight;
					public uint dataPadNine;

					/// <summary>
					/// The fields add up to exactly 66 bytes: 20 header + 1 id + 11 name + 2 + 8 ×
					/// 4 pad. The compat flag only changes dataPadOne, from 0x267 to 0x167. The
					/// name holds at most 10 characters after marshaling.
					/// </summary>
					public broadCastReplyOne(int number, int dst, short port, string name, bool compat)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						// HostToNetworkOrder swaps only on little-endian hosts. There, port 1234
						// (0x04D2) is stored as 0xD204, so the marshaled bytes read 04 D2 in
						// network order.
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x01;
						dataName = name;
						if (compat) {
							dataPadOne = 0x167;							
						} else {
							dataPadOne = 0x267;
						}
						dataPadTwo = 0xED000000;
						dataPadThree = 0x07;
						dataPadFour = 0x1A980000;
						dataPadFive = 0x1A680054;
						dataPadSix = 0x1A980054;
						dataPadSeven = 0xEDCC0054;
						dataPadEight = 0x1AA60007;
						dataPadNine = 0xDC780054;
					}
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct broadCastReplyTwo
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
			        public string dataName;
					public byte dataPadOne;
					public byte dataSide;
					public int dataColour;
					public int dataPadThree;
					public int dataPadFour;
					public int dataPadFive;
					public int dataPadSix;
					public uint dataPadSeven;
					public int dataPadEight;
					public uint dataPadNine;

					/// <summary>
					/// The fields total 20 + 1 + 11 + 1 + 1 + 4 + 7 × 4 = 66 bytes, with colour as
					/// a full int at offset 34. This overload takes an explicit source; the next
					/// one fixes the source at 0 and is otherwise identical.
					/// </summary>
					public broadCastReplyTwo(int number, int src, int dst, short port, string name, byte side, int colour)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = src;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x03;
						dataName = name;
						dataPadOne = 0x00;
						dataSide = side;
						dataColour = colour;
						dataPadThree = 0x9C97;
						dataPadFour = 0x1A980000;
						dataPadFive = 0x1A680054;
						dataPadSix = 0x1A980054;
						dataPadSeven = 0xEDCC0054;
						dataPadEight = 0x1AA60007;
						dataPadNine = 0xDC780054;
					}
					
					public broadCastReplyTwo(int number, int dst, short port, string name, byte side, int colour)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x03;
						dataName = name;
						dataPadOne = 0x00;
						dataSide = side;
						dataColour = colour;
						dataPadThree = 0x9C97;
						dataPadFour = 0x1A980000;
						dataPadFive = 0x1A680054;
						dataPadSix = 0x1A980054;
						dataPadSeven = 0xEDCC0054;
						dataPadEight = 0x1AA60007;
						dataPadNine = 0xDC780054;
					}
				}

				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct joinRequestReply
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
					public string dataName;
					public byte dataPadOne;
					public byte dataSide;
					public byte dataColour;

					/// <summary>
					/// Lays out 20 + 1 + 11 + 1 + 1 + 1 = 35 bytes in the same order that
					/// decode.joinRequest reads, and Size pads the image to 66. Colour is a single
					/// byte here, unlike broadCastReplyTwo.
					/// </summary>
					public joinRequestReply(int number, int dst, short port, string name, byte side, byte colour)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x05;
						dataName = name;
						dataPadOne = 0x00;
						dataSide = side;
						dataColour = colour;
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct settings
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					public long dataPadOne;
					public int dataPadTwo;
					public byte gameScenario;
					public int gameCredits;
					public int gameMode;
					public byte gameTechLevel;
					public byte gameUnitCount;
					public int gameUniqueID;
					public byte gameStaticOne;
					public byte gameCtfEnable;
					public byte gameTiberium;
					public short gameSettingsEnd;
					
					/// <summary>
					/// The fields end at byte 53 of the 66-byte image. gameMode collects the flags
					/// as bits: ai 8, crates 4, tiberium 2, bases 1. With bases, tiberium and ai
					/// set, gameMode is 1 | 2 | 8 = 11 and gameTiberium changes from 0x20 to 0x38.
					/// ctf only sets gameCtfEnable to 1. Credits go out in host order; only the
					/// port is swapped.
					/// </summary>
					public settings(int number, int dst, short port, byte scenario, byte units, byte tech, int credits, bool bases, bool tiberium, bool crates, bool ai, bool ctf)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x07;
						dataPadOne = 0x00;
						dataPadTwo = 0x00;
						gameScenario = scenario;
						gameCredits = credits;
						gameMode = 0x00;
						gameTechLevel = tech;
						gameUnitCount = units;
						gameUniqueID = 0x93E;
						gameStaticOne = 0x21;
						gameCtfEnable = 0x00;
						gameTiberium = 0x20;
						gameSettingsEnd = 0x242;
						if (ai) {
							gameMode = gameMode | 8;
						}
						if (crates) {
							gameMode = gameMode | 4;
						}
						if (tiberium) {
							gameMode = gameMode | 2;
							gameTiberium = 0x38;
						}
						if (bases) {
							gameMode = gameMode | 1;
						}
						if(ctf)
						{
							gameCtfEnable = 0x01;
						}
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct gameStart
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					public byte dataPadOne;
					public int dataPadTwo;
					public int dataPadThree;
					public int dataLaunch;

					/// <summary>
					/// Note the parameter order: dst, port, number. The port is stored without
					/// swapping, while playerCount is swapped, so 3 goes out as 00 00 00 03 at
					/// offset 30.
					/// </summary>
					public gameStart(int dst, short port, int number, int playerCount)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = port;
						packetInfoEnd = packets.INFO_END;
						dataId = 0x09;
						dataPadOne = 0x00;
						dataPadTwo = 0x00;
						dataPadThree = 0x00;
						dataLaunch = IPAddress.HostToNetworkOrder(playerCount);
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct chat
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
			        public string dataSender;	
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
			        public string dataMessage;	
					public ushort dataPart;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2)]
			        public string dataEndCodeOne;
					public byte dataIsInLength;
					public int dataEndCodeTwo;
					
					/// <summary>
					/// The fields fill exactly 66 bytes, and this is the one struct that also swaps
					/// the destination to network order. Sender and message marshal to at most 11
					/// and 23 characters. The message needs at least two characters, because
					/// message[0] and message[1] are read unconditionally and a shorter string
					/// throws IndexOutOfRangeException. dataIsInLength is 0x51 for messages longer
					/// than two characters and 0x41 for exactly two. On a little-endian host,
					/// dataPart 0xFACE goes out as CE FA.
					/// </summary>
					public chat(int dst, short port, string sender, string message)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = 0x00;
						packetSource = 0x00;
						packetDestination = IPAddress.HostToNetworkOrder(dst);
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x0A;
						dataSender = sender;
						dataMessage = message;
						dataPart = 0xFACE;
						dataEndCodeOne = new string(new char[] {message[0], message[1]});
						if (message.Length > 2) {
							dataIsInLength = 0x51;
						} else {
							dataIsInLength = 0x41;
						}
						dataEndCodeTwo = 0x4C5;
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 66)]
				public struct inGameKeepAlive
				{
					public int packetType;
					public int packetNumber;
					public int packetSource;
					public int packetDestination;
					public short packetPort;
					public ushort packetInfoEnd;
					public byte dataId;
					
					/// <summary>
					/// A bare 21-byte header plus id 0x0B, padded to 66. This overload sends source
					/// 0; the next one takes the source as an argument.
					/// </summary>
					public inGameKeepAlive(int dst, short port, int number)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = 0x00;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x0B;						
					}
					
					public inGameKeepAlive(int src, int dst, short port, int number)
					{
						packetType = packets.SERVER_PACKET;
						packetNumber = number;
						packetSource = src;
						packetDestination = dst;
						packetPort = IPAddress.HostToNetworkOrder(port);
						packetInfoEnd = packets.INFO_END;
						dataId = 0x0B;						
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1)]
				public struct clientRegistration
				{
					public byte packetId;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
					public string senderName;
					[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
					public string senderPassword;
					public short senderPort;
					
					public clientRegistration(string name, string password, string ip, short port)
					{
						packetId = 0x75;
						senderName = name;
						senderPassword = password;
						senderPort = port;
					}
					
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 21)]
				public struct gamePacket
				{
					public int packetId;
					public int packetNumber;
					public byte dataType;
					public short dataNumber;
					public byte dataInfoOne;
					public short dataLocation;
					public int dataScenario;
					public short dataInfoTwo;
					public byte dataPackEnd;
					
					/// <summary>
					/// The outgoing form of decode.gamePacket: 21 bytes with every value stored
					/// exactly as passed, with no byte swapping.
					/// </summary>
					public gamePacket(int id, int number, byte type, short dNumber, byte infoOne, short location, int scenario, short infoTwo, byte dataEnd)
					{
						packetId = id;
						packetNumber = number;
						dataType = type;
						dataNumber = dNumber;
						dataInfoOne = infoOne;
						dataLocation = location;
						dataScenario = scenario;
						dataInfoTwo = infoTwo;
						dataPackEnd = dataEnd;
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 21)]
				public struct startPosition
				{
					public int packetId;
					public int packetNumber;
					public byte dataType;
					public short dataNumber;
					public byte dataInfoOne;
					public short dataLocation;
					public int dataScenario;
					public short dataInfoTwo;
					public byte dataPackEnd;
					
					/// <summary>
					/// Has the same 21-byte layout as gamePacket; only the values the caller passes
					/// set it apart.
					/// </summary>
					public startPosition(int id, int number, byte type, short dNumber, byte infoOne, short location, int scenario, short infoTwo, byte dataEnd)
					{
						packetId = id;
						packetNumber = number;
						dataType = type;
						dataNumber = dNumber;
						dataInfoOne = infoOne;
						dataLocation = location;
						dataScenario = scenario;
						dataInfoTwo = infoTwo;
						dataPackEnd = dataEnd;
					}
				}
				
				[StructLayout(LayoutKind.Sequential,Pack = 1, Size = 21)]
				public struct positionUpdate
				{
					public int packetId;
					public int packetNumber;
					public byte dataType;
					public short dataNumber;
					public byte dataInfoOne;
					public short dataLocation;
					public int dataScenario;
					public short dataInfoTwo;
					public byte dataPackEnd;
					
					/// <summary>
					/// Again the same 21-byte layout as gamePacket, with every field copied from
					/// the arguments unchanged.
					/// </summary>
					public positionUpdate(int id, int number, byte type, short dNumber, byte infoOne, short location, int scenario, short infoTwo, byte dataEnd)
					{
						packetId = id;
						packetNumber = number;
						dataType = type;
						dataNumber = dNumber;
						dataInfoOne = infoOne;
						dataLocation = location;
						dataScenario = scenario;
						dataInfoTwo = infoTwo;
						dataPackEnd = dataEnd;
					}
				}
}
		}
		#endregion
	}
}
