// Stand-in for the host workstation's SDK, which cannot be had: one channel's raw signal.

using System.Xml.Serialization;

using OxyPlot;
using OxyPlot.Series;

using PelteTor.DataDef;

namespace PelteTor.Chroma.Algorithm
{
    public class ChromAlgorithm
    {
        /// <summary>
        /// Sampling interval in minutes.
        /// </summary>
        public double Interval { get; set; }

        [XmlArrayItem("Value")]
        public List<double> Values { get; set; } = new List<double>();

        /// <summary>
        /// The signal as points of (minutes, value).
        /// </summary>
        public LineSeries GetRawLine()
        {
            LineSeries line = new LineSeries();
            for (int i = 0; i < Values.Count; i++)
            {
                line.Points.Add(new DataPoint(i * Interval, Values[i]));
            }
            return line;
        }

        /// <summary>
        /// Format 0 writes one value a line. Format 1 writes minutes, a tab and the value; with
        /// withDate the clock time start + minutes stands in place of the minutes.
        /// </summary>
        public void SaveRawData2Txt(string file, int format, DateTime start = default, bool withDate = false)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < Values.Count; i++)
            {
                double minutes = i * Interval;
                if (format == 0)
                {
                    lines.Add(Values[i].ToString());
                }
                else if (withDate)
                {
                    lines.Add($"{start.AddMinutes(minutes):yyyy-MM-dd HH:mm:ss.fff}\t{Values[i]}");
                }
                else
                {
                    lines.Add($"{minutes:0.0000}\t{Values[i]}");
                }
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// Two letters for how the peak starts and ends: B on the baseline, V in a valley.
        /// </summary>
        public static string ConvertPeakType(PeakStruct peak)
        {
            return (peak.startValley ? "V" : "B") + (peak.endValley ? "V" : "B");
        }
    }
}
