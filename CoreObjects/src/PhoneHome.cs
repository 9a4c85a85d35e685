/*
 * Sends one line of text to a TCP server and returns the first line it replies with, or the given
 * default if both connection attempts fail or no line comes back.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Wavelet_Tracker
{
    public class PhoneHome
    {
        public static string phoneHome(string message, string defaultReply) {
            string ret = defaultReply;
            // Carriage returns and line feeds become literal backslash sequences, so the whole
            // message goes out as a single line.
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");
            // the setting (config "PhoneHome", value "Server") names the server; unset keeps the addresses below
            string server = Preferences.getConfigString("PhoneHome", "Server");

            try {
                TcpClient client = new TcpClient(server ?? "192.168.1.66", 13666);
                StreamWriter writer = new StreamWriter(client.GetStream());
                writer.WriteLine(message);
                writer.Flush();
                StreamReader reader = new StreamReader(client.GetStream());
                ret = reader.ReadLine() ?? defaultReply;
                client.Client.Close();
                return ret;
            } catch (Exception) { }

            // Reached only if the first attempt threw; when a server is configured, both attempts
            // use it.
            try {
                // if we can't connect to the LAN address just try the public host
                TcpClient client = new TcpClient(server ?? "phonehome.example", 13666);
                StreamWriter writer = new StreamWriter(client.GetStream());
                writer.WriteLine(message);
                writer.Flush();
                StreamReader reader = new StreamReader(client.GetStream());
                ret = reader.ReadLine() ?? defaultReply;
                client.Client.Close();
            }
            catch (Exception) { }

            return ret;
        }
    }
}
