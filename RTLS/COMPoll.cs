using System.IO.Ports;

namespace RTLS
{
    /// <summary>
    /// One polled serial line: its port, the receivers it polls (1-based, both 0 for all), and
    /// the flags its TimerPollTask thread reads: keep polling, and clean the receivers' buffers
    /// first.
    /// </summary>
    public class COMPoll
    {
        public SerialPort serialPort;
        public int p_start_index;
        public int p_end_index;
        public bool polltask_flag;
        public bool cleanbuf_flag;
    }
}
