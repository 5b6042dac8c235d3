/*
 * Works out once, in the constructor, which Windows CE family system the program runs on, and
 * exposes the result through MyOStype. A non-CE platform gives Unknown. On CE the platform type
 * string is read through SystemParametersInfo in coredll.dll; anything other than "PocketPC" gives
 * WinCE, and a PocketPC is mapped from its major, minor and build numbers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace BelveLio.utils
{
    /// <summary>
    /// Determines the Windows CE / Windows Mobile version the program runs on.
    /// </summary>
    public class OSinfo
    {
        // Determine the OS type
        public enum OStype { WinCE,
                               WinMob2003,	// PocketPC 2003 or later
                               WinMob2003SE,// PocketPC 2003 Second Edition
                               WinMob5_0,
                               WinMob6_0,
                               WinMob6_1,
                               WinMob6_1_4,
                               WinMob6_5,
                               WinMob6_5_3,
                               Unknown	};

        /// <summary>
        /// coredll.dll is a Windows CE library; the constructor calls through it only after
        /// confirming a WinCE platform.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo")]
        private static extern int SystemParametersInfo( int uiAction, int uiParam, StringBuilder pvParam, int fWinIni );

        /// <summary>
        /// Action code that asks SystemParametersInfo for the platform type string.
        /// </summary>
        private const int SPI_GETPLATFORMTYPE = 257;
        private OStype _myOStype = OStype.Unknown;
        public OSinfo()
        {
            OperatingSystem tos = Environment.OSVersion;
            if (tos.Platform == PlatformID.WinCE)
            {
                string cepType = GetPlatformType();
                // A failed query returns an empty string, which also lands in the WinCE branch.
                if (cepType == "PocketPC")
                {
                    // Version 4.20 maps to WinMob2003 and 4.21 to WinMob2003SE; other 4.x minors
                    // are Unknown.
                    if (tos.Version.Major == 4)
                    {
                        if (tos.Version.Minor == 20)
                            _myOStype = OStype.WinMob2003;
                        else if (tos.Version.Minor == 21)
                            _myOStype = OStype.WinMob2003SE;
                        else
                            _myOStype = OStype.Unknown;
                    }
                    else if (tos.Version.Major == 5)
                    {
                        if (tos.Version.Minor == 1)
                        {
                            _myOStype = OStype.WinMob5_0;
                        }
                        else if (tos.Version.Minor == 2)
                        {
                            // Build ranges are checked in ascending order, so the first threshold
                            // above the build wins: 5.2 build 21000 fails the first two tests and
                            // becomes WinMob6_1_4, and any build from 23090 up is WinMob6_5_3.
                            if (tos.Version.Build < 19202)
                            {
                                _myOStype = OStype.WinMob6_0;
                            }
                            else if (tos.Version.Build < 20757)
                            {
                                _myOStype = OStype.WinMob6_1;
                            }
                            else if (tos.Version.Build < 21234)
                            {
                                _myOStype = OStype.WinMob6_1_4;
                            }
                            else if (tos.Version.Build < 23090)
                            {
                                _myOStype = OStype.WinMob6_5;
                            }
                            else
                            {
                                _myOStype = OStype.WinMob6_5_3;
                            }
                        }
                        else
                        {
                            _myOStype = OStype.Unknown;
                        }
                    }
                    else
                    {
                        _myOStype = OStype.Unknown;
                    }
                }
                else
                {
                    _myOStype = OStype.WinCE;
                }
            }
            else
            {
                _myOStype = OStype.Unknown;
            }
        }
        public OStype MyOStype
        {
            get{return _myOStype;}
        }
        private string GetPlatformType() 
        { 
            StringBuilder sb = new StringBuilder(256); 
            // The buffer holds 256 characters and 255 is passed as its size; a nonzero return
            // means success, and anything else yields an empty string.
            if (SystemParametersInfo(SPI_GETPLATFORMTYPE, 255, sb, 0) != 0) 
            { 
                return sb.ToString();
            } 
            else 
            { 
                return ""; 
            } 
        } 
    }
}
