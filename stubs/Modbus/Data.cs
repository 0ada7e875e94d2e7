// Stand-in for the data side of the NModbus library (namespace Modbus.Data):
// the register store a slave serves and the event raised when a client writes it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Modbus.Data
{
    public enum ModbusDataType
    {
        HoldingRegister,
        InputRegister
    }

    /// <summary>
    /// 16-bit registers indexed from 1: index n holds protocol address n - 1, so all
    /// 65536 addresses are reachable. Index 0 exists but no address maps to it.
    /// </summary>
    public class RegisterCollection
    {
        private readonly ushort[] values = new ushort[65537];

        internal RegisterCollection()
        {
        }

        public ushort this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal ushort[] ReadAddresses(int address, int count)
        {
            ushort[] result = new ushort[count];
            Array.Copy(values, address + 1, result, 0, count);
            return result;
        }

        internal void WriteAddresses(int address, ushort[] data)
        {
            Array.Copy(data, 0, values, address + 1, data.Length);
        }
    }

    /// <summary>
    /// The values a client wrote. B holds the registers in address order.
    /// </summary>
    public class WrittenData
    {
        internal WrittenData(IList<ushort> registers)
        {
            B = new ReadOnlyCollection<ushort>(registers);
        }

        public ReadOnlyCollection<ushort> B { get; private set; }
    }

    public class DataStoreEventArgs : EventArgs
    {
        internal DataStoreEventArgs(ModbusDataType modbusDataType, IList<ushort> registers)
        {
            ModbusDataType = modbusDataType;
            Data = new WrittenData(registers);
        }

        public ModbusDataType ModbusDataType { get; private set; }

        public WrittenData Data { get; private set; }
    }

    public class DataStore
    {
        private readonly object syncRoot = new object();

        internal DataStore()
        {
            InputRegisters = new RegisterCollection();
            HoldingRegisters = new RegisterCollection();
        }

        public RegisterCollection InputRegisters { get; private set; }

        public RegisterCollection HoldingRegisters { get; private set; }

        /// <summary>Raised after a client has written holding registers.</summary>
        public event EventHandler<DataStoreEventArgs> DataStoreWrittenTo;

        internal ushort[] Read(ModbusDataType type, int address, int count)
        {
            RegisterCollection registers = type == ModbusDataType.HoldingRegister ? HoldingRegisters : InputRegisters;
            lock (syncRoot)
            {
                return registers.ReadAddresses(address, count);
            }
        }

        internal void WriteHoldingRegisters(int address, ushort[] data)
        {
            lock (syncRoot)
            {
                HoldingRegisters.WriteAddresses(address, data);
            }

            EventHandler<DataStoreEventArgs> handler = DataStoreWrittenTo;
            if (handler != null)
            {
                handler(this, new DataStoreEventArgs(ModbusDataType.HoldingRegister, (ushort[])data.Clone()));
            }
        }
    }

    public static class DataStoreFactory
    {
        public static DataStore CreateDefaultDataStore()
        {
            return new DataStore();
        }
    }
}
