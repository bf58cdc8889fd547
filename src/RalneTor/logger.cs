/*
 * Tracks color picks for a session and periodically posts them, together with an application usage
 * record, as JSON to a web service, logging problems to a daily text file. InitColorRecord must
 * run first, after parentWindow is set, because it copies app details from that window and starts
 * the shared timer. LogCurrentColor fills the record; every ten minutes the timer callback calls
 * SendColorRecordAPI, which posts both records and on success starts a fresh one. WriteToFile is
 * the status and error sink used throughout.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Windows;

namespace RalneTor
{
    class Logger
    {
        /// <summary>
        /// Must be set before InitColorRecord or SendColorRecordAPI runs, since both read from it.
        /// </summary>
        public MainWindow parentWindow;
        private string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Torvivan\\Logs";
        /// <summary>
        /// Prefixes log file names, and any value containing DEBUG marks the sent records as debug.
        /// </summary>
        public string logID = ""; //use ColorKing2.4 DEBUG to select if records are for debugging
        public ColorRecord ColorRecord;
        public ApplicationRecord ApplicationRecord;
        /// <summary>
        /// Static, so all Logger instances share one timer and only the first InitColorRecord call
        /// creates it.
        /// </summary>
        private static Timer webAPITimer;
        private int webColorAPIFeq = 10 * 60 * 1000;  // every 10 mincutes

        public Logger()
        {

        }
        /// <summary>
        /// Also runs after each successful send, replacing the record and stamping a new begin
        /// time; the timer already exists then and is not recreated.
        /// </summary>
        public void InitColorRecord()
        {
            this.ColorRecord = new ColorRecord();
            this.ColorRecord.session_begin = GetTimestamp(DateTime.Now);
            this.ColorRecord.vender = parentWindow.appVender;
            this.ColorRecord.version = parentWindow.appVersion;
            this.ColorRecord.app = parentWindow.appName;
            StartWebAPITimer();
        }
        /// <summary>
        /// ColorRecord is null until InitColorRecord has run.
        /// </summary>
        public void LogCurrentColor(bool isScreenPicking, int iR, int iG, int iB)
        {
            string thisHex = "#" + iR.ToString("X2") + iG.ToString("X2") + iB.ToString("X2");

            if (isScreenPicking)
            {
                this.ColorRecord.colors_screen.Add(thisHex);
                this.ColorRecord.counter_screen ++;
            }
            else
            {
                this.ColorRecord.colors_device.Add(thisHex);
                this.ColorRecord.counter_device++;
            }
        }
       
        public void StartWebAPITimer()
        {
            if (webAPITimer == null)
            {
                // The period is Timeout.Infinite, so the timer fires once and the callback re-arms
                // it with Change.
                webAPITimer = new Timer(SendColorToServerCallback, null, webColorAPIFeq, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Marks the session as full before sending; the send is started without awaiting it, so
        /// the next interval begins as soon as the send starts.
        /// </summary>
        private async void SendColorToServerCallback(Object state)
        {
            await Task.Run(() =>
            {
                this.ColorRecord.session_full = true; // set to true mainly for logging
                SendColorRecordAPI();
                webAPITimer.Change(webColorAPIFeq, Timeout.Infinite);
            });
        }

        public async Task SendColorRecordAPI()
        {
            try
            {
                // An empty session is only noted in the log file; nothing is posted and the record
                // is kept.
                if (this.ColorRecord.counter_device == 0 && this.ColorRecord.counter_screen == 0)
                {
                    WriteToFile (" No color picking activity in the session " + DateTime.Now);
                    return;
                }
                if (!CheckForInternetConnection()) { 
                    return; 
                }

                // The application record lives on the window's Commander and is borrowed here to
                // receive the session times and flags.
                this.ApplicationRecord = this.parentWindow.Commander.tempApplicationRecord;
                if (this.logID.Contains("DEBUG"))
                {
                    this.ColorRecord.debug = true;
                    this.ApplicationRecord.debug = true;
                }
                if (this.ColorRecord.session_full)
                {
                    this.ApplicationRecord.session_full = true;
                }

                this.ColorRecord.session_end = GetTimestamp(DateTime.Now);
                this.ApplicationRecord.session_begin = this.ColorRecord.session_begin;
                this.ApplicationRecord.session_end = this.ColorRecord.session_end;
                this.ApplicationRecord.session_full = this.ColorRecord.session_full;

                // Json.NET serializes the public fields, so field names in ColorRecord and
                // ApplicationRecord become the JSON keys the service receives.
                string payLoad = JsonConvert.SerializeObject(this.ColorRecord);
                string appJson = JsonConvert.SerializeObject(this.ApplicationRecord);

                using (var client = new HttpClient())
                {

                    var response = await client.PostAsync("https://api.colortool.example/api/color_usage", new StringContent(payLoad, Encoding.UTF8, "application/json"));
                    var response2 = await client.PostAsync("https://api.colortool.example/api/app_usage", new StringContent(appJson, Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                    response2.EnsureSuccessStatusCode();

                    // Resetting only after both posts succeed means a thrown exception or an error
                    // status keeps the current picks for the next attempt.
                    InitColorRecord();
                    this.parentWindow.Commander.tempApplicationRecord = new ApplicationRecord();
                }
            }
            catch (Exception ex)
            {
                WriteToFile(" SendColorRecordAPI Error " + ex.Message);
            }
        }

        /// <summary>
        /// In a custom format, / is the current culture's date separator, so the output can differ
        /// by culture.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("yyyy/MM/dd HH:mm:ss");
        }
        //ColorKing 2.4 check for if on Internet
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://google.com/generate_204"))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Errors go only to the debugger output, so logging never throws to its caller.
        /// </summary>
        public void WriteToFile(string Message)
        {
            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                    // The recursive call finds the directory in place, so it goes only one level
                    // deep.
                    WriteToFile (" WriteToFile CreateDirectory Done ");
                }

                // One file per logID per day; ToShortDateString follows the current culture, and
                // only slashes in it are replaced.
                string filepath = logPath + "\\" + this.logID + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";
                if (!File.Exists(filepath))
                {
                    // Create a file to write to.   
                    using (StreamWriter sw = File.CreateText(filepath))
                    {
                        sw.WriteLine(Message);
                    }
                }
                else
                {
                    using (StreamWriter sw = File.AppendText(filepath))
                    {
                        sw.WriteLine(Message);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(" WriteToFile Error " + ex.Message);
            }
        }
    }
}
