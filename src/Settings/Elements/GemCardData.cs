/*
 * Holds a typed integer value for a gem card and converts it to and from a compact string. The
 * string form is the type tag, then "X", then the number; "plot" is the only tag either direction
 * recognises.
 */
using Newtonsoft.Json;
using MelleVel.Utils;

namespace MelleVel.Settings.Elements
{
    public class GemCardData
    {
        [JsonProperty("t")]
        public GemCardDataTypes DataType { get; set; }

        [JsonProperty("d")]
        public int Data { get; set; }

        public override string ToString()
        {
            var val = string.Empty;

            // A DataType other than Plot leaves val empty, so ToString returns "" with no number
            // appended.
            switch (DataType)
            {
                case GemCardDataTypes.Plot:
                val = "plot";
                break;
            }

            if (val.Length > 0)
                val += "X" + Data.ToString();

            return val;
        }

        public static explicit operator string(GemCardData boost)
        {
            return boost.ToString();
        }

        /// <summary>
        /// Parses text such as "Plot X3" written as "plotX3" into Plot with Data 3; the tag compare
        /// ignores case. Text with no "X", a non-numeric number or null throws inside the try, is
        /// logged and yields null. An unknown tag keeps the default DataType and still sets Data.
        /// </summary>
        public static implicit operator GemCardData(string boost)
        {
            try
            {
                GemCardData bst = new GemCardData();

                var perts = boost.Split('X');
                perts[0] = perts[0].ToLower();

                if (perts[0] == "plot".ToLower())
                {
                    bst.DataType = GemCardDataTypes.Plot;
                }

                bst.Data = System.Convert.ToInt32(perts[1]);

                return bst;
            }
            catch (System.Exception ex)
            {
                MelleVel.Utils.Diagnostics.LogError2("Exception when parsing booster, ex: " + ex.Message, new object[0]);
                return null;
            }
        }
    }
}
