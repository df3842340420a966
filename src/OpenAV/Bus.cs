/*
 * Local TCP message bus: construction starts the port 8121 listener, received messages are
 * printed, and SetMsg sends "dst|msg" to port 8122.
 */
using System;
namespace OpenAV
{
	public class Bus
	{
		static SocketServer server;
		public Bus()
		{
			server = new SocketServer("127.0.0.1", 8121);
		} 
		
		public static void GetMsg(string prefix, string msg)
		{				
			Console.WriteLine("Recezione messaggio bus" + prefix + "-" + msg);
		}
		
		public static void SetMsg(string dst, string msg)
		{
				new SocketClient("127.0.0.1", 8122, dst + '|' + msg);
		}

	 
	}
}
