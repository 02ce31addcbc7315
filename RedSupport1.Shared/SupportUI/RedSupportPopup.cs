using System;
using System.Drawing;
using System.Windows.Forms;

namespace RedSupport1.Shared.SupportUI
{
    /// <summary>
    /// Popup that shows the user a problem being reported, then the support id to quote
    /// </summary>
    internal class RedSupportPopup : Form
    {
        private readonly Label message = new Label();
        private readonly Label status = new Label();
        private readonly Button close = new Button();

        public RedSupportPopup()
        {
            Text = "RedSupport";
            ClientSize = new Size(400, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;

            message.SetBounds(12, 12, 376, 60);
            status.SetBounds(12, 78, 376, 30);
            close.SetBounds(313, 114, 75, 25);
            close.Text = "Close";
            close.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { message, status, close });
            AcceptButton = close;
        }

        public void EventFired(RedSupportEvent e)
        {
            message.Text = e.Text;
            status.Text = "This problem is being reported to support...";
        }

        /// <summary>
        /// Called from the transmit thread: the update is handed to the form's own thread
        /// </summary>
        public void GotSupportId(RedSupportEvent e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<RedSupportEvent>(GotSupportId), e);
                return;
            }
            status.Text = "Reported. Please quote support id " + e.SupportId;
        }
    }
}
