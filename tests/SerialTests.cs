/*
 * Checks that sending to a port that is not among the machine's serial ports fails. Such a send
 * should write a system message into the daily SystemMessage log, which ZCLogger.SaveLog keeps
 * under Log.
 */
using System;
using System.IO;
using System.IO.Ports;
using Models;
using WELLAVIO.EAP.Utility.SerialHelper;
using Xunit;

public class SerialTests
{
    [Fact]
    public void SendTextToUnlistedPortFailsAndLogsSystemMessage()
    {
        // With no serial port listed at all, StartSerialPortMonitor ends the process (Environment.Exit)
        Assert.NotEmpty(SerialPort.GetPortNames());
        SerialPortModel sp = new SerialPortModel { PortName = "COM99", BaudRate = 9600, DataBits = 8, StopBits = StopBits.One, Parity = Parity.None };

        Assert.False(new SerialHelper().SendText(SerialIO.OpenCommand[0], sp));

        string log = Path.Combine("Log", "SystemMessage" + DateTime.Now.ToString("yyyy_MM_dd") + ".log");
        // The log's name is built the same way SaveLog builds it, from today's date.
        Assert.Contains("不存在配置的串行端口", File.ReadAllText(log));
    }
}
