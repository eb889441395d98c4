/*
 * Exercises the chromatography data convertor plug-in end to end against a fresh temporary root
 * folder. Each test builds a plug-in through Start, which writes the host's report settings and
 * calls Init. It then feeds the two-channel run from Run through ChangeData or AfterUpdateData.
 * Finally it reads back the reports and signal files written into the run's raw-data folder or a
 * copy folder. Every test gets its own root, which Dispose removes.
 */
using System.Globalization;
using System.Text;

using PelteTor.Chroma;
using PelteTor.Chroma.Algorithm;
using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Modules;

using Xunit;

// The application root is static, so the tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPluginChromData.Tests
{
    /// <summary>
    /// Drives the plug-in as the host does: root set to a fresh folder, Init, then the data hooks.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Semicolon-separated column keys for labelResOrder. The AgilentTxt1 test expects these
        /// four keys to give peak number, name, area and content columns, with a unit column added
        /// after them.
        /// </summary>
        private const string AllColumns = "checkResultIndex;checkResultCompound;checkResultArea;checkResultRawCon";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own uniquely
        /// named folder.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("chromdata").FullName;

        /// <summary>
        /// Used as the run's RawPath, so reports and signal files land here unless a SavePath copy
        /// is asked for.
        /// </summary>
        private string RunDir => _root + "/Data/Run1";

        public PluginTests()
        {
            // Keeps decimal points as dots, so the expected report text such as 100.0000 and
            // 0.5000 matches.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Must be set before Start, because ReportCreater and the plug-in's settings file are
            // both located from the root.
            mConfig.RootPath = _root;
            Directory.CreateDirectory(RunDir);
        }

        public void Dispose()
        {
            // Recursive delete also removes the reports, signals and the saved settings file.
            Directory.Delete(_root, true);
        }

        private CPluginChromDataConvertor Start(string resOrder = AllColumns, bool showUnknown = true, bool showUnCalib = true)
        {
            // The bools interpolate as True and False, which GetCfgBool accepts because it
            // compares without regard to case.
            File.WriteAllText(_root + "/ReportCreater.xml",
                $"<ReportCreater><labelResOrder>{resOrder}</labelResOrder><checkShowUnknown>{showUnknown}</checkShowUnknown>" +
                $"<checkShowUnCalib>{showUnCalib}</checkShowUnCalib></ReportCreater>");
            CPluginChromDataConvertor plugin = new CPluginChromDataConvertor();
            plugin.Init(new ProChromSysCfg(), new ProChromUsrCfg());
            return plugin;
        }

        private static PeakStruct Peak(string name, double apexTime, double area, double rawCon)
        {
            // Width is fixed at 0.1, height is area/10 and normalCon is area/2, so area 100 gives
            // height 10 and normalCon 50. An unnamed peak also gets an empty unit.
            return new PeakStruct { name = name, unit = name == "" ? "" : "%", apexTime = apexTime, width = 0.1, area = area, height = area / 10, rawCon = rawCon, normalCon = area / 2 };
        }

        private static ChannelDataPackage Channel(string name, double interval, double[] values, params PeakStruct[] peaks)
        {
            // Point i of the signal lies at i × interval minutes, so channel 1's second value,
            // 2.5, lies at 0.5 minutes.
            ChannelDataPackage channel = new ChannelDataPackage { Info = new ChannelInfo { Name = name }, Algorithm = new ChromAlgorithm { Interval = interval, Values = values.ToList() } };
            channel.Results.List.AddRange(peaks);
            return channel;
        }

        /// <summary>
        /// Two channels, 400 of area in all: 甲烷 100, an unnamed peak 50, 乙烷 50 with no content,
        /// and on the second channel an unnamed peak 200.
        /// </summary>
        private ChromDataPackage Run()
        {
            ChromDataPackage data = new ChromDataPackage();
            data.ChromInfo.Time = "2026-12-13 10:20:30";
            data.ChromInfo.RawPath = RunDir;
            data.ChromInfo.Sample = "样品A";
            data.ChromInfo.BindSeqItem.SampleName = "样品A";
            // Index 7 is what the [N], [NN] and [NNN] tokens pad to 7, 07 and 007.
            data.ChromInfo.BindSeqItem.Index = 7;
            data.ChromInfo.BindSeqItem.ProcessMtd = "处理";
            // The bound method value named LIMS ID supplies the batch number that the AgilentTxt1
            // report prints.
            data.ChromInfo.BindSeqItem.BindMtdValues.Add(new MtdValue { Name = "LIMS ID", Params = { new MtdParam { Value = "L-42" } } });
            data.ChromInfo.List.Add(new ChannelInfo { Name = "FID1", RawData = "ch1.raw" });
            data.ChromInfo.List.Add(new ChannelInfo { Name = "TCD1", RawData = "ch2.raw" });
            data.RunMtd.Name = "采集";
            // Run length of 15 minutes; the report's stop time is the injection time plus this, so
            // 10:20:30 becomes 10:35:30.
            data.RunMtd.Time = 15;
            data.Channels.Add(Channel("FID1", 0.5, new[] { 1, 2.5 }, Peak("甲烷", 1, 100, 1.5), Peak("", 2, 50, 0.5), Peak("乙烷", 3, 50, 0)));
            data.Channels.Add(Channel("TCD1", 0.25, new[] { 3.0 }, Peak("", 1.5, 200, 2)));
            return data;
        }

        /// <summary>
        /// Starts the plug-in with these report settings, writes the run in the text layout type
        /// and reads the report back.
        /// </summary>
        private string[] Report(ChromaDataConvertType type, bool showUnknown = true, bool showUnCalib = true)
        {
            CPluginChromDataConvertor plugin = Start(showUnknown: showUnknown, showUnCalib: showUnCalib);
            plugin.UsrCfg.ConvertType = type;
            plugin.AfterUpdateData(Run(), 0);
            // The text report is named from the sample name and the injection time in
            // SysParams.DataPathTimeFormat.
            return File.ReadAllLines(RunDir + "/样品A_20261213102030.txt");
        }

        [Fact]
        public void Settings_SavedAreReadBackByNewPlugin_BrokenFileKeepsDefaults()
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.ConvertType = ChromaDataConvertType.AgilentTxtPONA;
            plugin.UsrCfg.SignalType = ChromaSignalConvertType.Custom1;
            plugin.UsrCfg.SavePath = "/copies";
            plugin.UsrCfg.ExportSignal = false;
            Assert.True(plugin.SaveUsrCfg());

            // A new plug-in's Init is expected to read back the settings file that SaveUsrCfg just
            // wrote.
            CPluginChromDataUsrCfg read = Start().UsrCfg;
            Assert.Equal(ChromaDataConvertType.AgilentTxtPONA, read.ConvertType);
            Assert.Equal(ChromaSignalConvertType.Custom1, read.SignalType);
            Assert.Equal("/copies", read.SavePath);
            Assert.False(read.ExportSignal);

            // A truncated file must load without throwing and leave every setting at its default.
            File.WriteAllText(_root + "/CPlugins/CPluginChromData/CPluginChromDataUsrCfg.xml", "<CPluginChromDataUsrCfg><SavePath>");
            CPluginChromDataUsrCfg defaults = Start().UsrCfg;
            Assert.Equal(ChromaDataConvertType.CSV, defaults.ConvertType);
            Assert.Equal("", defaults.SavePath);
            Assert.True(defaults.ExportSignal);
        }

        [Fact]
        public void ChangeData_KeepsRunAndChannel_MissingChannelComesBackAsInfo()
        {
            CPluginChromDataConvertor plugin = Start();
            ChromDataPackage data = Run();

            Assert.Equal("", plugin.ChangeData(data, 1).Info);
            Assert.Same(data, plugin.CurrentData);
            Assert.Equal(1, plugin.ChanIndex);

            // Channel 5 is absent from a two-channel run. The plug-in is expected to report this
            // in Info rather than throw, yet still record the index.
            Assert.NotEmpty(plugin.ChangeData(data, 5).Info);
            Assert.Equal(5, plugin.ChanIndex);
        }

        [Fact]
        public void Csv_WritesRunFieldsAndOneRowPerPeakOfChannel0()
        {
            CPluginChromDataConvertor plugin = Start();
            // Channel 1 is passed, but Report01 is still expected to hold the three peaks of
            // channel 0.
            plugin.AfterUpdateData(Run(), 1);

            string[] fields = File.ReadAllLines(RunDir + "/Report00.CSV");
            Assert.Equal("\"Sample Name\",\"样品A\",\"\"", fields[0]);
            Assert.Contains($"\"Data File\",\"{RunDir}\",\"{RunDir}\"", fields);
            Assert.Contains("\"Number of Signals\",\"2\",\"\"", fields);
            Assert.Contains("\"Signal 1\",\"FID1\",\"\"", fields);
            // Each row holds index, apex time, the type BP padded to four characters, width, area,
            // height and normalCon.
            Assert.Equal(new[] { "0,1,\"BP  \",0.1,100,10,50", "1,2,\"BP  \",0.1,50,5,25", "2,3,\"BP  \",0.1,50,5,25" },
                File.ReadAllLines(RunDir + "/Report01.CSV"));
        }

        [Fact]
        public void AgilentTxt1_ColumnsInOrderWithUnit_BatchStopTimeAndTotals()
        {
            string[] lines = Report(ChromaDataConvertType.AgilentTxt1);
            Assert.Contains("批号: L-42", lines);
            Assert.Contains("停止时间: 2026-12-13 10:35:30", lines);
            int table = Array.IndexOf(lines, "[分析结果]");
            // Ideographs count as two columns when padding. The first column is 11 wide and the
            // rest are 13, each row ending in two spaces.
            Assert.Equal("       峰序       组分名       峰面积         含量         单位  ", lines[table + 2]);
            Assert.Equal("          1         甲烷     100.0000       1.5000            %  ", lines[table + 4]);
            // Numbering runs on across channels, so channel 2's unnamed peak is row 4, with a
            // blank name and blank unit.
            Assert.Equal("          4                  200.0000       2.0000               ", lines[table + 7]);
            // Totals cover both channels: area 100+50+50+200 = 400 and content 1.5+0.5+0+2 = 4.
            Assert.Equal("                       总计:     400.0000       4.0000             ", lines[table + 9]);
        }

        [Fact]
        public void AgilentTxt1_ShowUnCalibOff_SkipsZeroContentPeaks()
        {
            string[] lines = Report(ChromaDataConvertType.AgilentTxt1, showUnCalib: false);
            Assert.DoesNotContain(lines, line => line.Contains("乙烷"));
            // Dropping the zero-content peak leaves three rows, so the last one is numbered 3, and
            // the total area falls to 100+50+200 = 350.
            Assert.StartsWith("          3  ", lines[^3]);
            Assert.Contains("     350.0000", lines[^1]);
        }

        [Fact]
        public void AgilentTxtSimuDist_PercentOverAllChannels_UnknownNumberedOnlyWhenShown()
        {
            string[] lines = Report(ChromaDataConvertType.AgilentTxtSimuDist);
            int table = Array.FindIndex(lines, line => line.StartsWith("----------|"));
            // Percent is taken over all channels, so 100 of 400 is 25. Area and height use
            // five-decimal exponent form, and BB marks a peak that starts and ends on the
            // baseline.
            Assert.Equal("      甲烷   1.000    BB  0.1000    1.00000e2    1.00000e1 25.00000     1.5000", lines[table + 1]);
            // An unnamed peak shows a running unknown number in the name column; channel 2's
            // unnamed peak gets 2.
            Assert.Equal("         1   2.000    BB  0.1000    5.00000e1    5.00000e0 12.50000     0.5000", lines[table + 2]);
            Assert.Equal("         2   1.500    BB  0.1000    2.00000e2    2.00000e1 50.00000     2.0000", lines[table + 4]);
            Assert.Equal("总量 :                              4.00000e2    4.00000e1  100.000     4.0000", lines[table + 5]);

            lines = Report(ChromaDataConvertType.AgilentTxtSimuDist, showUnknown: false);
            // With unknowns hidden, both unnamed peaks drop out, so the row after 甲烷 is 乙烷 and the
            // totals follow directly.
            Assert.StartsWith("      乙烷 ", lines[table + 2]);
            Assert.StartsWith("总量 :", lines[table + 3]);
        }

        [Fact]
        public void AgilentTxtPONA_StartsFromNarrowerColumns()
        {
            string[] lines = Report(ChromaDataConvertType.AgilentTxtPONA);
            int table = Array.FindIndex(lines, line => line.StartsWith("-----|"));
            // The dashed rule gives the column widths: 5, 7, 4, 7, 10, 10, 8 and 10. The name
            // column is 5 wide here, against 10 in SimuDist.
            Assert.Equal("-----|-------|----|-------|----------|----------|--------|----------|", lines[table]);
            Assert.Equal(" 甲烷   1.000   BB  0.1000  1.00000e2  1.00000e1 25.00000     1.5000", lines[table + 1]);
            Assert.Equal("总量 :                      4.00000e2  4.00000e1  100.000     4.0000", lines[table + 5]);
        }

        /// <summary>
        /// Default signal names take the channel's raw-data name with a new extension, as ch1.raw
        /// becomes ch1.txt. The CSV format gets the .csv extension.
        /// </summary>
        [Theory]
        [InlineData(ChromaSignalConvertType.Txt, false, "ch1.txt", "0.5000\t2.5")]
        [InlineData(ChromaSignalConvertType.Txt, true, "ch1.txt", "2026-12-13 10:21:00.000\t2.5")]
        [InlineData(ChromaSignalConvertType.Simple, false, "ch1.txt", "2.5")]
        [InlineData(ChromaSignalConvertType.Custom1, false, "ch1.txt", "0.5000\t2.50000E+000")]
        [InlineData(ChromaSignalConvertType.CSV, false, "ch1.csv", "0.5,2.5")]
        public void Signal_EachFormatWritesEveryChannel(ChromaSignalConvertType type, bool withDate, string file, string secondLine)
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.ExportReport = false;
            plugin.UsrCfg.SignalType = type;
            plugin.UsrCfg.TxtWithDate = withDate;
            plugin.AfterUpdateData(Run(), 0);

            Assert.Equal(secondLine, File.ReadAllLines(RunDir + "/" + file)[1]);
            // Channel 2 has a single point, so a single line also shows that no format writes a
            // header.
            Assert.Single(File.ReadAllLines(RunDir + "/" + file.Replace("1", "2")));
        }

        [Fact]
        public void Signal_FormatWithChannelNumberNamesOneFilePerChannel()
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.ExportReport = false;
            // [n] becomes the channel's 1-based number and replaces the raw-data names.
            plugin.UsrCfg.SignalFormat = "sig[n]";
            plugin.AfterUpdateData(Run(), 0);

            Assert.Equal(new[] { "sig1.txt", "sig2.txt" }, Directory.GetFiles(RunDir).Select(Path.GetFileName).Order());
        }

        [Fact]
        public void SavePath_GetsCopiesUnderTheSameSubFolders()
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.SavePath = _root + "/copies";
            plugin.AfterUpdateData(Run(), 0);

            // Ordinal order sorts uppercase R before lowercase c. Copies keep the run folder name
            // Run1 and include both the reports and the signals.
            Assert.Equal(new[] { "Report00.CSV", "Report01.CSV", "ch1.txt", "ch2.txt" },
                Directory.GetFiles(_root + "/copies/Run1").Select(Path.GetFileName).Order(StringComparer.Ordinal));
        }

        [Fact]
        public void ExportsOff_WriteNothing()
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.ExportReport = false;
            plugin.UsrCfg.ExportSignal = false;

            // With both exports off, Info stays empty and the run folder stays empty.
            Assert.Equal("", plugin.AfterUpdateData(Run(), 0).Info);
            Assert.Empty(Directory.GetFiles(RunDir));
        }

        [Fact]
        public void FileNameTokens_UnknownTokenStays_UnparsedTimeLeavesName()
        {
            CPluginChromDataConvertor plugin = Start();
            ChromDataPackage data = Run();

            // [T] is the injection time in the data-path format, and an unknown token like [X] is
            // left as written.
            Assert.Equal("样品A_采集_处理_7_07_007_20261213102030_[X]", plugin.ParseNameVariables("[S]_[AM]_[PM]_[N]_[NN]_[NNN]_[T]_[X]", data));

            data.ChromInfo.Time = "not a time";
            // When Time does not parse, the whole name comes back unchanged, [S] included.
            Assert.Equal("[S]_[DS]", plugin.ParseNameVariables("[S]_[DS]", data));
        }

        [Fact]
        public void CharLength_CountsOnlyIdeographsDouble_LenWithChineseEverythingAbove()
        {
            // GetCharLength doubles only the two ideographs: 2×2+3 = 7. GetLenWithChinese doubles
            // every non-ASCII character, including the full-width parentheses: 4×2+1 = 9.
            Assert.Equal(7, CPluginChromDataConvertor.GetCharLength("含量（%）"));
            Assert.Equal(9, Start().GetLenWithChinese("含量（%）"));
        }

        [Fact]
        public void Encoding_GbkBytes_Utf8WithoutMark_UnknownNameSkipsOnlyTheReport()
        {
            CPluginChromDataConvertor plugin = Start();
            plugin.UsrCfg.ConvertType = ChromaDataConvertType.AgilentTxt1;
            plugin.UsrCfg.ExportSignal = false;

            foreach (string name in new[] { "GBK", "UTF-8" })
            {
                plugin.UsrCfg.EncodingType = name;
                plugin.AfterUpdateData(Run(), 0);
                byte[] start = Encoding.GetEncoding(name).GetBytes("[实验信息]");
                // The file must start with the encoded heading itself, which means no UTF-8 byte
                // order mark and GBK's two-byte ideographs.
                Assert.Equal(start, File.ReadAllBytes(RunDir + "/样品A_20261213102030.txt").Take(start.Length));
            }

            plugin.UsrCfg.EncodingType = "no-such-encoding";
            plugin.UsrCfg.ExportSignal = true;
            // An unknown encoding skips only the report: Info stays empty and the signal files are
            // still written.
            Assert.Equal("", plugin.AfterUpdateData(Run(), 0).Info);
            Assert.True(File.Exists(RunDir + "/ch1.txt"));
        }
    }
}
