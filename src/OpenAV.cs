using System;
using System.IO; 
namespace OpenAV
{
	class MainClass
	{
		private static FileSystemWatcher watcher;
        	private static bool active;
		public static void Main (string[] args)
		{
			Gtk.Application.Init ();
			// Creating the bus starts the listener on port 8121 on a background thread.
			Bus bus = new Bus();
			try {
				watcher = new FileSystemWatcher();
			       //Setto il path che devo osservare
	                       watcher.Path = "C:\\";
	                       //Monitoro anche eventuali sottocartelle
	                       watcher.IncludeSubdirectories = true;
	                       //Setto l'ora delle ultime modifiche come elementi da analizzare per capire
	                       // se ci sono stati cambiamenti.
	                       watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
	                       //Monitoro COSA E' SUCCESSO. Solo Changed in questo caso (file modificati)
	                       watcher.Changed += new System.IO.FileSystemEventHandler(FsWatcherChanged);
	                       //Aziono il monitoring
	                       watcher.EnableRaisingEvents = true;
	       	                }
		  	        catch (Exception e)
		  		{
		  		        // If setup fails the GTK loop still runs, only without file watching.
		  		        Console.WriteLine("Error: " + e.Message);
		  		}   
			// Changes raised before this point are ignored, since active starts false.
			active = true; 
			Gtk.Application.Run ();
		}
		
	    	/// <summary>
	    	/// Runs on a watcher thread. Changes arriving while a previous one is being forwarded
	    	/// are dropped.
	    	/// </summary>
	    	static void FsWatcherChanged(object sender, FileSystemEventArgs e)
	        {
	        	//Se è la prima volta che vedo un changes o comunque se ho finito di elaborare il changes precedente
	                if (active)
	                { 	 
	                  active = false;
	                  Bus.SetMsg("RealTime", e.FullPath); 
	                  active = true;
	                }
	        } 
	}
}
