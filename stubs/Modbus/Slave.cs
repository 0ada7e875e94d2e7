// Stand-in for the NModbus slave base (namespace Modbus.Device): answers Modbus
// request PDUs from a DataStore, whatever transport carried them.
using System;
using Modbus.Data;

namespace Modbus.Device
{
    /// <summary>A request as received: the unit id, then the function code and its data.</summary>
    public class ModbusRequestMessage
    {
        private readonly byte[] frame;

        internal ModbusRequestMessage(byte[] frame)
        {
            this.frame = frame;
        }

        public byte FunctionCode
        {
            get { return frame[1]; }
        }

        public byte[] MessageFrame
        {
            get { return (byte[])frame.Clone(); }
        }
    }

    public class ModbusSlaveRequestEventArgs : EventArgs
    {
        internal ModbusSlaveRequestEventArgs(ModbusRequestMessage message)
        {
            Message = message;
        }

        public ModbusRequestMessage Message { get; private set; }
    }

    public abstract class ModbusSlave
    {
        private const byte IllegalFunction = 0x01;
        private const byte IllegalDataAddress = 0x02;
        private const byte IllegalDataValue = 0x03;
        private const byte SlaveDeviceFailure = 0x04;

        protected ModbusSlave(byte unitId)
        {
            UnitId = unitId;
        }

        protected byte UnitId { get; private set; }

        public DataStore DataStore { get; set; }

        /// <summary>Raised for each request, before it is answered.</summary>
        public event EventHandler<ModbusSlaveRequestEventArgs> ModbusSlaveRequestReceived;

        /// <summary>Starts serving requests without blocking the caller.</summary>
        public abstract void Listen();

        /// <summary>
        /// Answers one request PDU (function code first) sent to the given unit and
        /// returns the response PDU, which is an exception response on any error.
        /// </summary>
        protected byte[] Answer(byte unitId, byte[] pdu)
        {
            byte functionCode = pdu[0];
            try
            {
                byte[] frame = new byte[pdu.Length + 1];
                frame[0] = unitId;
                Buffer.BlockCopy(pdu, 0, frame, 1, pdu.Length);
                EventHandler<ModbusSlaveRequestEventArgs> handler = ModbusSlaveRequestReceived;
                if (handler != null)
                {
                    handler(this, new ModbusSlaveRequestEventArgs(new ModbusRequestMessage(frame)));
                }

                DataStore store = DataStore;
                if (store == null)
                {
                    return ExceptionResponse(functionCode, SlaveDeviceFailure);
                }

                switch (functionCode)
                {
                    case 3:
                        return ReadRegisters(store, ModbusDataType.HoldingRegister, pdu);
                    case 4:
                        return ReadRegisters(store, ModbusDataType.InputRegister, pdu);
                    case 6:
                        return WriteSingleRegister(store, pdu);
                    case 16:
                        return WriteMultipleRegisters(store, pdu);
                    // This stub serves only functions 3, 4, 6 and 16. Any other code, including
                    // reads and writes of coils and discrete inputs (1, 2, 5, 15), gets an
                    // IllegalFunction exception response, unlike NModbus, whose slave also serves
                    // those from the DataStore.
                    default:
                        return ExceptionResponse(functionCode, IllegalFunction);
                }
            }
            catch (Exception ex)
            {
                // An event handler of the program failed: report it, keep serving.
                Console.Error.WriteLine("Modbus slave: request 0x{0:X2} failed: {1}", functionCode, ex.Message);
                return ExceptionResponse(functionCode, SlaveDeviceFailure);
            }
        }

        private static byte[] ReadRegisters(DataStore store, ModbusDataType type, byte[] pdu)
        {
            if (pdu.Length != 5)
            {
                return ExceptionResponse(pdu[0], IllegalDataValue);
            }

            int address = ReadWord(pdu, 1);
            int count = ReadWord(pdu, 3);
            if (count < 1 || count > 125)
            {
                return ExceptionResponse(pdu[0], IllegalDataValue);
            }

            if (address + count > 65536)
            {
                return ExceptionResponse(pdu[0], IllegalDataAddress);
            }

            ushort[] values = store.Read(type, address, count);
            byte[] response = new byte[2 + count * 2];
            response[0] = pdu[0];
            response[1] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                WriteWord(response, 2 + i * 2, values[i]);
            }

            return response;
        }

        private static byte[] WriteSingleRegister(DataStore store, byte[] pdu)
        {
            if (pdu.Length != 5)
            {
                return ExceptionResponse(pdu[0], IllegalDataValue);
            }

            int address = ReadWord(pdu, 1);
            store.WriteHoldingRegisters(address, new ushort[] { ReadWord(pdu, 3) });
            return (byte[])pdu.Clone();
        }

        private static byte[] WriteMultipleRegisters(DataStore store, byte[] pdu)
        {
            if (pdu.Length < 6)
            {
                return ExceptionResponse(pdu[0], IllegalDataValue);
            }

            int address = ReadWord(pdu, 1);
            int count = ReadWord(pdu, 3);
            int byteCount = pdu[5];
            if (count < 1 || count > 123 || byteCount != count * 2 || pdu.Length != 6 + byteCount)
            {
                return ExceptionResponse(pdu[0], IllegalDataValue);
            }

            if (address + count > 65536)
            {
                return ExceptionResponse(pdu[0], IllegalDataAddress);
            }

            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = ReadWord(pdu, 6 + i * 2);
            }

            store.WriteHoldingRegisters(address, values);
            byte[] response = new byte[5];
            Buffer.BlockCopy(pdu, 0, response, 0, 5);
            return response;
        }

        private static byte[] ExceptionResponse(byte functionCode, byte exceptionCode)
        {
            return new byte[] { (byte)(functionCode | 0x80), exceptionCode };
        }

        private static ushort ReadWord(byte[] buffer, int offset)
        {
            return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        private static void WriteWord(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }
    }
}
