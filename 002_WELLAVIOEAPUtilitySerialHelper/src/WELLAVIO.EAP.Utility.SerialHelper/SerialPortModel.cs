/*
 * Holds the settings for opening one serial port, using the StopBits and Parity enums from
 * System.IO.Ports.
 */
using System.IO.Ports;

namespace Models
{
    /// <summary>
    /// serial port settings
    /// </summary>
    public class SerialPortModel
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
    }
}
