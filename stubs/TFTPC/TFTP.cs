// Stand-in for the TFTP client library, which cannot be had here (the registry serves no TFTP package):
// a plain RFC 1350 client on UDP port 69, octet mode, 512-byte blocks, with a time-out and retries.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TFTPC
{
	/// <summary>
	/// Put and Get cast their object argument to Transfer.Options and pass it to Run, which opens a
	/// UDP socket and the local file (read for a put, created for a get), raises OnConnect, runs
	/// Exchange and raises OnDisconnect however Exchange ends. Exchange runs the block-by-block
	/// exchange and returns false after raising OnTransferError on an error packet or after too
	/// many time-outs; Run reports IO and socket exceptions the same way. The events are static, so
	/// every handler hears the transfers of every instance.
	/// </summary>
	public class Transfer
	{
		public enum Type
		{
			GET,
			PUT
		}

		public class Options
		{
			public string Host;
			public string LocalFilename;
			public string RemoteFilename;
			public Type Action = Type.PUT;
		}
	}

	public class TFTP
	{
		private const int PORT = 69;
		private const int BLOCKSIZE = 512;
		private const int TIMEOUT = 1000;
		private const int RETRIES = 5;
		private const int OPCODE_RRQ = 1;
		private const int OPCODE_WRQ = 2;
		private const int OPCODE_DATA = 3;
		private const int OPCODE_ACK = 4;
		private const int OPCODE_ERROR = 5;

		public delegate void OnConnectDelegate();
		public delegate void OnTransferDelegate(long BytesTransmitted, long BytesTotal);
		public delegate void OnTransferErrorDelegate(Int16 ErrorCode, string ErrorMessage);
		public delegate void OnTransferFinishDelegate();
		public delegate void OnDisconnectDelegate();

		public static event OnConnectDelegate OnConnect;
		public static event OnTransferDelegate OnTransfer;
		public static event OnTransferErrorDelegate OnTransferError;
		public static event OnTransferFinishDelegate OnTransferFinish;
		public static event OnDisconnectDelegate OnDisconnect;

		//------------------------------------------------------------------------------
		public bool Put(object Options)
		{
			return Run((Transfer.Options)Options, true);
		}

		//------------------------------------------------------------------------------
		public bool Get(object Options)
		{
			return Run((Transfer.Options)Options, false);
		}

		//------------------------------------------------------------------------------
		private bool Run(Transfer.Options options, bool put)
		{
			try
			{
				using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
				using (FileStream file = put ? File.OpenRead(options.LocalFilename) : File.Create(options.LocalFilename))
				{
					socket.ReceiveTimeout = TIMEOUT;
					OnConnect?.Invoke();
					try
					{
						return Exchange(socket, file, options, put);
					}
					finally
					{
						OnDisconnect?.Invoke();
					}
				}
			}
			catch (Exception exception) when (exception is IOException || exception is SocketException)
			{
				OnTransferError?.Invoke(0, exception.Message);
				return false;
			}
		}

		//------------------------------------------------------------------------------
		private bool Exchange(Socket socket, FileStream file, Transfer.Options options, bool put)
		{
			// The request goes to port 69; the server answers from a port of its own, which then
			// carries the whole transfer.
			EndPoint server = new IPEndPoint(IPAddress.Parse(options.Host), PORT);
			byte[] mode = Encoding.ASCII.GetBytes(options.RemoteFilename + "\0octet\0");
			byte[] packet = Packet(put ? OPCODE_WRQ : OPCODE_RRQ, -1, mode, mode.Length);
			byte[] buffer = new byte[4 + BLOCKSIZE];
			long total = put ? file.Length : 0;
			long transmitted = 0;
			int block = 0;
			bool last = false;
			bool answered = false;
			int tries = 0;
			socket.SendTo(packet, server);
			while (true)
			{
				EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
				int length;
				try
				{
					length = socket.ReceiveFrom(buffer, ref sender);
				}
				catch (SocketException exception) when (exception.SocketErrorCode == SocketError.TimedOut)
				{
					if (++tries > RETRIES)
					{
						OnTransferError?.Invoke(0, "Timed out");
						return false;
					}
					socket.SendTo(packet, server);
					continue;
				}
				IPEndPoint from = (IPEndPoint)sender;
				if (length < 4 || !from.Address.Equals(((IPEndPoint)server).Address) || (answered && !from.Equals(server)))
				{
					continue;
				}
				int opcode = (buffer[0] << 8) | buffer[1];
				int number = (buffer[2] << 8) | buffer[3];
				if (opcode == OPCODE_ERROR)
				{
					OnTransferError?.Invoke((Int16)number, Encoding.ASCII.GetString(buffer, 4, length - 4).TrimEnd('\0'));
					return false;
				}
				if (put && opcode == OPCODE_ACK && number == (block & 0xFFFF))
				{
					if (last)
					{
						break;
					}
					byte[] data = new byte[BLOCKSIZE];
					int read = file.Read(data, 0, BLOCKSIZE);
					last = read < BLOCKSIZE;
					packet = Packet(OPCODE_DATA, ++block, data, read);
					transmitted += read;
				}
				else if (!put && opcode == OPCODE_DATA && number == ((block + 1) & 0xFFFF))
				{
					file.Write(buffer, 4, length - 4);
					last = length - 4 < BLOCKSIZE;
					packet = Packet(OPCODE_ACK, ++block, buffer, 0);
					transmitted += length - 4;
				}
				else
				{
					// A repeated or stray packet: wait for the expected one.
					continue;
				}
				answered = true;
				server = from;
				tries = 0;
				socket.SendTo(packet, server);
				OnTransfer?.Invoke(transmitted, total);
				if (!put && last)
				{
					break;
				}
			}
			OnTransferFinish?.Invoke();
			return true;
		}

		//------------------------------------------------------------------------------
		private static byte[] Packet(int Opcode, int Number, byte[] Payload, int Length)
		{
			// A request carries no block number; data and acknowledgements do.
			int header = Number < 0 ? 2 : 4;
			byte[] packet = new byte[header + Length];
			packet[0] = (byte)(Opcode >> 8);
			packet[1] = (byte)Opcode;
			if (Number >= 0)
			{
				packet[2] = (byte)(Number >> 8);
				packet[3] = (byte)Number;
			}
			Array.Copy(Payload, 0, packet, header, Length);
			return packet;
		}
	}
}
