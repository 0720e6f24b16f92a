/*
 * Sales is a user control that shows the amount and lets the cashier pay, cancel or set the
 * terminal COM port. Pay runs doOperation on a BackgroundWorker. When the worker completes, the
 * host window closes, which ends ShowDialog in GeIdeaIntegrationClass.show. Cancel, Escape and
 * exceptions from doOperation go through setResultAndClose, which writes a failure JSON to
 * responseString before closing. The worker is created in UserControl_Loaded, and the button and
 * key handlers depend on it existing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using GeIdeaIntegrationCom;

namespace GeIdeaIntegration
{
    /// <summary>
    /// Interaction logic for Sales.xaml
    /// </summary>
    public partial class Sales : UserControl
    {
        BackgroundWorker worker;
        public string amount;

        public Sales(string amount)
        {
            InitializeComponent();
            this.amount = amount;
            txtamount.Text = this.amount;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached to the host window, so Escape, F1 and Enter work wherever
            // focus sits inside the control.
            Window.GetWindow(this).KeyDown += new KeyEventHandler(HandleKeyPress);
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        private void btnPay_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws if the worker is already running, so repeated clicks or
            // F1/Enter presses are ignored while a payment is in progress.
            if (!worker.IsBusy)
            {
                lbltxnprogress.Visibility = Visibility.Visible;
                stackpanel.Visibility = Visibility.Collapsed;
                btnPay.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                btnConfig.Visibility = Visibility.Collapsed;
                txtConfig.Visibility = Visibility.Collapsed;
                worker.RunWorkerAsync();
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the toggle state. "Config Port" means the textbox opens with
            // the stored port, and any other caption means save.
            if (btnConfig.Content.Equals("Config Port"))
            {
                btnConfig.Content = "Save";
                txtConfig.Visibility = Visibility.Visible;
                txtConfig.Text = GeIdeaIntegrationComClass.getComFromAppData();
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvveVo\\GeIdea\\"));
                    // Writes a single line, for example the entry "COM3" becomes "portNo=COM3".
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvveVo\\GeIdea\\" + "portConfig.config"), "portNo=" + txtConfig.Text);
                    btnConfig.Content = "Config Port";
                    txtConfig.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    // On failure the caption stays "Save" and the textbox stays open, so the
                    // cashier can retry.
                    MessageBox.Show(ex.Message, "GeIdea Integration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

        }
        

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (worker.IsBusy)
            {
                // CancelAsync only sets CancellationPending, and the window closes when
                // RunWorkerCompleted fires.
                worker.CancelAsync();
            }
            else
            {
                // With no transaction running, the result is recorded and the window closed at
                // once.
                setResultAndClose(false, "Closed by cashier");
            }
        }

        private void HandleKeyPress(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                setResultAndClose(false, "Close by Cashier");
            }

            if (e.Key == Key.F1 || e.Key == Key.Return)
            {
                btnPay_Click(sender, e);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker was created on the UI thread, so this handler runs there and can close
            // the window directly.
            Window.GetWindow(this).Close();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cleared so a response from an earlier transaction cannot be returned again.
            GeIdeaIntegrationComClass.responseString = "";
            try
            {
                new GeIdeaIntegrationComClass().doOperation(amount);
            }
            catch (Exception ex)
            {
                // This runs on the worker thread, which is why setResultAndClose closes through
                // the Dispatcher.
                setResultAndClose(false, ex.Message);
            }
        }

        private void setResultAndClose(bool sts, string message)
        {
            // For example, (false, "Closed by cashier") yields status "failure", reason "Closed by
            // cashier", and message.error "Closed by Cashier". The error text is fixed whatever
            // message is passed.
            GeIdeaIntegrationComClass.responseString = new JObject(
                new JProperty("status", sts ? "success" : "failure"),
                new JProperty("reason", message),
                new JProperty("message", new JObject(
                    new JProperty("error", "Closed by Cashier")))).ToString();
            // Invoke at Send priority runs the close on the UI thread synchronously, so this works
            // from both UI and worker callers.
            this.Dispatcher.Invoke(() =>
            {
                Window.GetWindow(this.Parent).Close();
            }, DispatcherPriority.Send);
        }

        
    }

}
