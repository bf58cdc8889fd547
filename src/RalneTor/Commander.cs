using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace RalneTor
{
    /// <summary>
    /// Hands picked colors to the drawing application in the foreground and counts them per
    /// application for the app usage upload.
    /// </summary>
    public class Commander
    {
        /// <summary>
        /// Counters since the last upload; Logger.SendColorRecordAPI sends it and replaces it.
        /// </summary>
        public ApplicationRecord tempApplicationRecord = new ApplicationRecord();

        /// <summary>
        /// The last pushed color as "#RRGGBB", the form of txtColorValue.
        /// </summary>
        private string lastColor;

        /// <summary>
        /// InDesign's ScriptLanguage.JAVASCRIPT ('JSLg').
        /// </summary>
        private const int ID_JAVASCRIPT = 1246973031;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Recognises the foreground application by its process name. Photoshop, Illustrator and
        /// InDesign get the color through their COM scripting objects; the others take it from the
        /// clipboard, which NotifyUserColorChanged fills with CopyColor right after this call. Any
        /// other application is left alone. Nothing is thrown: ColorPen.readColor would take a
        /// failure for a pen dropout.
        /// </summary>
        public void pushColor(string cR, string cG, string cB, int iR, int iG, int iB)
        {
            lastColor = "#" + iR.ToString("X2") + iG.ToString("X2") + iB.ToString("X2");
            try
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out uint processId);
                string processName = Process.GetProcessById((int)processId).ProcessName;

                if (processName.Contains("Photoshop", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.PS++;
                    dynamic app = CreateApplication("Photoshop.Application");
                    app.DoJavaScript("var c = new SolidColor(); c.rgb.red = " + cR + "; c.rgb.green = " + cG + "; c.rgb.blue = " + cB + "; app.foregroundColor = c;");
                }
                else if (processName.Contains("Illustrator", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.AI++;
                    dynamic app = CreateApplication("Illustrator.Application");
                    app.DoJavaScript("var c = new RGBColor(); c.red = " + cR + "; c.green = " + cG + "; c.blue = " + cB + "; app.activeDocument.defaultFillColor = c;");
                }
                else if (processName.Contains("InDesign", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.ID++;
                    dynamic app = CreateApplication("InDesign.Application");
                    app.DoScript("app.activeDocument.pageItemDefaults.fillColor = app.activeDocument.colors.add({space: ColorSpace.RGB, colorValue: [" + cR + ", " + cG + ", " + cB + "]});", ID_JAVASCRIPT);
                }
                else if (processName.Contains("Bamboo", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.Bamboo++;
                }
                else if (processName.Contains("Expresii", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.Expresii++;
                }
                else if (processName.Contains("NodeLedge", StringComparison.OrdinalIgnoreCase))
                {
                    tempApplicationRecord.NodeLedge++;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(" pushColor Error " + ex.Message);
            }
        }

        /// <summary>
        /// Attaches to the application's COM scripting object; an unregistered ProgID throws.
        /// </summary>
        private static object CreateApplication(string progID)
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID(progID, true));
        }

        /// <summary>
        /// Puts the last pushed color on the clipboard. The clipboard needs the UI thread, and a
        /// clipboard held by another process must not reach ColorPen.readColor either.
        /// </summary>
        public void CopyColor()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    Clipboard.SetText(lastColor);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(" CopyColor Error " + ex.Message);
                }
            }));
        }
    }
}
