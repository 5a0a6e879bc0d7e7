using System;
using System.Windows.Forms;

namespace LorveVel.Example
{
    // Stands in for the browser page that hosts the control: usage is
    // HPVUIExample.exe <address> <options> <alarmTime>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Form form = new Form();
            HPVUI control = new HPVUI();
            form.Controls.Add(control);

            // The browser asks the control whether it is safe to script before the page may call it.
            IObjectSafety safety = control;
            int iSupported;
            int iEnabled;
            safety.GetInterfaceSafetyOptions(0, out iSupported, out iEnabled);
            Console.WriteLine("IObjectSafety supported options: " + iSupported + ", enabled options: " + iEnabled);
            safety.SetInterfaceSafetyOptions(0, iSupported, iEnabled);

            bool bResult = control.HVP_StartWork(args[0], args[1], args[2]);
            Console.WriteLine("HVP_StartWork returned " + bResult + "; control size " + control.Width + "x" + control.Height);
            form.ClientSize = control.Size;

            // Closing the form disposes it and the control, which destroys the widget.
            Application.Run(form);
        }
    }
}
