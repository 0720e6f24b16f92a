/*
 * Runs one card-payment transaction for a JSON request and returns the resulting JSON text.
 * PerformTransaction logs the input and stores its Amount in a static field. It then starts a
 * thread that shows the Sales control in a borderless dialog, and spins until that thread clears
 * Notclosed. The dialog thread copies GeIdeaIntegrationComClass.responseString into res before
 * clearing the flag.
 */
using System;
using GeIdeaIntegrationCom;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows;


namespace GeIdeaIntegration
{
    public class GeIdeaIntegrationClass
    {
        private static Boolean Notclosed = true;
        private static String amount = string.Empty;
        private static String res=String.Empty;
        public string PerformTransaction(string jsonIp)
        {
            GeIdeaIntegrationComClass.log(jsonIp);
            amount = JObject.Parse(jsonIp).SelectToken("Amount").ToString();
            Thread gthread = new Thread(new ThreadStart(show));
            // WPF windows need a single-threaded apartment thread, so without this the window
            // cannot be created on this thread.
            gthread.SetApartmentState(ApartmentState.STA);
            gthread.Start();
            Notclosed = true;
            while (Notclosed) { };
            return res;
        }
        public void show()
        {
            Sales sales = new Sales(amount);
            Window window = new Window
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowStyle = WindowStyle.None,
                Title = "EVVEVO GEIDEA Integration",
                ResizeMode = ResizeMode.NoResize,
                Height = 400,
                Width = 400,
                SizeToContent = SizeToContent.Manual,
                Content = sales
            };
            // ShowDialog blocks until Sales closes the window, so responseString has been set by
            // then.
            window.ShowDialog();
            res = GeIdeaIntegrationComClass.responseString;
            GeIdeaIntegrationComClass.log("final resp = " + res);
            Notclosed = false;
        }  
    }
}
