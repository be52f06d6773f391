/*
 * Sends byte commands over a serial port and logs whatever comes back. SerialHelper checks that
 * the configured port exists, builds a SerialPort from a SerialPortModel, hooks the receive
 * handler and opens the port. SendText rebuilds and reopens the port this way on every call before
 * writing. CommDataReceived stores received bytes in StrReceived as hex text. SerialIO holds one
 * shared SerialHelper and a static sp that must be set first; it maps a channel number to a stored
 * hex command string and sends that string three times.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Microsoft.Win32;
using Models;
using WELLAVIO.Log;

namespace WELLAVIO.EAP.Utility.SerialHelper
{
    /// <summary>
    /// 功能：通过串口发送数据
    /// </summary>
    public class SerialHelper
    {
        /// <summary>
        /// Holds the last received data as hex pairs; each DataReceived event overwrites it rather
        /// than appending.
        /// </summary>
        private string strReceived = "";
        /// <summary>
        /// Replaced by a new instance on each StartSerialPortMonitor call, after the previous one
        /// is closed.
        /// </summary>
        public SerialPort serialPort;


        public string StrReceived
        {
            get { return strReceived; }
            set { strReceived = value; }
        }

        /// <summary>
        /// 串口监控开启（监控单个进程串口）
        /// </summary>
        public void StartSerialPortMonitor(SerialPortModel sp)
        {
            //获取设备的串口情况
            var comlist = GetComlist(false);
            // Finding no serial port at all ends the whole process with exit code 0, so the return
            // below it is never reached.
            if (comlist.Count == 0)
            {
                SystemMessageLogger.PushMessage("提示信息:当前设备不存在串行端口！");
                Environment.Exit(0);
                return;
            }
            //获取本地监控配置中，配置的串口端口号
            var currentPortName = sp.PortName;
            //两者进行对比分析
            if (!comlist.Contains(currentPortName))
            {
                // A missing configured port only logs and returns, leaving serialPort unchanged.
                // Open then retries on the older instance, or returns false when there is none,
                // because its inner catch absorbs the null access.
                SystemMessageLogger.PushMessage("本地和远程控制:鼠标键盘线不存在配置的串行端口！");
                return;
            }

            if (serialPort != null)
            {
                // Closes the old instance so the same port name can be opened by the new
                // SerialPort.
                serialPort.Close();
            }
            serialPort = new SerialPort();
            //设置基本属性串口名，通过获取的实际串口和配置串口进行对比，如果不一致，则强制采用配置的进行实例化
            serialPort.PortName = currentPortName;
            //波特率
            serialPort.BaudRate = sp.BaudRate;
            //数据位
            serialPort.DataBits = sp.DataBits;
            //停止位
            serialPort.StopBits = sp.StopBits;
            //校验
            serialPort.Parity = sp.Parity;
            //读取数据超时
            serialPort.ReadTimeout = 3000;//等待返回
            //写入数据超时
            serialPort.WriteTimeout = 3000;
            //串口一旦少于10字节时才触发Data_Received,如果不设置则只要收到一个字节就触发读取
            serialPort.ReceivedBytesThreshold = 1;//只要有数据返回就进行读取
            //启用DataReceived事件
            serialPort.DataReceived += CommDataReceived;
            //需要监视哪个端口的数据
            serialPort.ErrorReceived += _serialPort_ErrorReceived;
            try
            {
                // An open failure is only logged here; Open makes its own attempts afterwards.
                serialPort.Open();
            }
            catch (Exception ex)
            {
                SystemMessageLogger.PushMessage("提示信息:鼠标键盘线串行端口打开失败！具体原因：" + ex.Message);
            }
        }


       


        /// <summary>
        /// 有数据返回的时候触发该委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this event on a worker thread. After a 10 ms pause it reads
            // exactly the bytes buffered at that moment, so bytes arriving later trigger another
            // event that replaces StrReceived. For example, bytes 0x01 0xAB 0xFF become "01 AB FF
            // ".
            try
            {
                //在数据接收时使程序暂停10ms,太快接收不全
                System.Threading.Thread.Sleep(10);
                //缓冲区
                int count = serialPort.BytesToRead;
                byte[] readBuffer = new byte[count];
                serialPort.Read(readBuffer, 0, count);
                //16进制显示
                strReceived = ByteToString(readBuffer);
                ZCLogger.SaveInnerLogEx("Recived: " + strReceived);
            }
            catch (Exception ex)
            {
                SystemMessageLogger.PushMessage("提示信息:接收返回消息异常！具体原因：" + ex.Message);
            }
        }
        /// <summary>
        /// Serial line errors are dropped here: no log and no state change.
        /// </summary>
        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }
        /// <summary>
        /// 字节转换，将二进制转为字符
        /// </summary>
        /// <param name="InBytes"></param>
        /// <returns></returns>
        public static string ByteToString(byte[] InBytes)
        {
            // Each byte becomes two uppercase hex digits plus a space, so the result ends in a
            // space and an empty array gives an empty string; {0x0A, 0x10} gives "0A 10 ".
            string StringOut = "";
            foreach (byte InByte in InBytes)
            {
                StringOut = StringOut + String.Format("{0:X2} ", InByte);
            }
            return StringOut;
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool Open(SerialPortModel sp)
        {
            // Rebuilds the port through StartSerialPortMonitor, then makes up to three immediate
            // attempts and returns true as soon as the port is found open or opens. Exceptions
            // inside the loop only count as a failed attempt, while failures during configuration
            // are logged and rethrown.
            bool opened = false;
            try
            {
                StartSerialPortMonitor(sp);
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        if (!serialPort.IsOpen)
                        {
                            serialPort.Open();
                            opened = true;
                            break;
                        }
                        opened = true;
                        break;
                    }
                    catch (Exception)
                    {
                        opened = false;
                    }
                }
            }
            catch (Exception)
            {
                SystemMessageLogger.PushMessage(serialPort.PortName + "鼠标键盘切换信号线串口未打开！");
                throw;
            }

            return opened;
        }

        /// <summary>
        /// 发送指定字符数组
        /// </summary>
        /// <param name="hexValues">要发送的字符</param>
        /// <returns></returns>
        public bool SendText(string hexValues, SerialPortModel sp)
        {
            // Each call opens, writes and closes the port. Tokens are split on single spaces: "FE
            // 05 00" becomes 0xFE, 0x05, 0x00. The array is sized by token count, so an empty
            // token from a double space leaves a 0 byte at that index. A non-hex token throws
            // FormatException, which is logged; the port is then closed and false returned.
            bool sent = false;
            try
            {
                if (Open(sp))//主要有备用串口发送切换命令
                {
                    ZCLogger.SaveInnerLogEx("Sending: " + hexValues);
                    string[] hexValuesArray = hexValues.Split(' ');
                    byte[] byteData = new byte[hexValuesArray.Length];
                    for (int i = 0; i < hexValuesArray.Length; i++)
                    {
                        if (hexValuesArray[i] != "")
                        {
                            byteData[i] = (byte)Convert.ToInt32(hexValuesArray[i], 16);
                        }
                    }

                    serialPort.Write(byteData, 0, byteData.Length);

                    sent = true;
                    //关闭串口
                    Stop();
                }
            }
            catch (Exception ex)
            {
                ZCLogger.SaveError(ex);
                // Closes the port after a failure when an instance exists, so the next call starts
                // from a closed port.
                if (serialPort != null)
                {
                    Stop();
                }
            }

            return sent;
        }

        /// <summary>
        /// 发送切换进制的消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="sp"></param>
        /// <returns></returns>
        public bool SendText(byte[] buffer, SerialPortModel sp)
        {
            // Writes the buffer unchanged after Open. Unlike the string overload it leaves the
            // port open, so later replies still reach CommDataReceived until the next Open
            // rebuilds the port.
            bool sent = false;
            //先打开串口
            try
            {
                if (Open(sp))//主要有备用串口发送切换命令
                {
                    //发送命令
                    serialPort.Write(buffer, 0, buffer.Length);
                    sent = true;
                }
            }
            catch (Exception ex)
            {
                ZCLogger.SaveError(ex);
            }
            return sent;
        }

        /// <summary>
        /// Precondition: serialPort must already exist.
        /// </summary>
        public void Stop()
        {
            serialPort.Close();
        }

        /// <summary>
        /// 返回获取的本地串口清单
        /// </summary>
        /// <param name="isUseReg">是否采用注册表的方式进行</param>
        /// <returns></returns>
        public List<string> GetComlist(bool isUseReg)
        {
            // Lists port names either from the value data under HARDWARE\DEVICEMAP\SERIALCOMM or
            // from SerialPort.GetPortNames. Any exception, such as a missing key that leaves
            // keyCom null, ends the process instead of returning a partial list.
            var resList = new List<string>();
            try
            {
                if (isUseReg)
                {
                    var keyCom = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");

                    foreach (string sName in keyCom.GetValueNames())
                    {
                        string sValue = keyCom.GetValue(sName).ToString();
                        resList.Add(sValue);
                    }
                }
                else
                {
                    foreach (string portname in SerialPort.GetPortNames())
                    {
                        resList.Add(portname);
                    }

                }
            }
            catch
            {
                SystemMessageLogger.PushMessage("提示信息:串行端口检查异常！");
                Environment.Exit(0);
            }

            return resList;
        }


    }


    /// <summary>
    /// SerialIO
    /// </summary>
    public class SerialIO
    {
        /// <summary>
        /// One helper, and therefore one SerialPort at a time, is shared by all SerialIO calls.
        /// </summary>
        private static SerialHelper serialHelper = new SerialHelper();

        /// <summary>
        /// Port settings used on every send; they must be assigned before TurnOn or TurnOff.
        /// </summary>
        public static SerialPortModel sp { get; set; }

        /// <summary>
        /// 打开开关
        /// </summary>
        /// <param name="port"></param>
        public static void TurnOn(int port)
        {
            //命令数组集合
            var command = OpenCommand[port];//得到这个数的16进制数
            // port must be 0 to 3 to index the four commands, or the list lookup above throws
            // ArgumentOutOfRangeException before any send. The command is then sent three times,
            // each send opening, writing and closing the port, and the results are ignored.
            for (int i = 0; i < 3; i++)
            {
                serialHelper.SendText(command, sp);
            }
        }

        /// <summary>
        /// 闭合开关
        /// </summary>
        /// <param name="port"></param>
        public static void TurnOff(int port)
        {
            // Same as TurnOn, but uses CloseCommand; the lookup sits inside the loop, so an
            // invalid port throws on the first pass before anything is sent.
            for (int i = 0; i < 3; i++)
            {
                //命令数组集合
                var command = CloseCommand[port];//得到这个数的16进制数
                serialHelper.SendText(command, sp);
            }
        }

        /// <summary>
        /// 开启
        /// </summary>
        public static List<string> OpenCommand = new List<string>()
        {
            "FE 05 00 00 FF 00 98 35",
            "FE 05 00 01 FF 00 C9 F5",
            "FE 05 00 02 FF 00 39 F5",
            "FE 05 00 03 FF 00 68 35"
        };

        /// <summary>
        /// 关闭
        /// </summary>
        public static List<string> CloseCommand = new List<string>()
        {
            "FE 05 00 00 00 00 D9 C5",
            "FE 05 00 01 00 00 88 05",
            "FE 05 00 02 00 00 78 05",
            "FE 05 00 03 00 00 29 C5"
        };
    }
}
