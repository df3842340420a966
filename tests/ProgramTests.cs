/*
 * Runs the built program under mono as a child process in a fresh temp working directory and acts
 * as its outside party. Send talks to the program's bus on 8121, while the test's listener on 8122
 * plays the peer the program connects to. Receive polls that listener, and WaitOutput waits on
 * captured stdout. Each test calls Start first, and Dispose kills the process, stops the listener
 * and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace OpenAV.Tests
{
	// Avvio il programma vero con mono; il test fa da peer su 8122
	public class ProgramTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "openav-" + Guid.NewGuid().ToString("N"));
		readonly TcpListener peer = new TcpListener(IPAddress.Loopback, 8122);
		readonly List<string> output = new List<string>();
		Process program;

		void Start(bool withDrive = true)
		{
			// Path.Combine keeps "C:\" under dir only where it is not a rooted path, giving a
			// folder literally named "C:\".
			Directory.CreateDirectory(withDrive ? Path.Combine(dir, "C:\\") : dir);
			// The listener opens before the program starts, so 8122 is ready when the program
			// connects.
			peer.Start();
			var info = new ProcessStartInfo("mono", "\"" + typeof(Bus).Assembly.Location + "\"") {
				WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
			program = Process.Start(info);
			// The event fires on another thread, hence the lock; null Data marks end of stream.
			program.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			program.BeginOutputReadLine();
		}

		// Invio una riga al bus, aspettando che 8121 accetti, e ritorno la risposta
		static string Send(string line)
		{
			for (int i = 0; ; i++) {
				try {
					using (var client = new TcpClient("127.0.0.1", 8121)) {
						var stream = client.GetStream();
						var writer = new StreamWriter(stream);
						writer.WriteLine(line);
						writer.Flush();
						return new StreamReader(stream).ReadLine();
					}
				} catch (SocketException) when (i < 100) {
					Thread.Sleep(100);
				}
			}
		}

		// Accetto connessioni su 8122 finché una porta il messaggio atteso; ogni secondo ripeto la scrittura
		void Receive(string expected, Action write = null)
		{
			var received = new List<string>();
			for (int i = 0; i < 100; i++) {
				// Runs at i = 0, 10, …, 90, so the write is repeated up to ten times.
				if (write != null && i % 10 == 0)
					write();
				while (peer.Pending()) {
					using (var client = peer.AcceptTcpClient()) {
						// ReadToEnd makes one connection carry exactly one message, ended when the
						// program closes it.
						string msg = new StreamReader(client.GetStream()).ReadToEnd();
						if (msg == expected)
							return;
						received.Add(msg);
					}
				}
				Thread.Sleep(100);
			}
			Assert.Fail("Non ricevuto " + expected + "; ricevuto: " + string.Join(", ", received));
		}

		// Aspetto che il programma abbia stampato almeno count righe
		List<string> WaitOutput(int count)
		{
			// After about 10 s this gives up and returns whatever lines exist, possibly fewer than
			// count.
			for (int i = 0; i < 100 && output.Count < count; i++)
				Thread.Sleep(100);
			lock (output)
				return new List<string>(output);
		}

		[Fact]
		public void BusHandsOnOnlyLinesWithPrefix()
		{
			Start();
			Assert.Equal("200 OK", Send("senza separatore"));
			Assert.Equal("200 OK", Send("Scan|one"));
			// The first line has no "|" and prints nothing, so only "Scan|one" is printed, with
			// "|" turned into "-".
			Assert.Equal(new[] { "Recezione messaggio busScan-one" }, WaitOutput(1));
		}

		[Fact]
		public void WritesUnderDriveAreSentToPeer()
		{
			Start();
			string drive = Path.Combine(dir, "C:\\");
			// Expected text is "RealTime|", the drive folder name, "/", then the relative path.
			Receive("RealTime|C:\\/a.txt", () => File.WriteAllText(Path.Combine(drive, "a.txt"), "a"));
			Directory.CreateDirectory(Path.Combine(drive, "sub"));
			Receive("RealTime|C:\\/sub/b.txt", () => File.WriteAllText(Path.Combine(drive, "sub", "b.txt"), "b"));
			Receive("RealTime|C:\\/perché.txt", () => File.WriteAllText(Path.Combine(drive, "perché.txt"), "c"));
		}

		[Fact]
		public void ExitIsAnsweredForwardedAndEndsProgram()
		{
			Start();
			Assert.Equal("200 OK", Send("app|exit"));
			Receive("app|exit");
			Assert.True(program.WaitForExit(10000));
			Assert.Equal(0, program.ExitCode);
		}

		[Fact]
		public void MissingDriveIsReportedAndBusStillAnswers()
		{
			Start(withDrive: false);
			Assert.Equal("200 OK", Send("Scan|one"));
			// With no drive folder, an error line is expected among the captured lines.
			Assert.Contains(WaitOutput(2), line => line.StartsWith("Error: "));
		}

		public void Dispose()
		{
			if (program != null && !program.HasExited) {
				program.Kill();
				program.WaitForExit();
			}
			peer.Stop();
			Directory.Delete(dir, true);
		}
	}
}
