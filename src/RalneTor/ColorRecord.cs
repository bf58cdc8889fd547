/*
 * Plain data holders that Logger serializes to JSON: ColorRecord collects hex strings of picked
 * colors per session, split by source with matching counters, and ApplicationRecord carries
 * session times, flags and one integer per named application.
 */
using System.Collections.Generic;


namespace RalneTor
{
    public class ColorRecord
    {
        public string vender = "Torvivan";
        public string session_begin;
        public string session_end;
        public string os = "Windows";
        public bool session_full;
        public bool debug;
        public string app;
        public string version;
        public int counter_screen;
        public int counter_device;
        /// <summary>
        /// Both lists start empty so picks can be added without further setup.
        /// </summary>
        public List<string> colors_screen = new List<string>();
        public List<string> colors_device = new List<string>();

        public ColorRecord()
        {
        }
    }

    public class ApplicationRecord
    {
        public string session_begin;
        public string session_end;

        public string os = "Windows";

        public bool session_full;
        public bool debug;

        public int PS;
        public int AI;
        public int ID;
        public int Bamboo;
        public int Expresii;
        public int NodeLedge;

        public ApplicationRecord()
        {
        }
    }
}
