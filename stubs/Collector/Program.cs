// Stand-in for the Lantenia collector, the traffic-counting device that IxleDex's Utilities/Classifier.cs
// talks to over TCP port 5175. It listens on 127.0.0.1 only and serves the one records file it is given
// (a .wtrb, a .csv, or a zip holding one), answering Classifier's protocol:
//   GETVER 0xF1 -> 0xF2 and protocol 0x01
//   GETDAT 0xF3 -> the 4-byte big-endian length, then the file's bytes, then it closes the connection
//   DELDAT 0xF4 -> 0xF5, and its data is gone (a later GETDAT sends a zero length; the file itself is kept)
// From the command line: mono Collector.exe <file> (Collector.exe <file> on Windows); Ctrl+C stops it.
// In a test: new Collector.Server(file).Start(), then Stop().
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Collector
{
    public class Server
    {
        public const int Port = 5175;

        private const byte GETVER = 0xF1, VER = 0xF2, Protocol = 0x01, GETDAT = 0xF3, DELDAT = 0xF4, DELDAT_OK = 0xF5;

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private byte[] data;

        public Server(string fileName)
        {
            data = File.ReadAllBytes(fileName);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
                clients.ForEach(x => x.Close());
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop() ends the wait for a connection
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    int command;

                    while ((command = stream.ReadByte()) != -1)
                    {
                        if (command == GETVER)
                        {
                            stream.Write(new byte[] { VER, Protocol }, 0, 2);
                        }
                        else if (command == GETDAT)
                        {
                            byte[] sent = data;
                            stream.Write(new byte[] { (byte)(sent.Length >> 24), (byte)(sent.Length >> 16), (byte)(sent.Length >> 8), (byte)sent.Length }, 0, 4);
                            stream.Write(sent, 0, sent.Length);
                            return;
                        }
                        else if (command == DELDAT)
                        {
                            data = new byte[0];
                            stream.Write(new byte[] { DELDAT_OK }, 0, 1);
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The other end or Stop() closed the connection
            }
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Collector.exe <file.wtrb|file.csv|file.zip>");
                return;
            }

            new Server(args[0]).Start();
            Console.WriteLine("Collector stand-in serving {0} on 127.0.0.1:{1}; Ctrl+C stops it", args[0], Server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
