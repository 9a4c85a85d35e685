/*
 * Collects log entries in memory and, when the object is finalised, writes them out as HTML
 * reports. write appends entries to a bounded queue. The finaliser snapshots and clears that
 * queue. It then writes one full list, one file per caller class prefix, one per full caller and
 * one per channel. Last comes a "Stack Trace" page, built by doStackTraceLogRecursive, that nests
 * entries by parent ID within a thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;

namespace Wavelet_Tracker
{
	public class LogRenderer
	{
		private int maxCapacity = 100000;

		/// <summary>
		/// Column order for the stack-trace tables, which toTable fills. listHeader matches the row
		/// layout of the list files.
		/// </summary>
		private string tableHeader = "<tr><td width='66%'><b>Message</b></td><td><b>Method</b></td><td><b>Channel</b></td><td><b>Thread</b></td></tr>";
		private string listHeader = "<tr><td><b>ID</b></td><td><b>Parent</b></td><td><b>Channel</b></td><td><b>Thread</b></td><td width='66%'><b>Message</b></td><td><b>Method</b></td></tr>";

		private System.Collections.Queue entries = new System.Collections.Queue();

		/// <summary>
		/// The first cell takes hyperLink, which is either the plain message or the message wrapped
		/// in an anchor link.
		/// </summary>
		private static string toTable(LogEntry entry, string hyperLink)
		{
			return "<tr><td>" + hyperLink + "</td><td>" + entry.caller + "</td><td>" + entry.channel + "</td><td>" + entry.thread + "</td></tr>";
		}

		public LogRenderer()
		{
		}

		~LogRenderer()
		{
			// All report writing below works from this snapshot, so entries can be cleared first.
			object[] a = entries.ToArray();

			entries.Clear();

			StreamWriter sw = Logger.startLogFile(Logger.logDirectory, "log.html");
			
			sw.WriteLine("<html><body><font face='arial'><table border=1>");
			sw.WriteLine(listHeader);
			
			for(int i=0; i<a.Length; i++)
			{
				LogEntry se = (LogEntry)a[i];
				sw.WriteLine("<tr><td>" + se.msgID + "</td><td>" + se.parentID + "</td><td>" + se.channel + "</td><td>" + se.thread + "</td><td>" + se.message + "</td><td>" + se.caller + "</td></tr>");
			}
			sw.WriteLine("</table></font></body></html>");
			sw.Close();

			ArrayList channels = new ArrayList();
			ArrayList callers = new ArrayList();

            // Builds the distinct channels and callers in order of first appearance, using a
            // linear search over the lists built so far.
            for (int i = 0; i < a.Length; i++)
            {
                LogEntry se = (LogEntry)a[i];
				string channel = se.channel;
				string caller = se.caller;
				bool found = false;

				for(int j=0; j<channels.Count; j++)
				{
					if(((string)channels[j]).Equals(channel)) found = true;
				}
				if(!found) channels.Add(channel);
				
				found = false;
				for(int j=0; j<callers.Count; j++)
				{
					if(((string)callers[j]).Equals(caller)) found = true;
				}
				if(!found) callers.Add(caller);				
			}

			for(int i=0; i<callers.Count; i++)
			{
				string caller = (string)callers[i];
				// The class name is taken as the text before the first '.', so "Mixer.run" gives
				// "Mixer". Entries are matched on the same prefix.
				caller = caller.Split('.')[0];
				sw = Logger.startLogFile(Logger.logDirectory + @"Classes\", caller + " log.html");
				sw.WriteLine("<html><body><font face='arial'><table border=1 width='100%'>");
				sw.WriteLine(listHeader);
				for(int j=0; j<a.Length; j++)
				{
					LogEntry se = (LogEntry)a[j];
					if(se.caller.Split('.')[0].Equals(caller))
					{
						sw.WriteLine("<tr><td>" + se.msgID + "</td><td>" + se.parentID + "</td><td>" + se.channel + "</td><td>" + se.thread + "</td><td>" + se.message + "</td><td>" + se.caller + "</td></tr>");
					}
				}
				sw.WriteLine("</table></font></body></html>");
				sw.Close();
			}
			for(int i=0; i<callers.Count; i++)
			{
				string caller = (string)callers[i];
				sw = Logger.startLogFile(Logger.logDirectory + @"Methods\", caller + " log.html");
				sw.WriteLine("<html><body><font face='arial'><table border=1 width='100%'>");
				sw.WriteLine(listHeader);
				for(int j=0; j<a.Length; j++)
				{
					LogEntry se = (LogEntry)a[j];
					if(se.caller.Equals(caller))
					{
						sw.WriteLine("<tr><td>" + se.msgID + "</td><td>" + se.parentID + "</td><td>" + se.channel + "</td><td>" + se.thread + "</td><td>" + se.message + "</td><td>" + se.caller + "</td></tr>");
					}
				}
				sw.WriteLine("</table></font></body></html>");
				sw.Close();
			}
			for(int i=0; i<channels.Count; i++)
			{
				string channel = (string)channels[i];
				sw = Logger.startLogFile(Logger.logDirectory + @"Channels\", channel + " log.html");
				sw.WriteLine("<html><body><font face='arial'><table border=1 width='100%'>");
				sw.WriteLine(listHeader);
				for(int j=0; j<a.Length; j++)
				{
					LogEntry se = (LogEntry)a[j];
					if(se.channel.Equals(channel))
					{
						sw.WriteLine("<tr><td>" + se.msgID + "</td><td>" + se.parentID + "</td><td>" + se.channel + "</td><td>" + se.thread + "</td><td>" + se.message + "</td><td>" + se.caller + "</td></tr>");
					}
				}
				sw.WriteLine("</table></font></body></html>");
				sw.Close();
			}


            sw = Logger.startLogFile(Logger.logDirectory, "Stack Trace.html");
            sw.WriteLine("<html><body><font face='arial'>");

            // A null parent starts at the top level: entries whose parentID is -1, on any thread.
            doStackTraceLogRecursive(a, null, sw);
            sw.WriteLine("</font>");
            for(int i=0; i<10; i++) sw.WriteLine("<h1>_</h1>");
            sw.WriteLine("</body></html>");
            sw.Close();

		}

		/// <summary>
		/// Writes one table for the children of se, then recurses into each child, depth-first.
		/// Children are entries with parentID equal to se.msgID on the same thread. Rows for
		/// children that have children of their own link to an anchor named thread plus msgID,
		/// which is written when recursion reaches that child. For example, A(id 1, parent -1, "t")
		/// and B(id 2, parent 1, "t") give a top-level row for A linking to "#t1", then an anchored
		/// table under A listing B. Each level scans the whole array.
		/// </summary>
		public void doStackTraceLogRecursive(object[] array, LogEntry se, StreamWriter sw)
        {
            int parentID = -1;
            // A sentinel string that, at the top level, makes the thread test accept every thread.
            string thread = "a unique^ string";
            if (se != null)
            {
                parentID = se.msgID;
                thread = se.thread;
            }
            bool header = false;
            for (int i = 0; i < array.Length; i++)
            {
                LogEntry cse = (LogEntry)array[i];
                if (cse.parentID == parentID && (cse.thread.Equals(thread) || thread.Equals("a unique^ string")))
                {
                    if (!header)
                    {
                        if (se != null) { sw.WriteLine("<a name='" + se.thread + se.msgID + "'>"); sw.WriteLine("<p><b>" + se.message + "</b></p>"); }
                        else sw.WriteLine("<p><b>Top Level</b></p>");
                        sw.WriteLine("<table border='1' width='100%'>");
                        sw.WriteLine(tableHeader);
                        header = true;
                    }
                    bool hasChildren = false;
                    for (int j = 0; j < array.Length; j++)
                    {
                        LogEntry ccse = (LogEntry)array[j];
                        if (ccse.parentID == cse.msgID && ccse.thread.Equals(cse.thread))
                        {
                            hasChildren = true;
                            // Stops the scan once one child is found.
                            j=array.Length;
                        }
                    }

                    string message = cse.message;
                    if (hasChildren) message = "<a href='#" + cse.thread + cse.msgID + "'>" + cse.message + "</a>";
                    sw.WriteLine(toTable(cse, message));
                }
            }
            if (header)
            {
                sw.WriteLine("</table>");
		
            }
            for (int i = 0; i < array.Length; i++)
            {
                LogEntry cse = (LogEntry)array[i];
                if (cse.parentID == parentID && (cse.thread.Equals(thread) || thread.Equals("a unique^ string")))
                {
                    doStackTraceLogRecursive(array, cse, sw);
                }
            }
        }

		public void write(string channel, string caller, string message, int mID, int pID, string th)
		{
			entries.Enqueue(new LogEntry(channel, caller, message, mID, pID, th));
            // Once the count passes maxCapacity, the oldest entry is dropped, so at most 100,000
            // entries are kept.
            if (entries.Count > maxCapacity) entries.Dequeue();
		}
	}
}
