/*
 * Drives a shown wizard from p2 back to p1 with the Back handler, then sends Enter released to the
 * language box. It expects the scan timer to start and the Next label to hide. Finally the Finish
 * handler must dispose the form.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EasyInstaller.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void BackEnterAndFinishMoveThroughTheWizard()
        {
            using (Wizard wizard = new Wizard())
            {
                wizard.Call("p2");
                wizard.Click("back_Click");
                Assert.Equal("p1", wizard.Current);

                // Enter released in the language box, which has the focus on p1, goes through the
                // form's key preview to Form1_KeyUp.
                ComboBox language = wizard.Field<ComboBox>("language");
                Message enter = Message.Create(language.Handle, 0x0101 /* WM_KEYUP */, (IntPtr)Keys.Return, IntPtr.Zero);
                object[] args = { enter };
                typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(language, args);
                Timer scanTimer = wizard.Field<Timer>("scanTimer");
                Assert.True(scanTimer.Enabled);
                Assert.False(wizard.Field<Label>("next").Visible);
                // Stopped here, the timer cannot tick during the DoEvents calls that follow in
                // Click and Dispose.
                scanTimer.Stop();

                wizard.Click("finish_Click");
                Assert.True(wizard.Form.IsDisposed);
            }
        }
    }
}
