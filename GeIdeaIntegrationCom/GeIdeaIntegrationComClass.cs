/*
 * Sends a sale amount as one JSON line to a payment terminal on a serial port, reads one JSON
 * answer line and reshapes it into a status, reason and message object kept in the static
 * responseString. The port name and the log both live under the local application data folder.
 * Callers read responseString after doOperation returns.
 */
using System;
using System.IO;
using System.IO.Ports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeIdeaIntegrationCom
{
    public class GeIdeaIntegrationComClass
    {
        public static String responseString = String.Empty;

        private static string appDataFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvveVo\\GeIdea\\" + name);
        }

        public static void log(string message)
        {
            Directory.CreateDirectory(appDataFile(""));
            File.AppendAllText(appDataFile("log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        public static string getComFromAppData()
        {
            string config = appDataFile("portConfig.config");
            // Removes every "portNo=" so "portNo=COM3" yields "COM3"; with no config file the port
            // name is empty.
            return File.Exists(config) ? File.ReadAllText(config).Replace("portNo=", "") : string.Empty;
        }

        public void doOperation(string amount)
        {
            // A terminal that gives no answer line within a minute fails the sale with a TimeoutException.
            using (SerialPort port = new SerialPort(getComFromAppData()) { ReadTimeout = 60000 })
            {
                port.Open();
                port.WriteLine(new JObject(new JProperty("Amount", amount)).ToString(Formatting.None));
                JObject answer = JObject.Parse(port.ReadLine());
                // If the cast or parse throws, responseString keeps its earlier value and nothing
                // is logged.
                responseString = new JObject(
                    new JProperty("status", (bool)answer["approved"] ? "success" : "failure"),
                    new JProperty("reason", answer["reason"]),
                    new JProperty("message", answer)).ToString();
            }
            log("terminal resp = " + responseString);
        }
    }
}
