using System;
using System.Net.Sockets;

namespace RTLS.Tests
{
    /// <summary>A plain Modbus TCP client: reads input registers, writes one holding register.</summary>
    sealed class ModbusClient : IDisposable
    {
        private readonly TcpClient client = new TcpClient("127.0.0.1", 502);
        private ushort transaction;

        public ushort[] ReadInputRegisters(ushort address, ushort count)
        {
            byte[] reply = Request(4, address, count);
            ushort[] values = new ushort[count];
            // Register data starts at byte 9, after the 7-byte header, the function byte and the
            // byte count, with two bytes per register, high byte first.
            for (int i = 0; i < count; i++)
                values[i] = (ushort)(reply[9 + 2 * i] << 8 | reply[10 + 2 * i]);
            return values;
        }

        public void WriteHoldingRegister(ushort address, ushort value)
        {
            Request(6, address, value);
        }

        private byte[] Request(byte function, ushort address, ushort value)
        {
            transaction++;
            byte[] frame = { (byte)(transaction >> 8), (byte)transaction, 0, 0, 0, 6, 1, function,
                             (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
            NetworkStream stream = client.GetStream();
            stream.Write(frame, 0, frame.Length);
            byte[] reply = new byte[260];
            int length = 0;
            // Bytes 4-5 count the bytes after byte 5; for 7 registers that count is 17 and the
            // whole reply is 23 bytes.
            while (length < 6 || length < 6 + (reply[4] << 8 | reply[5]))
                length += stream.Read(reply, length, reply.Length - length);
            if (reply[7] != function)
                throw new InvalidOperationException("Modbus exception " + reply[8]);
            return reply;
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
