// Stand-in for the NModbus RTU master (namespace Modbus.Device): the program only
// creates it for a serial port and does its own framing on that port.
using System;
using System.IO.Ports;

namespace Modbus.Device
{
    public class ModbusSerialMaster
    {
        private ModbusSerialMaster(SerialPort port)
        {
            Port = port;
        }

        public SerialPort Port { get; private set; }

        public static ModbusSerialMaster CreateRtu(SerialPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            return new ModbusSerialMaster(port);
        }
    }
}
