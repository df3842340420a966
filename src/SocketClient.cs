/*
 * Each instance sends one message: the constructor stores the target and text, then starts a
 * thread that connects, sends the text as UTF-8 with no trailing newline, and closes.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class SocketClient
{
	private string cAddress;
	private int cPort;
	private string cMsg;
	
	public SocketClient(string address, int port, string msg)
	{
		cAddress=address;
		cPort=port;
		cMsg=msg;
		
		Thread threadClient = new Thread (new ThreadStart(Connect));
		threadClient.Start();
	}
	
	void Connect()
	{
		Socket soc = null;
		
		try
		{
			soc= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			IPAddress address = IPAddress.Parse(cAddress);
			IPEndPoint endPoint= new IPEndPoint(address, cPort);
			
			soc.Connect(endPoint);
			
			if (soc.Connected)
			{							
				    //invio il messaggio
				    Byte[] BytesSent= Encoding.UTF8.GetBytes(cMsg);
					if (soc!=null)
						soc.Send(BytesSent);
					
					
					if (soc!=null)
					{
						soc.Close(); 
						soc=null;
					}
			}
			
		}
		catch (SocketException SE)
		{
			// Only socket errors are printed here; a malformed address makes IPAddress.Parse throw
			// past this handler.
			Console.WriteLine(SE.ToString());
		}
	}
}
