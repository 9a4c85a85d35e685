using System;
using System.IO;

namespace Wavelet_Tracker
{
	//simple logger class
	public class Logger
	{
		//constructor
		public Logger()
		{
		}

		//the absolute directory where the logfile is created
		public static string logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\VioLet Composer\\logs\\";

		//create a new empty file
		public static StreamWriter startLogFile(string dir,string file)
		{
			//create the log dir
			if(!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			
			//delete the old logfile if it exists
			if(File.Exists(dir+file))
			{
				// Each call replaces the previous file. dir must end with a separator, because the
				// file name is joined by plain concatenation.
				File.Delete(dir+file);
			}
			
			//start a new one
			return File.CreateText(dir+file);
		}
		
		/// <summary>
		/// beginLogs, push and pop have empty bodies, so calls to them change nothing.
		/// </summary>
		public static void beginLogs(){}
		
		public static void push(int n){}
		public static void pop(int n){}
		
		public static void push(){}
		public static void pop(){}
		
		public static void writeError(string output,string channel)
		{
			write(output,channel,true);
		}
		
		public static void write(string output,string channel)
		{
			write(output,channel,false);
		}
		
		/// <summary>
		/// Empty body, so write and writeError record nothing.
		/// </summary>
		private static void write(string output,string channel,bool error)
		{
			
		}
	}
}
