/*
 * A TCP client for a classifier device on port 5175. Connect opens a blocking connection guarded
 * by a 10-second timer, then sends GETVER and expects a two-byte reply: the VER code followed by a
 * protocol version. After a good handshake, Connect hands the open socket to RetrieveRecords or
 * DeleteRecords. Each of those sends its own command, closes the socket and invokes the caller's
 * callback. The socket, endpoint and temp file paths live in static fields, so each call
 * overwrites the previous call's state. CleanUp removes the temp files once the caller has
 * finished with them.
 */
using System;
using System.Linq;

using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Timers;
using System.IO.Compression;

using Caliburn.Micro;

namespace IxleDex.Utilities
{
    public static class Classifier
    {
        private static IPEndPoint EndPoint;
        private static Socket socket;
        private static int Port = 5175;
        public static System.Net.IPAddress LastIP = System.Net.IPAddress.Parse("0.0.0.0");

        private static SocketPermission Permission = new SocketPermission(NetworkAccess.Connect, TransportType.Tcp, "", -1);


        /// <summary>
        /// The raw bytes received from the device are written to this path.
        /// </summary>
        private static string TempZipPath;
        /// <summary>
        /// Holds the file handed to the caller. It is either a file extracted from a zip, or the
        /// same path as TempZipPath when the payload is already a records file.
        /// </summary>
        private static string TempFilePath;


        public static bool RetrievedData = false;

        public enum ClassifierAction { RetrieveRecords, DeleteRecords };

        /// <summary>
        /// Each request is one of these single command bytes. Replies are checked against Response,
        /// and the handshake version is accepted only if it is defined in Protocol.
        /// </summary>
        enum Command : byte
        {
            GETVER = 0xF1,
            GETDAT = 0xF3,
            DELDAT = 0xF4
        };

        enum Protocol : byte
        {
            Version1 = 0x01 // <- ONLY Protocol Currently
        }

        enum Response : byte
        {
            VER = 0xF2,

            DELDAT_OK = 0xF5,
            DELDAT_ERR = 0xF6
        };



        /// <summary>
        /// Runs synchronously on the caller's thread. On failure, it publishes an error message and
        /// calls the callback with false and an empty string. On success, the chosen action method
        /// publishes its own result and calls the callback instead.
        /// </summary>
        public static void Connect(ClassifierAction classifierAction, IPAddress ipAddress, Action<bool, string> lambda)
        {
            bool encounteredError = false;

            RetrievedData = false;
            EndPoint = new IPEndPoint(ipAddress, Port);

            socket = new Socket(EndPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);


            Timer timer = new Timer();
            timer.Interval = 10000;
            timer.AutoReset = false;
            // Runs on a timer thread while socket.Connect is still blocking. Closing the socket
            // here makes Connect throw. The flag it sets is shared through the closure, so the
            // catch block below does not publish a second error.
            timer.Elapsed += (obj, args) =>
            {
                if (!socket.Connected)
                {
                    Log.Info("Failed To Connect To Classifier - Timed Out");
                    Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_ConnectionTimedOut);
                    encounteredError = true;
                    CloseConnection();
                }
            };
            timer.Start();

            try
            {
                socket.Connect(EndPoint);
            }
            catch (Exception E)
            {
                // Skipped when the timer already reported a timeout, so a timed-out attempt yields
                // only the timeout message.
                if (!encounteredError)
                {
                    Log.Error("Failed To Connect To Classifier: {0}", E);
                    Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownConnectionError);
                    encounteredError = true;
                    CloseConnection();
                }
            }

            // Connect has returned or thrown by now, so the timer is stopped to keep it from
            // closing a socket that connected just before the deadline.
            timer.Stop();
                
            // After a timeout or connect failure, the socket is not connected, so the handshake is
            // skipped and control falls to the final error block.
            if (socket.Connected)
            {
                byte[] sendBuffer = new byte[] { (byte)Command.GETVER };
                byte[] receiveBuffer = new byte[2];

                SocketError socketError = SocketError.NotConnected;

                // With the out SocketError overload, send failures come back in socketError
                // instead of as an exception.
                socket.Send(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, out socketError);

                if (socketError != System.Net.Sockets.SocketError.Success)
                {
                    Log.Error("Socket Connection Error: {0}", socketError);
                    Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownConnectionError);
                    encounteredError = true;
                }
                else
                {
                    // TCP may split the two-byte reply. If only one byte arrived, a second Receive
                    // fills index 1. For example, a first read returning 1 leaves VER in byte 0,
                    // and the next read supplies the version byte.
                    int received = socket.Receive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, out socketError);
                    if (socketError == System.Net.Sockets.SocketError.Success && received == 1)
                        socket.Receive(receiveBuffer, 1, 1, SocketFlags.None, out socketError);

                    if (socketError != System.Net.Sockets.SocketError.Success)
                    {
                        Log.Error("Socket Receive Error: {0}", socketError);
                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownResponseError);
                        encounteredError = true;
                    }
                    else
                    {
                        byte protocolVersion = receiveBuffer [1];

                        if (receiveBuffer[0] != (byte)Response.VER)
                        {
                            Log.Error("Unrecognized Response From Classifier");
                            Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_InvalidResponse);
                            encounteredError = true;
                        }
                        else if (!Enum.IsDefined(typeof(Protocol), protocolVersion))
                        {
                            Log.Error("Classifier Using Unrecognized Protocol Version");
                            Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnrecognizedProtocolVersion);
                            encounteredError = true;
                        }
                        else
                        {
                            // From here, the action method owns closing the socket and invoking
                            // the callback. Leaving encounteredError false keeps the block at the
                            // end of this method from doing either again.
                            encounteredError = false;

                            Log.Info("Classifier Using Protocol Version {0}", protocolVersion);

                            if (classifierAction == ClassifierAction.RetrieveRecords)
                            {
                                RetrieveRecords(lambda);
                            }
                            else if (classifierAction == ClassifierAction.DeleteRecords)
                            {
                                DeleteRecords(lambda);
                            }
                        }
                    }
                }
            }


            // Every failure path in Connect ends here: the socket is closed and the callback
            // receives false with an empty path.
            if (encounteredError)
            {
                CloseConnection();
                lambda.Invoke(false, "");
            }
        }



        /// <summary>
        /// Deletes both temp paths. After a raw records file is received, both fields name the same
        /// file.
        /// </summary>
        public static void CleanUp()
        {
            FileUtils.Delete(TempFilePath);
            FileUtils.Delete(TempZipPath);
        }

        private static void CloseConnection()
        {
            socket.Close();

            Log.Info("Socket Connection Closed");
        }


        /// <summary>
        /// Sends GETDAT and then reads until the device closes the connection, which is when
        /// Receive returns 0. The stream starts with a 4-byte big-endian size, followed by the
        /// payload. The payload is saved to disk, its length is compared with the size, and it is
        /// then used directly or unzipped. The callback always runs at the end with the success
        /// flag and TempFilePath.
        /// </summary>
        private static void RetrieveRecords(Action<bool, string> lambda)
        {
            bool encounteredError = false;
            bool retrievedData = false;

            Events.Manager.PublishOnUIThread(Events.Messages.AddTrafficRetrievingData);


            byte[] sendBuffer = new byte[] { (byte)Command.GETDAT };
            byte[] receiveBuffer = new byte[4096];

            SocketError socketError = SocketError.NotConnected;

            socket.Send(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, out socketError);
            if (socketError != System.Net.Sockets.SocketError.Success)
            {
                Log.Error("Socket Error Sending GETDAT Command: {0}", socketError);
                Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownSendingError);
                encounteredError = true;
            }
            else
            {
                // GetTempFileName creates both files empty on disk. That is why opening the zip
                // path with FileMode.Open succeeds, and why extraction below has to overwrite.
                TempZipPath = Path.GetTempFileName();
                TempFilePath = Path.GetTempFileName();

                Log.Info("Temporary File Location: {0}", TempZipPath);
                
                BinaryWriter binaryWriter = new BinaryWriter(File.Open(TempZipPath, FileMode.Open));

                int bytesRead = 0;
                int reportedSize = 0;
                int receivedSize = 0;

                bool firstByteReceived = false;

                try
                {
                    while ((bytesRead = socket.Receive(receiveBuffer)) > 0)
                    {
                        Log.Info("bytesRead: {0}", bytesRead);

                        if (!firstByteReceived)
                        {
                            firstByteReceived = true;

                            // The size header must arrive in the first chunk. A first chunk
                            // shorter than 4 bytes is reported as SizeNotReported, even if the
                            // remaining header bytes would have followed.
                            if (bytesRead >= 4)
                            {
                                byte [] reportedSizeData = new byte [] {
                                                                            receiveBuffer[0], 
                                                                            receiveBuffer[1], 
                                                                            receiveBuffer[2],
                                                                            receiveBuffer[3]
                                                                    };

                                // The header is big-endian, so it is reversed on little-endian
                                // hosts. For example, bytes 00 00 10 00 give 4096.
                                if (BitConverter.IsLittleEndian)
                                    Array.Reverse(reportedSizeData);

                                reportedSize = BitConverter.ToInt32(reportedSizeData, 0);

                                Log.Info("Reported Size: {0}", reportedSize);

                                // Any payload bytes that arrived with the header are saved, and
                                // only they are counted. The 4 header bytes are never part of
                                // receivedSize.
                                if (bytesRead > 4)
                                {
                                    binaryWriter.Write(receiveBuffer, 4, bytesRead - 4);
                                    receivedSize += (bytesRead - 4);
                                }
                            }
                            else
                            {
                                Log.Error("Reported Size Not Found In Response");
                                Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_SizeNotReported);
                                encounteredError = true;
                                break;
                            }
                        }
                        else
                        {
                            if (!encounteredError)
                            {
                                binaryWriter.Write(receiveBuffer, 0, bytesRead);
                                receivedSize += bytesRead;
                            }
                        }
                    }
                }
                catch (SocketException E)
                {
                    Log.Error("Socket Receive Error: {0}", E);
                }

                binaryWriter.Close();

                // A zero-length payload is reported as NoDataReceived, unless a missing-size error
                // was already published for this transfer.
                if (receivedSize == 0)
                {
                    if (!encounteredError)
                    {
                        Log.Error("No File Data Received");
                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_NoDataReceived);
                        encounteredError = true;
                    }
                }
                else
                {
                    // The payload is used only when its length equals the reported size exactly.
                    // Otherwise the branch below reports which side was larger.
                    if (reportedSize == receivedSize)
                    {
                        Log.Info("Reported Size Matches Received Size");

                        // When the raw payload is already a records file, it is used directly. The
                        // spare temp file is deleted and TempFilePath is pointed at the zip path.
                        if (Model.Record.FileIsRecords(TempZipPath))
                        {
                            FileUtils.Delete(TempFilePath);
                            TempFilePath = TempZipPath;
                            Log.Info("Received Binary Records File: {0}", TempFilePath);

                            retrievedData = true;
                        }
                        else
                        {
                            // Otherwise the payload must open as a zip. The first entry whose name
                            // ends in .wtrb or .csv, ignoring case, is extracted over
                            // TempFilePath. If the zip opens but has no such entry, the result is
                            // false and no error message is published.
                            try
                            {
                                using (ZipArchive archive = ZipFile.OpenRead(TempZipPath))
                                {
                                    foreach (ZipArchiveEntry entry in archive.Entries)
                                    {
                                        if (entry.FullName.EndsWith(".wtrb",
                                            StringComparison.OrdinalIgnoreCase)
                                            
                                            ||

                                            entry.FullName.EndsWith(".csv",
                                            StringComparison.OrdinalIgnoreCase))

                                        {
                                            entry.ExtractToFile(TempFilePath, true);
                                            Log.Info("Extracted File: {0}", TempFilePath);

                                            retrievedData = true;

                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Log.Error("Unknown File Data Received");
                                Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownDataReceived);
                                encounteredError = true;
                            }
                        }
                    }
                    else
                    {
                        if (reportedSize > receivedSize)
                            Log.Error("Reported Size More Than Received Size");
                        else
                            Log.Error("Reported Size Less Than Received Size");

                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_SizeMismatch);
                        encounteredError = true;
                    }
                }
            }


            // Reached on every path, including send failure and errors. The callback receives
            // TempFilePath even when the success flag is false.
            CloseConnection();
            lambda.Invoke(retrievedData, TempFilePath);
        }

        /// <summary>
        /// Sends DELDAT and reads a one-byte answer. Only DELDAT_OK counts as success. DELDAT_ERR
        /// and any other byte each publish their own error. The callback is given TempFilePath,
        /// which this method never sets, so it carries whatever an earlier retrieve left there, or
        /// null.
        /// </summary>
        private static void DeleteRecords(Action<bool, string> lambda)
        {
            bool deletedData = false;

            Events.Manager.PublishOnUIThread(Events.Messages.AddTrafficDeletingData);

            byte[] sendBuffer = new byte[] { (byte)Command.DELDAT };
            byte[] receiveBuffer = new byte[1];

            SocketError socketError = SocketError.NotConnected;

            socket.Send(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, out socketError);

            if (socketError != SocketError.Success)
            {
                Log.Error("Socket Connection Error: {0}", socketError);
                Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownConnectionError);
            }
            else
            {
                // A single one-byte read. If the device closes without answering, the buffer keeps
                // its initial 0, which matches neither response and is reported as
                // InvalidResponse.
                socket.Receive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, out socketError);

                if (socketError != SocketError.Success)
                {
                    Log.Error("Socket Receive Error: {0}", socketError);
                    Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_UnknownResponseError);
                }
                else
                {
                    if (receiveBuffer[0] == (byte)Response.DELDAT_OK)
                    {
                        Log.Info("Classifier Confirmed Delete Of Records");
                        deletedData = true;
                    }
                    else if (receiveBuffer[0] == (byte)Response.DELDAT_ERR)
                    {
                        Log.Error("Classifier Reported An Error While Attempting To Delete Records");
                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_ClassifierDeleteError);
                    }
                    else
                    {
                        Log.Error("Unrecognized Response From Classifier");
                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierError_InvalidResponse);
                    }

                }
            }

            CloseConnection();
            lambda.Invoke(deletedData, TempFilePath);
        }
    }
}
