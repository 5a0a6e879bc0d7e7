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

            // The browser asks the control to be safe to script through IDispatch before the page may call it.
            IObjectSafety safety = control;
            Guid iidDispatch = new Guid("00020400-0000-0000-C000-000000000046");
            int iSupported;
            int iEnabled;
            safety.GetInterfaceSafetyOptions(ref iidDispatch, out iSupported, out iEnabled);
            safety.SetInterfaceSafetyOptions(ref iidDispatch, iSupported, iSupported);
            safety.GetInterfaceSafetyOptions(ref iidDispatch, out iSupported, out iEnabled);
            Console.WriteLine("IObjectSafety supported options: " + iSupported + ", enabled options: " + iEnabled);

            bool bResult = control.HVP_StartWork(args[0], args[1], args[2]);
            Console.WriteLine("HVP_StartWork returned " + bResult + "; control size " + control.Width + "x" + control.Height);
            form.ClientSize = control.Size;

            // Closing the form disposes it and the control, which destroys the widget.
            Application.Run(form);
        }
    }
}
