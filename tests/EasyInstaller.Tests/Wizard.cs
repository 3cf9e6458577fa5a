using System;
using System.Diagnostics;
using System.Reflection;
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
        /// Pumps messages until the page is no longer <paramref name="page"/> or the time is up,
        /// and returns the page then shown.
        /// </summary>
        public string Leave(string page, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Current == page && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return Current;
        }

        public void Dispose()
        {
            if (!Form.IsDisposed) Form.Close();
            Application.DoEvents();
        }
    }
}
