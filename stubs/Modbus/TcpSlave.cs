// Stand-in for the NModbus Modbus TCP slave (namespace Modbus.Device): serves a
// DataStore to any number of clients, each on its own background thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Modbus.Device
{
    public class ModbusTcpSlave : ModbusSlave
    {
        private const int HeaderLength = 7;

        private readonly TcpListener listener;
        private readonly object startLock = new object();
        private Thread acceptThread;

        private ModbusTcpSlave(byte unitId, TcpListener listener)
            : base(unitId)
        {
            this.listener = listener;
        }

        /// <summary>Creates a slave for a listener the caller has already started.</summary>
        public static ModbusTcpSlave CreateTcp(byte unitId, TcpListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            return new ModbusTcpSlave(unitId, listener);
        }

        /// <summary>Accepts clients on a background thread and returns at once.</summary>
        public override void Listen()
        {
            lock (startLock)
            {
                if (acceptThread != null)
                {
                    return;
                }

                acceptThread = new Thread(AcceptClients);
                acceptThread.IsBackground = true;
                acceptThread.Name = "Modbus TCP accept";
                acceptThread.Start();
            }
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // This stub never calls Start on the listener, unlike NModbus, whose Listen
                    // starts it. If the caller has not started it, AcceptTcpClient throws
                    // InvalidOperationException and this thread ends with no message, so no client
                    // is ever served.
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The listener was stopped.
                    return;
                }

                Thread clientThread = new Thread(ServeClient);
                clientThread.IsBackground = true;
                clientThread.Name = "Modbus TCP client";
                clientThread.Start(client);
            }
        }

        private void ServeClient(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[HeaderLength];
                    while (ReadExactly(stream, header, HeaderLength))
                    {
                        // MBAP header: transaction id, protocol id (0), length of what
                        // follows (unit id and PDU), unit id.
                        int protocol = (header[2] << 8) | header[3];
                        int length = (header[4] << 8) | header[5];
                        if (protocol != 0 || length < 2 || length > 254)
                        {
                            return;
                        }

                        byte[] pdu = new byte[length - 1];
                        if (!ReadExactly(stream, pdu, pdu.Length))
                        {
                            return;
                        }

                        byte unitId = header[6];
                        if (unitId != UnitId && unitId != 0 && unitId != 0xFF)
                        {
                            // Addressed to another unit: no answer.
                            continue;
                        }

                        byte[] response = Answer(unitId, pdu);
                        byte[] reply = new byte[HeaderLength + response.Length];
                        reply[0] = header[0];
                        reply[1] = header[1];
                        reply[4] = (byte)((response.Length + 1) >> 8);
                        reply[5] = (byte)(response.Length + 1);
                        reply[6] = unitId;
                        Buffer.BlockCopy(response, 0, reply, HeaderLength, response.Length);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    return false;
                }

                offset += read;
            }

            return true;
        }
    }
}
