/*
 * A wait dialog that the user cannot close and that closes itself once a given process exits. On
 * load it starts a background thread that blocks on WaitProcess.WaitForExit. That thread then
 * marshals CloseForm back to the UI thread with Invoke. CloseForm sets the flag that lets the
 * Closing handler allow the close. WaitProcess has to be set before the form loads, otherwise the
 * form closes immediately.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace PELDEBEX.Deploy.ClientDownload
{
    public partial class FrmInstallWait : Form
    {
        private bool m_ifClose = false;

        private Thread m_waitThread;
        public FrmInstallWait()
        {
            InitializeComponent();

            InitializeControls();

            this.Closing += new System.ComponentModel.CancelEventHandler(FrmInstallWait_Closing);
            this.Load += new EventHandler(FrmInstallWait_Load);
        }

        private void InitializeControls()
        {
            ClientDownloadConfiguration config = ClientDownloadUtils.GetClientDownloadConfiguration();
            // With no configuration file, ProductBaseName is null and Format inserts an empty
            // string in its place.
            m_lblTitle.Text = String.Format("Please wait until {0} Client is installed...", config.ProductBaseName);
        }

        private void FrmInstallWait_Closing(object sender, CancelEventArgs e)
        {
            // Every close not started by CloseForm is cancelled, including one the user tries.
            if (!m_ifClose)
                e.Cancel = true;
        }

        private void FrmInstallWait_Load(object sender, EventArgs e)
        {
            m_waitThread = new Thread(Wait);
            m_waitThread.Name = "Wait";
            // As a background thread it will not keep the process alive if the application exits
            // while still waiting.
            m_waitThread.IsBackground = true;
            m_waitThread.Start();
        }
        public Process WaitProcess { get; set; }
        private delegate void CloseDelegate();
        private void Wait()
        {
            try
            {
                // A null WaitProcess or a failed wait is swallowed, so the form still goes on to
                // close.
                WaitProcess.WaitForExit();
            }
            catch
            {
            }

            CloseDelegate closeDelegate = new CloseDelegate(CloseForm);
            // Invoke runs CloseForm on the UI thread that owns the form and blocks until it
            // finishes.
            this.Invoke(closeDelegate);
        }

        private void CloseForm()
        {
            m_ifClose = true;

            this.Close();
        }
    }
}
