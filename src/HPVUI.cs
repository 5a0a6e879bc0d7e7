using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
// COM visible user control
namespace LorveVel
{
    /// <summary>
    /// The CLSID that hosts register and create this control by, so changing it breaks existing
    /// registrations.
    /// </summary>
    [Guid("5564bd5d-1d6b-5e9b-b635-2a046951c0db")]
    public class HPVUI : UserControl, IObjectSafety
    {
        //
        // API
        //
        [DllImport("HikPluginWidget.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HPW_CreatePluginWidget(ref HPWInputParam pHPWInputParam);

        /// <summary>
        /// Shows the widget inside hWnd; iHandle must be a value returned by
        /// HPW_CreatePluginWidget.
        /// </summary>
        [DllImport("HikPluginWidget.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int HPW_ShowPluginWidget(IntPtr hWnd, int iHandle);

        [DllImport("HikPluginWidget.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void HPW_DestroyPluginWidget(int iHandle);

        /// <summary>
        /// Interface IDs that GetSafetyOption recognizes; any other IID gets E_NOINTERFACE.
        /// </summary>
        private const string _IID_IDispatch = " {00020400-0000-0000-C000-000000000046} ";
        private const string _IID_IDispatchEx = " {a6ef9860-c720-11d0-9337-00a0c90dcaa9} ";
        private const string _IID_IPersistStorage = " {0000010A-0000-0000-C000-000000000046} ";
        private const string _IID_IPersistStream = " {00000109-0000-0000-C000-000000000046} ";
		private const string _IID_IPersistPropertyBag = " {37D84F60-42CB-11CE-8135-00AA004BB851} ";

        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        // Data Signature
        public enum PLUGIN_TYPE
        {
            PLUGIN_TYPE_IPRP = 0,
            PLUGIN_TYPE_TELVITIA = 1,
        }

        public enum UI_TYPE
        {
            UI_TYPE_VIDEO = 0,
            UI_TYPE_INTERCOM = 1,
            UI_TYPE_ALARM = 2,
            UI_TYPE_SPEAKER = 3,
        }

        public enum DEVICE_SOURCE
        {
            SOURCE_IPRP = 0,
            SOURCE_HPP = 1,
            SOURCE_LAN = 2,
        }

        public enum LANGUAGE_TYPE
        {
            LANGUAGE_EN = 0,
            LANGUAGE_ES = 1
        }

        /// <summary>
        /// Passed by ref to HPW_CreatePluginWidget with sequential layout, so field order, enum
        /// numbers and SizeConst values define the native struct and none may be reordered or
        /// resized. Each bool marshals as a 4-byte BOOL, and a string longer than its SizeConst is
        /// cut to fit.
        /// </summary>
        public struct HPWInputParam
        {
            public PLUGIN_TYPE iPluginType;                               // 插件模式
            public UI_TYPE iUIType;                                       // 界面类型

            public DEVICE_SOURCE iDeviceSource;                           // 设备来源
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szAddress;                                      // 地址
            public int iPort;                                             // 端口
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szUserName;                                     // 用户名或目录名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPassword;                                     // 密码
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szARCID;                                        // 设备验证码
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevSerial;                                    // 设备序列号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string szAccountID;                                    // 平台账号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 125)]
            public string szChannels;                                     // 通道索引
            public int iZoneNo;                                           // 防区号
            public int iDeviceNo;                                         // 设备号

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szStreamKey;                                    // 通讯密钥

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szAlarmTime;                                    // 报警时间

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szAlarmINFO;                                    // 报警信息

            public bool bAutoPlayback;                                    // 是否自动回放报警前后一分钟视频
            public bool bDisplayChannelPane;                              // 是否显示通道面板
            public bool bSyncPCTime;                                      // 防区报警列表已选中的时间同步本地电脑时间
            public bool bAutoTalk;                                        // 自动开启对讲（仅单个呼叫才生效）
            public bool bHTTPS;                                           // HTTPS协议
            public bool bHidePlatfConfig;                                 // 是否隐藏平台配置界面
            public bool bUTCTime;                                         // 开启UTC时间

            public bool bAlarmOutput;                                     // 是否开启报警输出
            
            public LANGUAGE_TYPE iLanguage;                               // 界面语言
        };

        /// <summary>
        /// -1 means no widget exists; HPW_CreatePluginWidget also returns -1 when it fails.
        /// </summary>
        private int m_iHandle = -1;

        // Set by the host through SetInterfaceSafetyOptions; nothing is claimed before it asks.
        private bool _fSafeForScripting = false;
        private bool _fSafeForInitializing = false;

        private System.ComponentModel.IContainer components = null;

        public HPVUI()
        {
            //主要控件及变量初始化
            InitializeComponent();
        }

        ~HPVUI()
        {
           
        }

        protected override void Dispose(bool disposing)
        {
            // Runs outside the disposing check, so the native widget is destroyed both on
            // Dispose() and on finalization.
            HPW_DestroyPluginWidget(m_iHandle);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // HPVUI
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HPVUI";
            this.Size = new System.Drawing.Size(1125, 530);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the time as six fields joined by "-", "-", " ", ":", ":", with fields 1 to 5
        /// padded to two characters and field 0 copied as is; e.g. "X-1-5 8:3:9" becomes "X-01-05
        /// 08:03:09". With fewer than six fields it shows an error box, returns false and leaves
        /// strAlarmTime unchanged.
        /// </summary>
        public static bool parseAlarmTime(ref string strAlarmTime, string strTime)
        {
            string[] strs_time;
            // Any of '-', ' ' or ':' ends a field, so the repeated separators in the array add
            // nothing. Adjacent separators give an empty field, and fields past the sixth are
            // dropped.
            strs_time = strTime.Split(new char[] { '-', '-', ' ', ':', ':' });

            if (strs_time.Length < 6)
            {
                MessageBox.Show("Invalid Time", "Error");
                return false;
            }

            for (int i = 1; i < 6; i++)
            {
                // An empty field becomes "0"; fields of two or more characters are kept whole.
                if (strs_time[i].Length < 2)
                {
                    strs_time[i] = "0" + strs_time[i];
                }
            }

            strAlarmTime = strs_time[0] + "-" + strs_time[1] + "-" + strs_time[2] + " " + strs_time[3] + ":" + strs_time[4] + ":" + strs_time[5];

            return true;
        }

        /// <summary>
        /// Builds the plugin parameters from the address and an '&amp;'-separated options string,
        /// then replaces any widget already shown. The mode is picked by the first flag found as a
        /// substring: enableAlarmDevicePlugin=1, then isTalk=1, then enableSpeakerPlugin=1,
        /// otherwise video. Returns false only when the widget cannot be created.
        /// </summary>
        public bool HVP_StartWork(string strAddress, string strOptions, string strAlarmTime)
        {
            HPWInputParam HPWInput = new HPWInputParam();

            HPWInput.iPluginType = PLUGIN_TYPE.PLUGIN_TYPE_TELVITIA;
            HPWInput.bUTCTime = false;

            HPWInput.bSyncPCTime = false;

            HPWInput.bHTTPS = false;
            HPWInput.bHidePlatfConfig = false;

            if (strOptions.Contains("enableAlarmDevicePlugin=1"))
            {
                // 报警管理接入
                this.Width = 1680;
                this.Height = 730;

                HPWInput.iUIType = UI_TYPE.UI_TYPE_ALARM;

                HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_IPRP;
            }
            else if (strOptions.Contains("isTalk=1"))
            {
                // 对讲接入
                this.Width = 860;
                this.Height = 730;

                HPWInput.iUIType = UI_TYPE.UI_TYPE_INTERCOM;
                HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_HPP;

                if (strOptions.Contains("isAutoTalk=1"))
                {
                    HPWInput.bAutoTalk = true;
                }

                // "Camera_ID1=" and the other numbered keys do not contain "Camera_ID=", so this
                // finds only the plain key. Its value runs to the next '&' or the end.
                int index = strOptions.IndexOf("Camera_ID=");
                if (index != -1)
                {
                    string strChannel = strOptions.Substring(index + 10);
                    int z = strChannel.IndexOf("&");
                    if (z != -1)
                    {
                        HPWInput.szChannels = strChannel.Substring(0, z);
                    }
                    else
                    {
                        HPWInput.szChannels = strChannel;
                    }
                }
            }
            else if (strOptions.Contains("enableSpeakerPlugin=1"))
            {
                // 广播管理接入
                this.Width = 600;
                this.Height = 680;

                HPWInput.iUIType = UI_TYPE.UI_TYPE_SPEAKER;
                if (strOptions.Contains("account="))
                {
                    HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_IPRP;
                }
                else
                {
                    HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_HPP;
                }
            }
            else
            {
                // 视频接入
                HPWInput.iUIType = UI_TYPE.UI_TYPE_VIDEO;
                HPWInput.bAlarmOutput = true;

                HPWInput.bAutoPlayback = false;
                if (strOptions.Contains("displaychannelpane=1"))
                {
                    this.Width = 1700;
                    this.Height = 730;
                    HPWInput.bDisplayChannelPane = true;
                }
                else
                {
                    this.Width = 1490;
                    this.Height = 730;
                    HPWInput.bDisplayChannelPane = false;
                }

                if (strOptions.Contains("account="))
                {
                    HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_IPRP;
                }
                else
                {
                    // The first 9 characters are skipped before looking for '/', so a '/' within
                    // them does not select SOURCE_HPP. Addresses shorter than 9 characters are
                    // checked whole.
                    string strAddr = (strAddress.Length < 9) ? strAddress : strAddress.Substring(9);
                    if (strAddr.Contains("/"))
                    {
                        HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_HPP;
                    }
                    else
                    {
                        HPWInput.iDeviceSource = DEVICE_SOURCE.SOURCE_LAN;
                    }
                }

                // Takes the plain key only; the numbered keys are read just when it is absent.
                int index = strOptions.IndexOf("Camera_ID=");
                if (index != -1)
                {
                    string strChannel = strOptions.Substring(index + 10);
                    int z = strChannel.IndexOf("&");
                    if (z != -1)
                    {
                        HPWInput.szChannels = strChannel.Substring(0, z);
                    }
                    else
                    {
                        HPWInput.szChannels = strChannel;
                    }
                }
                else
                {
                    // Values are appended in key order 1 to 9, not in the order they appear, each
                    // followed by a comma; e.g. "Camera_ID2=5&Camera_ID1=3" gives "3,5".
                    string temp = "";
                    int cameraIndex1 = strOptions.IndexOf("Camera_ID1=");
                    if (cameraIndex1 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex1 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex2 = strOptions.IndexOf("Camera_ID2=");
                    if (cameraIndex2 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex2 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex3 = strOptions.IndexOf("Camera_ID3=");
                    if (cameraIndex3 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex3 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex4 = strOptions.IndexOf("Camera_ID4=");
                    if (cameraIndex4 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex4 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex5 = strOptions.IndexOf("Camera_ID5=");
                    if (cameraIndex5 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex5 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex6 = strOptions.IndexOf("Camera_ID6=");
                    if (cameraIndex6 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex6 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex7 = strOptions.IndexOf("Camera_ID7=");
                    if (cameraIndex7 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex7 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex8 = strOptions.IndexOf("Camera_ID8=");
                    if (cameraIndex8 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex8 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    int cameraIndex9 = strOptions.IndexOf("Camera_ID9=");
                    if (cameraIndex9 != -1)
                    {
                        string strChannel = strOptions.Substring(cameraIndex9 + 11);
                        int z = strChannel.IndexOf("&");
                        if (z != -1)
                        {
                            temp = temp + strChannel.Substring(0, z) + ",";
                        }
                        else
                        {
                            temp = temp + strChannel + ",";
                        }
                    }

                    // Drops the trailing comma; with no numbered keys szChannels is the empty
                    // string.
                    if (temp.Length > 0)
                    {
                        temp = temp.Substring(0, temp.Length - 1);
                    }
                    HPWInput.szChannels = temp;
                }
            }

            if (DEVICE_SOURCE.SOURCE_HPP == HPWInput.iDeviceSource)
            {
                // SOURCE_HPP addresses split at ".com/": "x.com/AB" gives szAddress "x.com" and
                // szDevSerial "AB". Without ".com/" both stay null.
                int index = strAddress.IndexOf(".com/");
                if (index != -1)
                {
                    HPWInput.szAddress = strAddress.Substring(0, index + 4);
                    HPWInput.szDevSerial = strAddress.Substring(index + 5);
                }
            }
            else
            {
                string strTemp;
                // Any scheme up to "://" is removed before host and port are split.
                int indexTemp = strAddress.IndexOf("://");
                if (indexTemp != -1)
                {
                    strTemp = strAddress.Substring(indexTemp + 3);
                }
                else
                {
                    strTemp = strAddress;
                }

                // The text after the first ':' must be only digits, else Convert.ToInt32 throws.
                // With no ':' iPort stays 0.
                int index = strTemp.IndexOf(":");
                if (index != -1)
                {
                    string strPort = strTemp.Substring(index + 1);
                    HPWInput.szAddress = strTemp.Substring(0, index);
                    HPWInput.iPort = Convert.ToInt32(strPort);
                }
                else
                {
                    HPWInput.szAddress = strTemp;
                }
            }
            
            // account= and secretkey= each take the value up to the next '&' or the end; an absent
            // key leaves its field null.
            int index1 = strOptions.IndexOf("account=");
            if (index1 != -1)
            {
                string strAccount = strOptions.Substring(index1 + 8);
                int index2 = strAccount.IndexOf("&");
                if (index2 != -1)
                {
                    HPWInput.szAccountID = strAccount.Substring(0, index2);
                }
                else
                {
                    HPWInput.szAccountID = strAccount;
                }
            }

            int index3 = strOptions.IndexOf("secretkey=");
            if (index3 != -1)
            {
                string strKey = strOptions.Substring(index3 + 10);
                int index4 = strKey.IndexOf("&");
                if (index4 != -1)
                {
                    HPWInput.szStreamKey = strKey.Substring(0, index4);
                }
                else
                {
                    HPWInput.szStreamKey = strKey;
                }
            }

            // Only the video mode uses strAlarmTime. The result is not checked, so an invalid time
            // shows the error box and startup continues with szAlarmTime null.
            if (HPWInput.iUIType == UI_TYPE.UI_TYPE_VIDEO)
            {
                parseAlarmTime(ref HPWInput.szAlarmTime, strAlarmTime);
            }

            HPWInput.iLanguage = LANGUAGE_TYPE.LANGUAGE_EN;

            // The old widget goes first, so a repeated call leaves only the new one alive.
            if (m_iHandle != -1)
            {
                HPW_DestroyPluginWidget(m_iHandle);
            }

            m_iHandle = HPW_CreatePluginWidget(ref HPWInput);
            if (m_iHandle != -1)
            {
                // Reading this.Handle creates the control's window if needed, so the widget always
                // has a parent. The mode-specific Width and Height are already set at this point.
                HPW_ShowPluginWidget(this.Handle, m_iHandle);
            }
            else
            {
                return false;
            }

            return true;
        }

        #region IObjectSafety Members
        // Scripting goes through IDispatch or IDispatchEx, initializing through the IPersist interfaces.
        private static int GetSafetyOption(Guid riid)
        {
            if (riid == new Guid(_IID_IDispatch) || riid == new Guid(_IID_IDispatchEx))
            {
                return INTERFACESAFE_FOR_UNTRUSTED_CALLER;
            }
            if (riid == new Guid(_IID_IPersistStorage) || riid == new Guid(_IID_IPersistStream) || riid == new Guid(_IID_IPersistPropertyBag))
            {
                return INTERFACESAFE_FOR_UNTRUSTED_DATA;
            }
            throw new COMException("No safety options for this interface", E_NOINTERFACE);
        }

        public void GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // Each interface supports its one option, enabled only once the host has set it.
            pdwSupportedOptions = GetSafetyOption(riid);
            // The returned flag tells the two kinds apart: CALLER reads _fSafeForScripting and
            // DATA reads _fSafeForInitializing.
            bool bEnabled = (pdwSupportedOptions == INTERFACESAFE_FOR_UNTRUSTED_CALLER) ? _fSafeForScripting : _fSafeForInitializing;
            pdwEnabledOptions = bEnabled ? pdwSupportedOptions : 0;
        }

        public void SetInterfaceSafetyOptions(ref Guid riid, int pdwSupportedOptions, int pdwEnabledOptions)
        {
            int iOption = GetSafetyOption(riid);
            // The mask may hold only this interface's own flag; e.g. for IDispatch (flag 1) a mask
            // of 3 leaves bit 2 and fails with E_FAIL.
            if ((pdwSupportedOptions & ~iOption) != 0)
            {
                throw new COMException("Safety option not supported for this interface", E_FAIL);
            }
            // A zero mask changes nothing; otherwise the enabled bit sets or clears the one stored
            // flag.
            if (pdwSupportedOptions != 0)
            {
                bool bEnabled = (pdwEnabledOptions & iOption) != 0;
                if (iOption == INTERFACESAFE_FOR_UNTRUSTED_CALLER)
                {
                    _fSafeForScripting = bEnabled;
                }
                else
                {
                    _fSafeForInitializing = bEnabled;
                }
            }
        }
        #endregion
    }
}
