/*
 * Runs a TCP listener on a background thread and reads one line per connection. The line is split
 * at its first '|' into prefix and body for Bus.GetMsg. Each connection is answered with "200 OK"
 * and closed. The line "app|exit" ends the loop, sends app|exit over the bus and quits the Gtk
 * application.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
namespace OpenAV
{	
	public class SocketServer
	{		
		private string cAddress;
		private int cPort;
		public bool canWork;
		
		public SocketServer(string address, int port)
		{
			canWork = true;
			cAddress=address;
			cPort=port;
			
			Thread threadServer = new Thread (new ThreadStart(StartListen));
			threadServer.Start();
		}
		
		void StartListen()
		{
			IPAddress address = IPAddress.Parse(cAddress);
			TcpListener listener = new TcpListener(address,cPort);
			listener.Start();
			while(canWork)
			{
				try
				{
					Socket soc = listener.AcceptSocket();
					if (soc.Connected)
					{
							Stream s = new NetworkStream(soc);
							StreamWriter sw = new StreamWriter(s);
							StreamReader sr = new StreamReader(s);
							
							string recMsg = sr.ReadLine();
							
							int i=0; bool messageTypeFound = false;
							
							if ((recMsg!=null) && (recMsg.Length>0))
							{
								i=0;								
								// i ends one past the '|', so "RealTime|C:\a" gives prefix
								// Substring(0, 8) = "RealTime" and body from index 9.
								while((!messageTypeFound)&&(i<recMsg.Length))
								{
									if (recMsg[i]=='|')
									{
										messageTypeFound=true;
									}
									i++;
								}
								
								if (messageTypeFound)
								{
									Bus.GetMsg(recMsg.Substring(0, i-1), recMsg.Substring(i));
								}			
								
							}				
							
							if ((recMsg!=null) && (recMsg.CompareTo("app|exit") == 0))
							{
								canWork = false;
								//Invio Messaggio a tutti di chiusura
								Bus.SetMsg("app", "exit");
								Gtk.Application.Quit();
							}
							
							sw.WriteLine("200 OK");
							sw.Flush();
							
						}
						
						//Chiudo il socket
						soc.Close();	    
					
				}
				catch (Exception e)
				{
					// An error on one connection is printed, and the loop goes on to accept the
					// next.
					Console.WriteLine(e.ToString());
				}
			}
		}
	
	}
}
