/*
 * Wraps a native digital I/O library behind static methods that all share one device handle,
 * hDevice. Each native function has two bindings, one in a 32-bit DLL and one in a 64-bit DLL, and
 * the public FY6450L_* wrapper methods choose between them by IntPtr.Size on every call.
 * OpenDevice must run before the channel methods; it releases any earlier handle and then opens
 * device number 0. OpenIOCH, CloseIOCH, PluseIOCH and CheckIOCHStatus act only while IsOpen is
 * true and only on channels 0 to 3. They turn native failure codes and caught exceptions into
 * false or Unknown, and they log the exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using WELLAVIO.Log;

namespace WELLAVIO.EAP.Utility.SerialHelper
{
    /// <summary>
    /// Result of reading one input channel; Unknown covers a closed device, a channel outside 0 to
    /// 3, a native return other than 0 or 1, and any caught exception.
    /// </summary>
    public enum FY6450LIOStatus
    {
        OFF = 0,
        ON = 1,
        Unknown = 255
    }

    public class FY6450LIOAdapter
    {
        /// <summary>
        /// Sentinel handle -1 meaning no device is open; IsOpen compares hDevice against it, and a
        /// failed native open is recognised by the same value.
        /// </summary>
        public static IntPtr HERROR = new IntPtr(-1);
        /// <summary>
        /// Native return value treated as failure by the close and channel-writing methods.
        /// </summary>
        public static int IERROR = -1;
        /// <summary>
        /// Starts at HERROR, so IsOpen stays false until OpenDevice stores a real handle; being
        /// public and static, every caller works on this one device.
        /// </summary>
        public static IntPtr hDevice = HERROR;

        /// <summary>
        /// 32-bit bindings to FY6450L.DLL; the _x64 group below binds the same entry points in
        /// FY6450L_64.dll, and only the wrapper methods choose between them.
        /// </summary>
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_OpenDevice", CharSet = CharSet.Auto)]
        private static extern IntPtr FY6450L_OpenDevice_x86(int Devnum);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_CloseDevice", CharSet = CharSet.Auto)]
        private static extern int FY6450L_CloseDevice_x86(IntPtr hDevice);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_DI", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DI_x86(IntPtr hDevice);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_DI_Bit", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DI_Bit_x86(IntPtr hDevice, int dich);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_DO", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DO_x86(IntPtr hDevice, int dodata);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_DO_Bit", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DO_Bit_x86(IntPtr hDevice, int dochdata, int doch);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_EEPROM_WR", CharSet = CharSet.Auto)]
        private static extern int FY6450L_EEPROM_WR_x86(IntPtr hDevice, int wadr, int wdata);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_EEPROM_RD", CharSet = CharSet.Auto)]
        private static extern int FY6450L_EEPROM_RD_x86(IntPtr hDevice, int radr);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_CNT_Rest", CharSet = CharSet.Auto)]
        public static extern int FY6450L_CNT_Rest_x86(IntPtr hDevice, int cntch, int cpol);
        [DllImport("FY6450L.DLL", EntryPoint = "FY6450L_CNT_Read", CharSet = CharSet.Auto)]
        public static extern int FY6450L_CNT_Read_x86(IntPtr hDevice, int cntch, int[] cdata);
        
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_OpenDevice", CharSet = CharSet.Auto)]
        private static extern IntPtr FY6450L_OpenDevice_x64(int Devnum);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_CloseDevice", CharSet = CharSet.Auto)]
        private static extern int FY6450L_CloseDevice_x64(IntPtr hDevice);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_DI", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DI_x64(IntPtr hDevice);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_DI_Bit", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DI_Bit_x64(IntPtr hDevice, int dich);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_DO", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DO_x64(IntPtr hDevice, int dodata);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_DO_Bit", CharSet = CharSet.Auto)]
        private static extern int FY6450L_DO_Bit_x64(IntPtr hDevice, int dochdata, int doch);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_EEPROM_WR", CharSet = CharSet.Auto)]
        private static extern int FY6450L_EEPROM_WR_x64(IntPtr hDevice, int wadr, int wdata);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_EEPROM_RD", CharSet = CharSet.Auto)]
        private static extern int FY6450L_EEPROM_RD_x64(IntPtr hDevice, int radr);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_CNT_Rest", CharSet = CharSet.Auto)]
        public static extern int FY6450L_CNT_Rest_x64(IntPtr hDevice, int cntch, int cpol);
        [DllImport("FY6450L_64.dll", EntryPoint = "FY6450L_CNT_Read", CharSet = CharSet.Auto)]
        public static extern int FY6450L_CNT_Read_x64(IntPtr hDevice, int cntch, int[] cdata);
        /// <summary>
        /// Reflects only the stored handle and does not query the hardware.
        /// </summary>
        public static bool IsOpen
        {
            get
            {
                return hDevice != HERROR;
            }
        }

        public static bool OpenDevice()
        {
            try
            {
                // Releases any previous handle first; its result is ignored, so opening proceeds
                // whether or not a device was open.
                CloseDevice();
                // A failed open returns HERROR, which is stored as is, so IsOpen reads false
                // afterwards.
                hDevice = FY6450L_OpenDevice(0);
                if (hDevice != HERROR) return true;
            }
            catch (Exception e)
            {
                ZCLogger.SaveError(e);
            }
            return false;
        }

        public static bool CloseDevice()
        {
            try
            {
                // The handle is reset to HERROR and true is returned only when a device is open
                // and the native close does not return -1; otherwise hDevice keeps its value and
                // false is returned.
                if (IsOpen && IERROR != FY6450L_CloseDevice(hDevice))
                {
                    hDevice = HERROR;
                    return true;
                }                
            }
            catch (Exception e)
            {

                ZCLogger.SaveError(e);
            }
            return false;
        }

        public static bool OpenIOCH(int iCH)
        {
            try
            {
                // The && chain short-circuits, so with the device closed or a channel such as 4 or
                // -1 the library is never called and false is returned; 1 is the level written to
                // channel iCH.
                if (IsOpen && iCH >= 0 && iCH <= 3 && IERROR !=  FY6450L_DO_Bit(hDevice, 1, iCH))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ZCLogger.SaveError(e);
            }
            return false;
        }

        public static bool CloseIOCH(int iCH)
        {
            try
            {
                // Same checks as OpenIOCH, but writes level 0 to the channel.
                if (IsOpen && iCH >= 0 && iCH <= 3 && IERROR != FY6450L_DO_Bit(hDevice, 0, iCH))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ZCLogger.SaveError(e);
            }
            return false;
        }

        public static bool PluseIOCH(int iCH, int iPluseTime)
        {
            try
            {
                // Sets the channel to 1, blocks the calling thread for iPluseTime milliseconds,
                // then sets it back to 0. If the first write fails, the sleep and the reset are
                // skipped.
                if (IsOpen && iCH >= 0 && iCH <= 3 && IERROR != FY6450L_DO_Bit(hDevice, 1, iCH))
                {
                    // A negative time other than -1 makes Thread.Sleep throw; the exception is
                    // logged and false is returned after the channel was already set to 1.
                    Thread.Sleep(iPluseTime);
                    // If this reset write fails, false is returned even though the channel was set
                    // to 1 earlier.
                    if(IERROR !=  FY6450L_DO_Bit(hDevice, 0, iCH))
                        return true;
                }
            }
            catch (Exception e)
            {
                ZCLogger.SaveError(e);
            }
            return false;
        }

        public static FY6450LIOStatus CheckIOCHStatus(int iCH)
        {
            try
            {
                // Checks the same device state and channel range as the write methods; a failed
                // check falls through to Unknown.
                if (IsOpen && iCH >= 0 && iCH <= 3 )
                {
                    var result = FY6450L_DI_Bit(hDevice, iCH);
                    // Any other return value, including -1, falls through to Unknown.
                    if (result == 0) return FY6450LIOStatus.OFF;
                    if (result == 1) return FY6450LIOStatus.ON;                    
                }
            }
            catch (Exception e)
            {
                ZCLogger.SaveError(e);
            }
            return FY6450LIOStatus.Unknown;
        }

        public static IntPtr FY6450L_OpenDevice(int Devnum)
        {
            // Four-byte pointers mean a 32-bit process and FY6450L.DLL; otherwise FY6450L_64.dll
            // is used. P/Invoke loads a DLL at its first call, so only the matching library has to
            // be present.
            if (IntPtr.Size == 4)
                return FY6450L_OpenDevice_x86(Devnum);
            return FY6450L_OpenDevice_x64(Devnum);
        }

        public static int FY6450L_CloseDevice(IntPtr hDevice)
        {
            if (IntPtr.Size == 4)
                return FY6450L_CloseDevice_x86(hDevice);
            return FY6450L_CloseDevice_x64(hDevice);
        }

        public static int FY6450L_DI(IntPtr hDevice)
        {
            if (IntPtr.Size == 4)
                return FY6450L_DI_x86(hDevice);
            return FY6450L_DI_x64(hDevice);
        }


        public static int FY6450L_DI_Bit(IntPtr hDevice, int dich)
        {
            if (IntPtr.Size == 4)
                return FY6450L_DI_Bit_x86(hDevice, dich);
            return FY6450L_DI_Bit_x64(hDevice, dich);
        }


        public static int FY6450L_DO(IntPtr hDevice, int dodata)
        {
            if (IntPtr.Size == 4)
                return FY6450L_DO_x86(hDevice, dodata);
            return FY6450L_DO_x64(hDevice, dodata);
        }


        /// <summary>
        /// dochdata is the level written and doch the channel; OpenIOCH passes (1, iCH) and
        /// CloseIOCH passes (0, iCH).
        /// </summary>
        public static int FY6450L_DO_Bit(IntPtr hDevice, int dochdata, int doch)
        {
            if (IntPtr.Size == 4)
                return FY6450L_DO_Bit_x86(hDevice, dochdata, doch);
            return FY6450L_DO_Bit_x64(hDevice, dochdata, doch);
        }

        public static int FY6450L_EEPROM_WR(IntPtr hDevice, int wadr, int wdata)
        {
            if (IntPtr.Size == 4)
                return FY6450L_EEPROM_WR_x86(hDevice, wadr, wdata);
            return FY6450L_EEPROM_WR_x64(hDevice, wadr, wdata);
        }


        public static int FY6450L_EEPROM_RD(IntPtr hDevice, int radr)
        {
            if (IntPtr.Size == 4)
                return FY6450L_EEPROM_RD_x86(hDevice, radr);
            return FY6450L_EEPROM_RD_x64(hDevice, radr);
        }

        public static int FY6450L_CNT_Rest(IntPtr hDevice, int cntch, int cpol)
        {
            if (IntPtr.Size == 4)
                return FY6450L_CNT_Rest_x86(hDevice, cntch, cpol);
            return FY6450L_CNT_Rest_x64(hDevice, cntch, cpol);
        }

        public static int FY6450L_CNT_Read(IntPtr hDevice, int cntch, int[] cdata)
        {
            if (IntPtr.Size == 4)
                return FY6450L_CNT_Read_x86(hDevice, cntch, cdata);
            return FY6450L_CNT_Read_x64(hDevice, cntch, cdata);
        }
    }
}
