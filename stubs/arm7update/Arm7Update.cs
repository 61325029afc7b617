// Stand-in for the bootloader update library, which cannot be had here: it sends a firmware
// image to the device's bootloader over TCP and waits for the device to confirm it.
// The stream: the file name and the image's length, each on a line of its own, then the image;
// the device answers "OK" on a line when it has stored the image.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace arm7update
{
	public class Arm7Update
	{
		public const int PORT = 50000;
		private const int CHUNKSIZE = 1024;
		private const int TIMEOUT = 10000;

		public delegate void OnConnectDelegate();
		public delegate void OnDisconnectDelegate();
		public delegate void OnTransferDelegate(long BytesTotal, long BytesTransmitted);
		public delegate void OnErrorDelegate(string Message);

		public static event OnConnectDelegate OnConnect;
		public static event OnDisconnectDelegate OnDisconnect;
		public static event OnTransferDelegate OnTransfer;
		public static event OnErrorDelegate OnError;

		private string ip = "";
		private string filename = "";

		//------------------------------------------------------------------------------
		public void setIP(string IP)
		{
			this.ip = IP;
		}

		//------------------------------------------------------------------------------
		public void setFilename(string Filename)
		{
			this.filename = Filename;
		}

		//------------------------------------------------------------------------------
		public bool startUpdate()
		{
			try
			{
				byte[] image = File.ReadAllBytes(this.filename);
				using (TcpClient client = new TcpClient())
				{
					client.Connect(this.ip, PORT);
					OnConnect?.Invoke();
					try
					{
						NetworkStream stream = client.GetStream();
						stream.ReadTimeout = TIMEOUT;
						byte[] header = Encoding.ASCII.GetBytes(Path.GetFileName(this.filename) + "\n" + image.Length + "\n");
						stream.Write(header, 0, header.Length);
						for (int sent = 0; sent < image.Length; )
						{
							int count = Math.Min(CHUNKSIZE, image.Length - sent);
							stream.Write(image, sent, count);
							sent += count;
							OnTransfer?.Invoke(image.Length, sent);
						}
						string reply = new StreamReader(stream, Encoding.ASCII).ReadLine();
						if (reply != "OK")
						{
							throw new IOException("The device did not confirm the image.");
						}
					}
					finally
					{
						OnDisconnect?.Invoke();
					}
				}
				return true;
			}
			catch (Exception exception) when (exception is IOException || exception is SocketException)
			{
				OnError?.Invoke(exception.Message);
				return false;
			}
		}
	}
}
