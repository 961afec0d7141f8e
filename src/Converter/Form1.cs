/*
 * Converts a text file in one of two line-based formats into a CSV of averaged observations.
 * Browse stores the chosen file's name, path and a format tag in three fields, taken from the
 * filter the user picked. Export then sends control to Read_Nikon_Raw or Read_SDR33 depending on
 * that tag. Each reader groups a header line with the observation lines that follow it and builds
 * one TField per observation, with the horizontal angle in decimal degrees and a horizontal
 * distance worked out from slope distance and vertical angle. It then averages rows that share a
 * key and writes them, with angles as packed degrees-minutes-seconds, to a file chosen in a save
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Converter
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Name, full path and format tag of the selected file. All three start empty and are set
        /// only by OpenFileDialog, so Export refuses to run until a browse has succeeded.
        /// </summary>
        string _FileName = "";
        string _FilePath = "";
        string _FileType = "";
        public Form1()
        {
            // The click handlers are attached here rather than in the designer file, so
            // InitializeComponent must run first; before it, both button fields are still null.
            InitializeComponent();
            btnBrowse.Click += BtnBrowse_Click;
            btnExport.Click += BtnExport_Click;
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog();
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            // All three fields must be non-empty. A tag other than the two known ones does
            // nothing.
            if (!_FileName.Equals("") && !_FilePath.Equals("") && !_FileType.Equals(""))
            {
                switch (_FileType)
                {
                    case "NIKON_RAW":
                        Read_Nikon_Raw();
                        break;
                    case "SDR33":
                        Read_SDR33();
                        break;
                    default:
                        break;
                }
            }
            else 
            {
                MessageBox.Show("Please select file to export");
                // The dialog only records a selection; the user has to click Export again to
                // convert.
                OpenFileDialog();
            }

        }


        /// <summary>
        /// Reads an SDR file in fixed-width columns. Header lines ("07") open a section, and only
        /// "09F1"/"09F2" lines that come after an open section join it. Any other lines, including
        /// those before the first header, are dropped.
        /// </summary>
        private void Read_SDR33()
        {

            var section = new List<string>();
            var sectionList = new List<List<string>>();

            try
            {

                StreamReader streamReader = new StreamReader(_FilePath);
                string line = streamReader.ReadLine();
                while (line != null)
                {
                    if (line.Substring(0,2).Trim() == "07")
                    {
                        // A new header closes the section being built. That section is stored and
                        // a fresh one is started with this header as element 0.
                        if (section.Count() > 0)
                        {
                            sectionList.Add(section);
                            section = new List<string>();
                        }
                        section.Add(line);
                    }
                    else
                    {
                        if (section.Count() > 0)
                        {
                            if (line.Substring(0, 4).Trim() == "09F1" || line.Substring(0, 4).Trim() == "09F2")
                                section.Add(line);
                        }
                    }
                    line = streamReader.ReadLine();
                }

                //last
                if (section.Count() > 0)
                {
                    // The final section has no header after it to close it, so it is flushed here
                    // once the file ends.
                    sectionList.Add(section);
                    section = new List<string>();
                }

                streamReader.Close();

                // Declared outside the loops, so a blank slope-distance column reuses the last
                // value parsed, even when that value came from an earlier section.
                float sd = 0;
                var fieldList = new List<TField>();

                foreach (var group in sectionList)
                {
                    // Columns after the 4-character record code, in 16-character fields: element 0
                    // is the station and element 1 is the backsight.
                    var rowheader = Split(group[0].Substring(4), 16);

                    for (int i = 1; i < group.Count(); i++)
                    {
                        // Data fields are also 16 wide: 1 target, 2 slope distance, 3 vertical
                        // angle, 4 horizontal angle. From column 84 on, the line holds free text
                        // that is parsed below as vertical value and unit.
                        var rowData = Split(group[i].Substring(4), 16);
                        //Station
                        string station = group[i].Substring(84, group[i].Length - 84);
                        station = station.Trim();


                        //Vertical
                        int HasChar = Regex.Matches(station, @"[a-zA-Z]").Count;

                        string[] parts = null;
                        string Vertical = "";
                        string VerticalUnit = "";

                        // Free text with at least one letter is split on whitespace. For example,
                        // "12.5 m" gives Vertical "12.5" and unit "m", and a single word such as
                        // "HI" gives an empty Vertical with the word as unit. Text with no letters
                        // leaves both empty.
                        if (HasChar > 0)
                        {
                            parts = station.Split();
                            if (parts.Length > 1)
                            {
                                Vertical = parts[0];
                                VerticalUnit = parts[1];
                            }
                            else
                            {
                                Vertical = "";
                                VerticalUnit = parts[0];
                            }
                        }

                        // Slope dist 
                        if (rowData.ElementAt(1) != rowheader.ElementAt(1))
                        {
                            // Whitespace is removed before parsing. If nothing is left, sd keeps
                            // its previous value.
                            sd = Regex.Replace(rowData.ElementAt(2), @"\s", "").Equals("") ? sd : float.Parse(Regex.Replace(rowData.ElementAt(2), @"\s", ""));
                            //From
                            string from = group[0].Substring(52, group[0].Length - 52);
                            //value
                            TField tField = new TField()
                            {
                                Station = Regex.Replace(rowheader.ElementAt(0), @"\s", ""),
                                Backsight = Regex.Replace(rowheader.ElementAt(1), @"\s", ""),
                                From = Regex.Replace(from, @"\s", ""),
                                Blank = "",
                                Target = Regex.Replace(rowData.ElementAt(1), @"\s", ""),
                                HorizontalAngle = Convert2DecimalAndFaceSDR(float.Parse(Regex.Replace(rowData.ElementAt(4), @"\s", "")), group[i].Substring(0,4)),
                                HorizontalDistance = Convert2CalcHDSDR(sd, float.Parse(Regex.Replace(rowData.ElementAt(3), @"\s", ""))),
                                Vertical = Vertical,
                                VerticalUnit = VerticalUnit
                            };

                            fieldList.Add(tField);
                            Console.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8}", tField.Station, tField.Backsight, tField.From, tField.Blank, tField.Target, tField.HorizontalAngle, tField.HorizontalDistance, tField.Vertical, tField.VerticalUnit);
                        }

                    }

                }

                // Rows with the same station, backsight, from and target are merged. Angle and
                // distance are averaged, and Vertical and VerticalUnit take the first non-empty
                // value found among the matching rows. An empty From becomes "0.00" so it can
                // still be parsed as a number when written.
                var groupBy = (from g in fieldList group g by new { g.Station, g.Backsight, g.From, g.Target }
                               into s
                               select new
                               {
                                   s.Key.Station,
                                   s.Key.Backsight,
                                   From = string.IsNullOrEmpty(s.Key.From) ? "0.00" : s.Key.From,
                                   Blank = "",
                                   s.Key.Target,
                                   HorizontalAngle = s.Average(a => a.HorizontalAngle),
                                   HorizontalDistance = s.Average(a => a.HorizontalDistance),
                                   Vertical = (from i in fieldList where i.Station.Equals(s.Key.Station) && i.Backsight.Equals(s.Key.Backsight) && i.From.Equals(s.Key.From) && i.Target.Equals(s.Key.Target) && i.Vertical != "" select i.Vertical).FirstOrDefault(),
                                   VerticalUnit = (from i in fieldList where i.Station.Equals(s.Key.Station) && i.Backsight.Equals(s.Key.Backsight) && i.From.Equals(s.Key.From) && i.Target.Equals(s.Key.Target) && i.VerticalUnit != "" select i.VerticalUnit).FirstOrDefault()
                               }).ToList();

                SaveFileDialog save = new SaveFileDialog();
                save.Filter = "csv file (*.csv)|*.csv";
                save.FilterIndex = 1;
                save.RestoreDirectory = true;
                // If the dialog is cancelled, nothing is written and no message is shown.
                if (save.ShowDialog() == DialogResult.OK)
                {
                    // Passing false as the append flag overwrites an existing file of the same
                    // name.
                    using (StreamWriter wr = new StreamWriter(save.FileName, false))
                    {
                        foreach (var row in groupBy)
                        {
                            Console.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},", row.Station, row.Backsight, row.From, row.Blank, row.Target, DDtoDMS(row.HorizontalAngle), Math.Round(row.HorizontalDistance, 3), row.Vertical, row.VerticalUnit);
                            // Column order: station, backsight, From in D.MMSS form, an empty
                            // column, target, averaged angle in D.MMSS form, and distance rounded
                            // to 3 decimals.
                            wr.WriteLine(row.Station + "," + row.Backsight + "," + DDtoDMS(double.Parse(row.From)) + "," + row.Blank + "," + row.Target + "," + DDtoDMS(row.HorizontalAngle) + "," + Math.Round(row.HorizontalDistance, 3) + "," + row.Vertical + "," + row.VerticalUnit);
                        }

                    }
                    MessageBox.Show("Result(s) successfully exported at \n" + save.FileName);
                }


            }
            catch (Exception ex)
            {
                // Any exception from parsing, reading or writing ends the conversion and is
                // reported only on the console, not in a message box.
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                Console.WriteLine("Executing finally block.");
            }
        }

        IEnumerable<string> Split(string str, int chunkSize)
        {
            // Cuts str into whole chunks of chunkSize characters; a leftover tail is dropped. For
            // example, 70 characters with size 16 gives 4 chunks, and the last 6 characters are
            // lost. The result is lazy and is rebuilt each time ElementAt walks it.
            return Enumerable.Range(0, str.Length / chunkSize).Select(i => str.Substring(i * chunkSize, chunkSize));
        }

        int CountIEnumerable(IEnumerable<string> source)
        {
            int count = 0;
            foreach (string _ in source) count++;
            return count;
        }

        /// <summary>
        /// Same section grouping as Read_SDR33, but on comma-separated lines: "ST" lines open a
        /// section, and "SS" and "CP" lines join it. Header field 1 is the station, 3 the backsight
        /// and 7 the from value.
        /// </summary>
        private void Read_Nikon_Raw()
        {
            var section = new List<string>();
            var sectionList = new List<List<string>>();

            try
            {
                StreamReader streamReader = new StreamReader(_FilePath);
                string line = streamReader.ReadLine();
                while (line != null)
                {
                    if (line.Substring(0, 2).Trim() == "ST")
                    {
                        if (section.Count() > 0)
                        {
                            sectionList.Add(section);
                            section = new List<string>();
                        }
                        section.Add(line);
                    }
                    else
                    {
                        if (section.Count() > 0)
                        {
                            if (line.Substring(0, 2).Trim() == "SS" || line.Substring(0, 2).Trim() == "CP")
                                section.Add(line);
                        }
                    }
                    line = streamReader.ReadLine();
                }
                //last
                if (section.Count() > 0)
                {
                    sectionList.Add(section);
                    section = new List<string>();
                }

                streamReader.Close();

                var fieldList = new List<TField>();

                foreach (var row in sectionList)
                {
                    string[] arrHeader = row[0].Split(',');

                    for (int i = 1; i < row.Count(); i++)
                    {
                        string[] arrData = row[i].Split(',');
                        //Station
                        string station = arrData[arrData.Length - 1];

                        //Vertical
                        int HasChar = Regex.Matches(station, @"[a-zA-Z]").Count;

                        string[] parts = null;
                        string Vertical = "";
                        string VerticalUnit = "";
                        if (HasChar > 0)
                        {
                            parts = station.Split();
                            if (parts.Length > 1)
                            {
                                Vertical = parts[0];
                                VerticalUnit = parts[1];
                            }
                            else
                            {
                                Vertical = "";
                                VerticalUnit = parts[0];
                            }
                        }

                        // Observations whose target equals the header's backsight are skipped, so
                        // only foresights are output.
                        if (arrData[1] != arrHeader[3])
                        {
                            //value
                            TField tField = new TField()
                            {
                                Station = arrHeader[1],
                                Backsight = arrHeader[3],
                                From = arrHeader[7],
                                Blank = "",
                                Target = arrData[1],
                                HorizontalAngle = Convert2DecimalAndFaceRaw(arrData[0].Equals("SS") ? arrData[4] : arrData[5], arrData[0].Equals("SS") ? arrData[5] : arrData[6]),
                                HorizontalDistance = Convert2DecimalAndCalcHDRaw(float.Parse(arrData[0].Equals("SS") ? arrData[3] : arrData[4]), arrData[0].Equals("SS") ? arrData[5] : arrData[6]),
                                Vertical = Vertical,
                                VerticalUnit = VerticalUnit
                            };
                            fieldList.Add(tField);
                        }
                    }
                }

                // Unlike the SDR grouping, Vertical and VerticalUnit are part of the key, so
                // observations of one target with different free text stay as separate output
                // rows.
                var groupBy = (from g in fieldList
                               group g by new { g.Station, g.Backsight, g.From, g.Target, g.Vertical, g.VerticalUnit }
                               into s
                               select new
                               {
                                   s.Key.Station,
                                   s.Key.Backsight,
                                   s.Key.From,
                                   Blank = "",
                                   s.Key.Target,
                                   HorizontalAngle = s.Average(a => a.HorizontalAngle),
                                   HorizontalDistance = s.Average(a => a.HorizontalDistance),
                                   s.Key.Vertical,
                                   s.Key.VerticalUnit
                               }).ToList();

                SaveFileDialog save = new SaveFileDialog();
                save.Filter = "csv file (*.csv)|*.csv";
                save.FilterIndex = 1;
                save.RestoreDirectory = true;
                if (save.ShowDialog() == DialogResult.OK)
                {
                    using (StreamWriter wr = new StreamWriter(save.FileName, false))
                    {
                        foreach (var row in groupBy)
                        {
                            Console.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},", row.Station, row.Backsight, row.From, row.Blank, row.Target, DDtoDMS(row.HorizontalAngle), Math.Round(row.HorizontalDistance, 3), row.Vertical, row.VerticalUnit);
                            // From is written as a plain number with four decimals ("1.5" becomes
                            // "1.5000"), not converted to D.MMSS as in the SDR output.
                            wr.WriteLine(row.Station + "," + row.Backsight + "," + string.Format("{0:0.0000}", double.Parse(row.From)) + "," + row.Blank + "," + row.Target + "," + DDtoDMS(row.HorizontalAngle) + "," + Math.Round(row.HorizontalDistance, 3) + "," + row.Vertical + "," + row.VerticalUnit);
                        }

                    }
                    MessageBox.Show("Result(s) successfully exported at \n" + save.FileName);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
            finally
            {
                Console.WriteLine("Executing finally block.");
            }
        }

        /// <summary>
        /// Horizontal distance is |sin(VA)| times the slope distance, with VA already in decimal
        /// degrees. For example, SD 100 at VA 90 gives 100, and at VA 60 it gives about 86.6.
        /// </summary>
        public float Convert2CalcHDSDR(float SD, float VA)
        {

            float sinVA = SinOfDegrees(VA);
            float result = (sinVA * SD);
            result = result < 0 ? (result * -1) : result;
            return result;
        }

        public float Convert2DecimalAndCalcHDRaw(float SD, string va)
        {

            // va is in packed D.MMSS form. For example, "90.15305" gives degrees 90, minutes "15"
            // and seconds "305". A string with no digits before the dot gives an empty degrees
            // part, which makes int.Parse throw.
            int degrees = int.Parse(GetUntilOrEmpty(va, "."));
            string strMinutes = va.Substring(degrees.ToString().Length + 1, 2);
            string strSeconds = va.Substring(degrees.ToString().Length + 3, va.Length - (degrees.ToString().Length + 3));

            // Seconds are cut to two digits and rounded on the third. "305" becomes 31, because 5
            // > 4. With "59" and a carry, the result 60 is still valid numerically, as 60/3600
            // adds one minute.
            if (strSeconds.Length > 2)
            {
                string roundedSeconds = strSeconds.Substring(0, 2);
                if (int.Parse(strSeconds.Substring(2, 1)) > 4)
                {
                    roundedSeconds = (int.Parse(roundedSeconds) + 1).ToString();
                }
                strSeconds = roundedSeconds;
            }

            // Continuing the example: 90 + 15/60 + 31/3600 ≈ 90.2586 degrees.
            float VA = degrees + (float.Parse(strMinutes) / 60) + (float.Parse(strSeconds) / 3600);
            float sinVA = SinOfDegrees(VA);
            float result = (sinVA * SD);
            result = result < 0 ? (result * -1) : result;
            return result;
        }

        public float SinOfDegrees(float angle)
        {
            // Converts degrees to radians before taking the sine, so 30 gives 0.5.
            return Convert.ToSingle(Math.Sin((Math.PI * angle) / 180.0));
        }

        /// <summary>
        /// Angles read on face 2 ("09F2") are turned 180 degrees and wrapped back into 0–360: 10
        /// gives -170, which becomes 190. Face-1 angles are returned unchanged.
        /// </summary>
        public float Convert2DecimalAndFaceSDR(float ha, string face)
        {
            if (face.Equals("09F2"))
            {
                ha = ha - 180;
                if (ha < 0)
                {
                    ha = (ha + 360);
                }
            }
            return ha;
        }
        /// <summary>
        /// Parses fwdbrg from D.MMSS to decimal degrees, with the same seconds rounding as
        /// Convert2DecimalAndCalcHDRaw. "45.3000" gives 45.5.
        /// </summary>
        public float Convert2DecimalAndFaceRaw(string fwdbrg, string va)
        {

            int degrees = int.Parse(GetUntilOrEmpty(fwdbrg, "."));
            string strMinutes = fwdbrg.Substring(degrees.ToString().Length + 1, 2);
            string strSeconds = fwdbrg.Substring(degrees.ToString().Length + 3, fwdbrg.Length - (degrees.ToString().Length + 3));

            if (strSeconds.Length > 2)
            {
                string roundedSeconds = strSeconds.Substring(0, 2);
                if (int.Parse(strSeconds.Substring(2, 1)) > 4)
                {
                    roundedSeconds = (int.Parse(roundedSeconds) + 1).ToString();
                }
                strSeconds = roundedSeconds;
            }

            float fwdbrgn = degrees + (float.Parse(strMinutes) / 60) + (float.Parse(strSeconds) / 3600);
            // A vertical angle from 180 to 360 (both ends included) marks face 2, so the bearing
            // is turned 180 degrees and wrapped: 45.5 becomes 225.5.
            if (float.Parse(va) >= 180 && float.Parse(va) <= 360)
            {
                fwdbrgn = fwdbrgn - 180;
                if (fwdbrgn < 0)
                {
                    fwdbrgn = (fwdbrgn + 360);
                }
            }
            return fwdbrgn;

        }


        /// <summary>
        /// Returns the text before the first stopAt, using an ordinal match. Returns an empty
        /// string when text is blank, when stopAt is missing, or when stopAt is the first
        /// character.
        /// </summary>
        public string GetUntilOrEmpty(string text, string stopAt = ".")
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (charLocation > 0)
                {
                    return text.Substring(0, charLocation);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Packs decimal degrees as D.MMSS. 45.5 gives "45.3000". The sign is dropped, so -45.5
        /// gives the same result.
        /// </summary>
        public static string DDtoDMS(double coordinate)
        {
            coordinate = Math.Abs(coordinate);
            double intDegrees = Math.Floor(coordinate);
            coordinate = coordinate - intDegrees;
            coordinate = coordinate * 60;
            double intMinutes = Math.Floor(coordinate);
            coordinate = coordinate - intMinutes;
            coordinate = coordinate * 60;
            // Seconds are rounded and can reach 60, and the two checks below carry that upward.
            // For example, 10.99999 gives 10° 59′ 59.96″. That rounds to 60 seconds, which turns
            // into 60 minutes and then 11 degrees, so the output is "11.0000".
            double intSeconds = Math.Round(coordinate);

            if (intSeconds >= 60) { intMinutes++; intSeconds = 0; }
            if (intMinutes >= 60) { intDegrees++; intMinutes = 0; }
            string sDegrees = intDegrees.ToString();
            string sMinutes = intMinutes.ToString().PadLeft(2, '0');
            string sSeconds = intSeconds.ToString().PadLeft(2, '0');
            return String.Format(@"{0}.{1}{2}", sDegrees, sMinutes, sSeconds);
        }

        /// <summary>
        /// One observation row before grouping. Blank is always empty and only keeps an empty
        /// column in the CSV.
        /// </summary>
        public class TField
        {
            public string Station { get; set; }
            public string Backsight { get; set; }
            public string From { get; set; }
            public string Blank { get; set; }
            public string Target { get; set; }
            public float HorizontalAngle { get; set; }
            public float HorizontalDistance { get; set; }
            public string Vertical { get; set; }
            public string VerticalUnit { get; set; }
        }

        private void OpenFileDialog()
        {
            OpenFileDialog open = new OpenFileDialog();
            open.InitialDirectory = "c:\\";
            // The filter the user leaves selected, not the file's extension or contents, decides
            // which reader runs: index 1 means Nikon, index 2 means SDR.
            open.Filter = "Nikon Raw File (*.RAW)|*.RAW|SDR 33 File (*.SDR)|*.SDR";
            open.FilterIndex = 1;
            open.RestoreDirectory = true;
            if (open.ShowDialog() == DialogResult.OK)
            {
                if (open != null)
                {
                    // SafeFileName is only the file name, for display; FileName is the full path
                    // that the readers open.
                    lblSource.Text = open.SafeFileName;
                    _FileName = open.SafeFileName;
                    _FilePath = open.FileName;
                    switch (open.FilterIndex)
                    {
                        case 1: //Nikon Raw
                            lblFormatType.Text = "Nikon Raw File";
                            _FileType = "NIKON_RAW";
                            break;
                        case 2: // SDR 33 
                            lblFormatType.Text = "SDR 33 File";
                            _FileType = "SDR33";
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    MessageBox.Show("File Not Found");
                }
            }
        }
    }
}
