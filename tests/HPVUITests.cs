using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace LorveVel.Tests
{
    // HPW_LOG is process-wide, so every test that reads the stand-in's lines stays in this one class.
    public class HPVUITests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test logs to its own file.
        /// GetTempFileName creates the file empty, so the first ReadAllLines reads zero lines
        /// instead of throwing.
        /// </summary>
        private readonly string m_strLog = Path.GetTempFileName();

        public HPVUITests()
        {
            // This is set in the constructor so it is in place before any test creates a control.
            Environment.SetEnvironmentVariable("HPW_LOG", m_strLog);
        }

        public void Dispose()
        {
            // The variable is cleared before the file is deleted so no later test inherits this
            // path. The next constructor sets a fresh one.
            Environment.SetEnvironmentVariable("HPW_LOG", null);
            File.Delete(m_strLog);
        }

        private static Dictionary<string, string> Fields(string strLine)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // A value may be double-quoted to hold spaces, and the quotes are trimmed: `a=1 b="x
            // y"` gives a→"1", b→"x y". A bare `""` gives an empty string. A repeated key keeps
            // its last value.
            foreach (Match match in Regex.Matches(strLine, "(\\w+)=(\"[^\"]*\"|\\S+)"))
            {
                fields[match.Groups[1].Value] = match.Groups[2].Value.Trim('"');
            }
            return fields;
        }

        // Starts the control as a page's script does and returns the fields of the stand-in's create line.
        private Dictionary<string, string> Start(HPVUI control, string strAddress, string strOptions, string strAlarmTime)
        {
            // Earlier Start calls in the same test have already logged lines. Only the lines added
            // by this call are checked, so a second control skips the first one's two lines.
            int iSkip = File.ReadAllLines(m_strLog).Length;
            Assert.True(control.HVP_StartWork(strAddress, strOptions, strAlarmTime));
            string[] lines = File.ReadAllLines(m_strLog).Skip(iSkip).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("HPW_CreatePluginWidget ", lines[0]);
            Assert.StartsWith("HPW_ShowPluginWidget ", lines[1]);
            Dictionary<string, string> create = Fields(lines[0]);
            // The show call must target the handle that create returned.
            Assert.Equal(create["return"], Fields(lines[1])["iHandle"]);
            Assert.Equal("1", create["iPluginType"]);
            return create;
        }

        [Fact]
        public void VideoTakesItsSourceFromAddressAndOptions()
        {
            using (HPVUI control = new HPVUI())
            {
                // Camera_ID1 and Camera_ID3 are joined in order as "1,3", and the single-digit
                // date and time parts are zero-padded.
                Dictionary<string, string> create = Start(control, "http://127.0.0.1:8000", "displaychannelpane=1&Camera_ID1=1&Camera_ID3=3&secretkey=abc", "2024-1-5 3:4:5");
                Assert.Equal("0", create["iUIType"]);
                Assert.Equal("2", create["iDeviceSource"]);
                Assert.Equal("127.0.0.1", create["szAddress"]);
                Assert.Equal("8000", create["iPort"]);
                Assert.Equal("1,3", create["szChannels"]);
                Assert.Equal("abc", create["szStreamKey"]);
                Assert.Equal("2024-01-05 03:04:05", create["szAlarmTime"]);
                Assert.Equal("1", create["bDisplayChannelPane"]);
                Assert.Equal("1", create["bAlarmOutput"]);
                // Each mode and source gives its own control size: 1700×730 here, 1490×730 with a
                // device serial.
                Assert.Equal(new System.Drawing.Size(1700, 730), control.Size);
            }

            using (HPVUI control = new HPVUI())
            {
                // The path after the host becomes the device serial. The address keeps only the
                // scheme and host, and no port field is checked.
                Dictionary<string, string> create = Start(control, "https://demo.example.com/ABC123", "Camera_ID=2", "2024-01-05 10:00:00");
                Assert.Equal("1", create["iDeviceSource"]);
                Assert.Equal("https://demo.example.com", create["szAddress"]);
                Assert.Equal("ABC123", create["szDevSerial"]);
                Assert.Equal("2", create["szChannels"]);
                Assert.Equal(new System.Drawing.Size(1490, 730), control.Size);
            }

            using (HPVUI control = new HPVUI())
            {
                // With an account option the source stays 0 (platform) even over https.
                Dictionary<string, string> create = Start(control, "https://127.0.0.1:443", "account=acc1", "2024-01-05 10:00:00");
                Assert.Equal("0", create["iDeviceSource"]);
                Assert.Equal("127.0.0.1", create["szAddress"]);
                Assert.Equal("443", create["iPort"]);
                Assert.Equal("acc1", create["szAccountID"]);
            }
        }

        [Fact]
        public void IntercomCallsTheDeviceWithoutAlarmTime()
        {
            using (HPVUI control = new HPVUI())
            {
                Dictionary<string, string> create = Start(control, "https://demo.example.com/ABC123", "isTalk=1&isAutoTalk=1&Camera_ID=2", "");
                Assert.Equal("1", create["iUIType"]);
                Assert.Equal("1", create["iDeviceSource"]);
                Assert.Equal("https://demo.example.com", create["szAddress"]);
                Assert.Equal("ABC123", create["szDevSerial"]);
                Assert.Equal("1", create["bAutoTalk"]);
                Assert.Equal("2", create["szChannels"]);
                // StartWork accepts an empty alarm time in intercom mode, while parseAlarmTime
                // alone rejects "".
                Assert.Equal("", create["szAlarmTime"]);
                Assert.Equal(new System.Drawing.Size(860, 730), control.Size);
            }
        }

        [Fact]
        public void AlarmDeviceManagementUsesThePlatformAccount()
        {
            using (HPVUI control = new HPVUI())
            {
                Dictionary<string, string> create = Start(control, "http://127.0.0.1:7000", "enableAlarmDevicePlugin=1&account=acc1", "");
                Assert.Equal("2", create["iUIType"]);
                Assert.Equal("0", create["iDeviceSource"]);
                Assert.Equal("127.0.0.1", create["szAddress"]);
                Assert.Equal("7000", create["iPort"]);
                Assert.Equal("acc1", create["szAccountID"]);
                Assert.Equal(new System.Drawing.Size(1680, 730), control.Size);
            }
        }

        [Fact]
        public void SpeakerTakesItsSourceFromTheAccount()
        {
            using (HPVUI control = new HPVUI())
            {
                Dictionary<string, string> create = Start(control, "http://127.0.0.1:7000", "enableSpeakerPlugin=1&account=acc1", "");
                Assert.Equal("3", create["iUIType"]);
                Assert.Equal("0", create["iDeviceSource"]);
                Assert.Equal("127.0.0.1", create["szAddress"]);
                Assert.Equal("7000", create["iPort"]);
                Assert.Equal(new System.Drawing.Size(600, 680), control.Size);
            }

            using (HPVUI control = new HPVUI())
            {
                Dictionary<string, string> create = Start(control, "https://demo.example.com/ABC123", "enableSpeakerPlugin=1", "");
                Assert.Equal("1", create["iDeviceSource"]);
                Assert.Equal("ABC123", create["szDevSerial"]);
            }
        }

        [Fact]
        public void AlarmTimeIsPaddedOrRefusedWithAMessage()
        {
            string strAlarmTime = null;
            Assert.True(HPVUI.parseAlarmTime(ref strAlarmTime, "2024-1-5 3:4:5"));
            Assert.Equal("2024-01-05 03:04:05", strAlarmTime);

            string strTitle = null;
            // A rejected time opens a modal message box that blocks the call. The WinForms timer
            // still ticks inside that modal loop, so it reads the box's title and closes it.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    if (Application.OpenForms.Count > 0)
                    {
                        Form form = Application.OpenForms[0];
                        strTitle = form.Text;
                        timer.Stop();
                        form.Close();
                    }
                };
                timer.Start();
                Assert.False(HPVUI.parseAlarmTime(ref strAlarmTime, ""));
            }
            // On failure the ref argument keeps its previous value.
            Assert.Equal("2024-01-05 03:04:05", strAlarmTime);
            Assert.Equal("Error", strTitle);
        }

        [Fact]
        public void ControlIsSafeOnlyForWhatTheHostSetsOnItsInterfaces()
        {
            Guid iidDispatch = new Guid("00020400-0000-0000-C000-000000000046");
            Guid iidPersistPropertyBag = new Guid("37D84F60-42CB-11CE-8135-00AA004BB851");
            Guid iidUnknown = new Guid("00000000-0000-0000-C000-000000000046");
            using (HPVUI control = new HPVUI())
            {
                IObjectSafety safety = control;
                int iSupported;
                int iEnabled;
                safety.GetInterfaceSafetyOptions(ref iidDispatch, out iSupported, out iEnabled);
                Assert.Equal(IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER, iSupported);
                // Nothing is enabled until the host sets options.
                Assert.Equal(0, iEnabled);

                // The host enables exactly the supported bits.
                safety.SetInterfaceSafetyOptions(ref iidDispatch, iSupported, iSupported);
                safety.GetInterfaceSafetyOptions(ref iidDispatch, out iSupported, out iEnabled);
                Assert.Equal(IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER, iEnabled);
                safety.GetInterfaceSafetyOptions(ref iidPersistPropertyBag, out iSupported, out iEnabled);
                Assert.Equal(IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA, iSupported);
                Assert.Equal(0, iEnabled);

                // Requesting an option the interface does not support fails. An interface the
                // control does not list fails with a different HRESULT.
                Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => safety.SetInterfaceSafetyOptions(ref iidDispatch, IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA, IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA)).ErrorCode);
                Assert.Equal(unchecked((int)0x80004002), Assert.Throws<COMException>(() => safety.GetInterfaceSafetyOptions(ref iidUnknown, out iSupported, out iEnabled)).ErrorCode);
            }
        }

        [Fact]
        public void StartWithoutAddressFailsAndShowsNothing()
        {
            using (HPVUI control = new HPVUI())
            {
                Assert.False(control.HVP_StartWork("", "enableAlarmDevicePlugin=1", ""));
                string[] lines = File.ReadAllLines(m_strLog);
                // Without an address create returns -1 and no show line follows.
                Assert.Single(lines);
                Assert.Equal("-1", Fields(lines[0])["return"]);
            }
        }

        [Fact]
        public void DisposeDestroysTheWidgetThatWasCreated()
        {
            // This control is not in a using block, so Dispose runs before the final log line is
            // read.
            HPVUI control = new HPVUI();
            string strHandle = Start(control, "http://127.0.0.1:8000", "Camera_ID1=1", "2024-1-5 3:4:5")["return"];
            control.Dispose();
            Assert.Equal("HPW_DestroyPluginWidget iHandle=" + strHandle, File.ReadAllLines(m_strLog).Last());
        }
    }
}
