using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvaVia.SupportUtils
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Centers the next message box that opens on this thread over the form.
        /// </summary>
        public static void PrepToCenterMessageBoxOnForm(Form form)
        {
            EventHandler onIdle = null;
            onIdle = delegate
            {
                Form active = Form.ActiveForm;
                if (active == null || active == form)
                {
                    return;
                }
                Application.Idle -= onIdle;
                active.StartPosition = FormStartPosition.Manual;
                active.Location = new Point(form.Left + (form.Width - active.Width) / 2, form.Top + (form.Height - active.Height) / 2);
            };
            Application.Idle += onIdle;
        }
    }

    public class DoubleBufferedListView : ListView
    {
        public DoubleBufferedListView()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// While the list has no window of its own, its form's window decides, as on .NET, both
        /// whether a call is marshalled and the thread it runs on: Mono's own InvokeRequired
        /// answers false there even when the form's window belongs to another thread, and Mono's
        /// Invoke, which decides by that answer, would run the call on the calling thread.
        /// InvokeRequired is false when neither has a window: Mono answers true once the window of
        /// a closed form is gone, and Invoke then throws.
        /// </summary>
        public new bool InvokeRequired
        {
            get
            {
                Control control = WindowOwner;
                return control != null && control.IsHandleCreated && control.InvokeRequired;
            }
        }

        public new object Invoke(Delegate method, params object[] args)
        {
            return WindowOwner.Invoke(method, args);
        }

        private Control WindowOwner
        {
            get { return IsHandleCreated ? this : TopLevelControl; }
        }
    }
}
