using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// NAS_Status is static and the stand-in devices share UDP port 14675: no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyInstaller.Tests
{
    /// <summary>
    /// A shown Form1, driven through its own handlers by reflection, as its controls call them.
    /// </summary>
    public sealed class Wizard : IDisposable
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly Form1 Form = new Form1();

        public Wizard()
        {
            Form.Show();
            Application.DoEvents();
        }

        public string Current
        {
            get { return Field<string>("current"); }
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, Members).GetValue(Form);
        }

        public void Call(string method, params object[] args)
        {
            typeof(Form1).GetMethod(method, Members).Invoke(Form, args);
        }

        /// <summary>
        /// Calls a click handler as the label's Click event does.
        /// </summary>
        public void Click(string handler)
        {
            Call(handler, Field<Label>(handler.Replace("_Click", "")), EventArgs.Empty);
        }

        /// <summary>
        /// Waits until the page is no longer <paramref name="page"/> and Form1's worker thread has
        /// ended, or the time is up, and returns the page then shown. Messages are pumped only while
        /// no worker runs or a timer needs them: the worker sets controls directly, and libgdiplus
        /// under Mono crashes when it draws at the same time.
        /// </summary>
        public string Leave(string page, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while ((Current == page || Working) && watch.Elapsed.TotalSeconds < seconds)
            {
                if (!Working || Field<System.Windows.Forms.Timer>("scanTimer").Enabled || Field<System.Windows.Forms.Timer>("formatTimer").Enabled)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(20);
            }
            Application.DoEvents();
            return Current;
        }

        bool Working
        {
            get
            {
                Thread worker = Field<Thread>("LoadingThread");
                return worker != null && worker.IsAlive;
            }
        }

        /// <summary>
        /// Lists a device on p2 as discovery() does when it announces, and shows p2.
        /// </summary>
        public void List(string ip, string name)
        {
            Call("newRow", ip, name, "WORKGROUP", "1.0.0", Nas.Model);
            Call("p2");
        }

        public void Select(int row)
        {
            DataGridView grid = Field<DataGridView>("GridView1");
            grid.CurrentCell = grid.Rows[row].Cells[0];
        }

        /// <summary>
        /// Lists one device, checks it with Next on p2 and returns the page that the check shows.
        /// </summary>
        public string Check(string ip, string name)
        {
            List(ip, name);
            Select(0);
            Click("next_Click");
            return Leave("p2", 20);
        }

        /// <summary>
        /// Waits for the message box that the worker thread shows, closes it and waits for the worker
        /// to end; false if no box came.
        /// </summary>
        public bool CloseMessageBox(int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                foreach (Form box in Application.OpenForms)
                {
                    if (box != Form)
                    {
                        box.Invoke(new Action(box.Close));
                        Field<Thread>("LoadingThread").Join(seconds * 1000);
                        return true;
                    }
                }
                Thread.Sleep(20);
            }
            return false;
        }

        public void Dispose()
        {
            if (!Form.IsDisposed) Form.Close();
            Application.DoEvents();
        }
    }

    /// <summary>
    /// Stand-in devices for the tests, on loopback addresses of this machine.
    /// </summary>
    public static class Nas
    {
        /// <summary>The model text that discovery() accepts.</summary>
        public const string Model = "GNS-1001";

        public static NasDevice.Device Start(params string[] settings)
        {
            NasDevice.Device device = new NasDevice.Device(settings);
            device.Start();
            return device;
        }
    }
}
