/*
 * Exports chromatography results after each data update, as a peak report and as one raw-signal
 * file per channel whose Algorithm is a ChromAlgorithm. The report is either a pair of CSV files
 * or one of three fixed-width text layouts. AfterUpdateData drives both exports. ExportReport
 * first resolves the text encoding into _encodingType and then picks a writer; SaveRawData2CSV
 * reads that same field, so it uses whatever encoding the last ExportReport call chose, or
 * Encoding.Default before any call. Files go into the run's RawPath, named from the FileFormat
 * template through ParseNameVariables, and Copy2Path then mirrors each finished file under
 * SavePath. Export errors are caught and logged, not passed to the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;


using OxyPlot.Series;

using PelteTor.DataDef;
using PelteTor.Chroma;
using PelteTor.Common;
using PelteTor.Logger;
using PelteTor.Chroma.Algorithm;

namespace PelteTor.Modules
{
    /// <summary>
    /// 数据转换模块
    /// </summary>
    public class CPluginChromDataConvertor : ChromPluginModel
    {
        /// <summary>
        /// Loaded by Init from CPluginChromDataUsrCfg.xml under the configuration root and written
        /// back by SaveUsrCfg. Until Init succeeds it holds a default-constructed configuration.
        /// Its flags and formats are read again on every export, so a change takes effect on the
        /// next AfterUpdateData.
        /// </summary>
        public CPluginChromDataUsrCfg UsrCfg { get; set; } = new CPluginChromDataUsrCfg();

        /// <summary>
        /// Encoding for the text reports and for SaveRawData2CSV. ExportReport overwrites it on
        /// each call, so between calls it holds the last encoding chosen. The CSV report pair and
        /// SaveRawData2TxtCustom1 ignore it and write Encoding.UTF8.
        /// </summary>
        public Encoding _encodingType = Encoding.Default;

        /// <summary>
        /// Set by ChangeData before the base handler runs, so it holds the latest package even when
        /// the base call throws. It is null until ChangeData is first called.
        /// </summary>
        public ChromDataPackage? CurrentData { get; private set; }

        /// <summary>
        /// Channel index passed with that same ChangeData call, stored alongside CurrentData.
        /// </summary>
        public int ChanIndex { get; private set; }

        /// <summary>
        /// Display name this module reports to the host.
        /// </summary>
        public override string GetName()
        {
            return "数据转换模块";
        }

        /// <summary>
        /// Registers the code-page encoding provider and then loads UsrCfg from XML. The
        /// registration must come before ExportReport resolves an encoding by name, because code
        /// pages outside the built-in set, such as the GB family, resolve only once it is in place.
        /// The syscfg and usrcfg arguments are not read. Any exception is logged and leaves UsrCfg
        /// at its previous value, because the assignment never happens.
        /// </summary>
        public override void Init(ProChromSysCfg syscfg, ProChromUsrCfg usrcfg)
        {
            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                UsrCfg = mConfig.XmlRead<CPluginChromDataUsrCfg>(mConfig.GetRootPath() + "/CPlugins/CPluginChromData/CPluginChromDataUsrCfg.xml", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Writes UsrCfg to the same path Init reads, so a saved configuration is what the next
        /// Init loads. Returns XmlWrite's result, or false when it throws.
        /// </summary>
        public bool SaveUsrCfg()
        {
            try
            {
                return mConfig.XmlWrite(mConfig.GetRootPath() + "/CPlugins/CPluginChromData/CPluginChromDataUsrCfg.xml", UsrCfg, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// 在修改数据通道前
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="chan">通道</param>
        public override RespMsg ChangeData(ChromDataPackage data, int chan)
        {
            // Stored before the try, so the values are kept even if the base handler throws.
            CurrentData = data;
            ChanIndex = chan;
            RespMsg resp = new RespMsg();

            try
            {
                return base.ChangeData(data, chan);
            }
            catch (Exception ex)
            {
                // On an exception the message goes into a fresh RespMsg whose other fields keep
                // their defaults; otherwise the base result is returned unchanged.
                Log.Error(ex);
                resp.Info = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// 在数据更新以前
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="chan">通道</param>
        public override RespMsg BeforeUpdateData(ChromDataPackage data, int chan)
        {
            // Adds no behaviour of its own. The base result passes through, and a thrown exception
            // becomes a default RespMsg that carries the message.
            RespMsg resp = new RespMsg();

            try
            {
                return base.BeforeUpdateData(data, chan);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                resp.Info = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// 在数据更新之后
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="chan">通道</param>
        public override RespMsg AfterUpdateData(ChromDataPackage data, int chan)
        {
            // The report is written before the signal files. Each writer catches its own I/O
            // errors, so a failed report does not stop the signal export or the base call. An
            // unknown EncodingType name is logged and ends ExportReport, not this
            // method.
            if (UsrCfg.ExportReport)
            {
                // 输出报告
                ExportReport(data);
            }

            if (UsrCfg.ExportSignal)
            {
                //输出单通道原始数据
                ConvertSignal2File(data);
            }

            // This method returns the base handler's RespMsg; the exports add nothing to it.
            return base.AfterUpdateData(data, chan);
        }

        
        /// <summary>
        /// Chooses the report encoding, then writes the report in the layout named by
        /// UsrCfg.ConvertType. A ConvertType that matches none of the four branches writes nothing.
        /// The chosen encoding stays in _encodingType after the method returns, and later
        /// SaveRawData2CSV calls use it.
        /// </summary>
        public void ExportReport(ChromDataPackage data)
        {
            if (!string.IsNullOrWhiteSpace(UsrCfg.EncodingType))
            {
                // Any name Encoding.GetEncoding accepts works here, including code-page names,
                // because Init registered the provider. An unknown name is logged and no report is written.
                try
                {
                    _encodingType = Encoding.GetEncoding(UsrCfg.EncodingType);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return;
                }
            }
            else
            {
                // A null, empty or blank EncodingType falls back to the platform default encoding.
                _encodingType = Encoding.Default;
            }

            // 使用不带BOM的UTF8编码
            if (_encodingType == Encoding.UTF8)
            {
                // Encoding has no == overload, so the test compares object references with the
                // shared Encoding.UTF8 instance, not code pages.
                _encodingType = new UTF8Encoding(false);
            }

            if (UsrCfg.ConvertType == ChromaDataConvertType.CSV)
            {
                // Channel index 0 is passed, so only the first channel's peaks reach the CSV peak
                // table, and those files are written in UTF-8 whatever encoding was chosen above.
                ConvertData2CSV(data, 0);
            }
            else if (UsrCfg.ConvertType == ChromaDataConvertType.AgilentTxt1)
            {
                //输出Agilent格式的数据
                ConvertData2AgilentTxt1(data);
            }
            else if (UsrCfg.ConvertType == ChromaDataConvertType.AgilentTxtSimuDist) 
            {
                //输出Agilent格式的模拟蒸馏txt文件数据
                ConvertData2AgilentTxtSimuDist(data);
            }
            else if (UsrCfg.ConvertType == ChromaDataConvertType.AgilentTxtPONA)
            {
                //输出Agilent不带抬头信息的txt文件数据
                ConvertData2AgilentTxtPONA(data);
            }           
        }

        #region Private

        /// <summary>
        /// 字符串内字符转换来自FileName、Quantity的域
        /// </summary>
        /// <param name="var">字符串</param>
        /// <param name="data">源数据</param>
        /// <returns>转化后的字符串</returns>
        public string ParseNameVariables(string var, ChromDataPackage data)
        {
            // Works on a copy of the template. If building the lookup table throws, for instance
            // on an unparsable injection time, the exception is logged and the template comes back
            // as given.
            string str = var;

            try
            {
                // Convert.ToDateTime parses ChromInfo.Time under the current culture. The Date and
                // Time entries below both format it with the same SysParams.DataPathTimeFormat.
                DateTime time = Convert.ToDateTime(data.ChromInfo.Time);

                // Keys are the description strings of NameFormatType values, which the loop
                // compares with whole bracketed tokens, brackets included. The three index entries
                // pad the sequence index with zeros to at least 1, 2 and 3 digits, so index 7
                // gives 7, 07 and 007.
                Dictionary<string, string> variables = new Dictionary<string, string>()
                {
                    { NameFormatType.Date.GetDescription(), time.ToString(SysParams.DataPathTimeFormat) },
                    { NameFormatType.AcqMtd.GetDescription(), data.RunMtd.Name },
                    { NameFormatType.ProcMtd.GetDescription(), data.ChromInfo.BindSeqItem.ProcessMtd },
                    { NameFormatType.SeqIndexNumberA.GetDescription(), data.ChromInfo.BindSeqItem.Index.ToString("0") },
                    { NameFormatType.SeqIndexNumberAA.GetDescription(), data.ChromInfo.BindSeqItem.Index.ToString("00") },
                    { NameFormatType.SeqIndexNumberAAAA.GetDescription(), data.ChromInfo.BindSeqItem.Index.ToString("000") },
                    { NameFormatType.Sample.GetDescription(), data.ChromInfo.BindSeqItem.SampleName },
                    { NameFormatType.Time.GetDescription(), time.ToString(SysParams.DataPathTimeFormat) },
                };

                // The pattern is non-greedy, so each match ends at its first closing bracket: in
                // "[A]_[B]" the matches are [A] and [B], not the whole string. Tokens with no
                // entry in the table stay in the result as written.
                string pattern = "\\[.*?\\]";
                Regex regex = new Regex(pattern);
                
                // Matches are taken from the template as it was before any replacement. Replace
                // swaps every occurrence at once, so a repeated token is handled on its first
                // match and later matches find nothing left to replace. A null table value, such
                // as a missing sample name, makes Replace delete the token.
                foreach (Match match in regex.Matches(str))
                {
                    if (variables.ContainsKey(match.Value))
                    {
                        str = str.Replace(match.Value, variables[match.Value]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return str;
        }

        /// <summary>
        /// 计算字符串的字符长度，一个汉字长度为2
        /// </summary>
        /// <param name="input">字符串</param>
        /// <returns>字符串的长度</returns>
        public static int GetCharLength(string input)
        {
            int lengthOfString = 0;

            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];

                // Only the CJK Unified Ideographs block U+4E00 to U+9FFF counts double, so "峰面积"
                // measures 6 and "Area" measures 4. Full-width punctuation and each half of a
                // surrogate pair count 1. GetLenWithChinese counts every code unit from U+4E00
                // upward as 2, so the two can disagree on characters above U+9FFF.
                if (ch >= 0x4E00 && ch <= 0x9FFF)
                {
                    // Chinese character, count as 2
                    lengthOfString += 2;
                }
                else
                {
                    // Non-Chinese character, count as 1
                    lengthOfString += 1;
                }
            }

            return lengthOfString;
        }

        /// <summary>
        /// Repeats str len times by concatenation. A len of zero or below returns an empty string,
        /// which the total-line padding reaches when the name column is narrower than its label.
        /// </summary>
        private string AddStr(string str, int len)
        {
            string nstr = "";

            for(int i=0;i<len;i++)
            {
                nstr += str;
            }

            return nstr;
        }

        /// <summary>
        /// Display width used by the fixed-width text reports. Every UTF-16 code unit at or above
        /// U+4E00 counts 2 and everything else counts 1, so "保留时间" measures 8 and "[min] " measures
        /// 6. text must not be null; a null throws NullReferenceException, which the report writers
        /// catch and log, and the report ends there.
        /// </summary>
        public int GetLenWithChinese(string text)
        {
            int directlen = 0;
            foreach (char c in text.ToCharArray())
            {
                if (c >= 0x4e00)
                {
                    directlen += 2;
                }
                else
                {
                    directlen++;
                }
            }
            return directlen;
        }

        /// <summary>
        /// Centres str in a field of len display columns. The first loop adds a space on both sides
        /// (len - width) / 2 times, and the second loop adds any leftover column on the left.
        /// Example: "峰" (width 2) in 11 columns gets 4 spaces on each side, giving width 10, then
        /// one more on the left for 11. A str as wide as len or wider comes back unchanged.
        /// </summary>
        private string FormatTitle(string str, int len)
        {
            string ret = str;
            int alllen = GetLenWithChinese(str);

            for(int i=0;i<(len-alllen)/2;i++)
            {
                ret = " " + ret + " ";
            }
            alllen = GetLenWithChinese(ret);
            for (int i=alllen;i<len;i++)
            {
                ret = " " + ret;
            }
            return ret;
        }

        /// <summary>
        /// Writes the simulated-distillation text report: a fixed header, three heading rows, one
        /// row per peak over all channels, and a total line. Column widths start at fixed minimums
        /// and are widened from the data. Headings are centred in width + 1 columns, and cells are
        /// right-aligned to width and joined by single spaces, so the two line up. The peak type
        /// column reads BB on every row. Exceptions, including those from Copy2Path, are logged,
        /// and the file stays as far as it was written.
        /// </summary>
        private void ConvertData2AgilentTxtSimuDist(ChromDataPackage data)
        {
            StreamWriter? writer = null;

            try
            {
                ReportCreater cfg = new ReportCreater();
                // labelResOrder in the report configuration is a semicolon-separated list of
                // column keys, with empty entries dropped. This layout only checks it for
                // checkResultRawCon, which adds the content column.
                string[] resOrders = cfg.GetCfgText("labelResOrder").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                // Trailing / and \ are trimmed so that a RawPath ending in the usual separator
                // does not produce a doubled one when the file name is joined.
                string dir = data.ChromInfo.RawPath.TrimEnd('/').TrimEnd('\\');
                // The expanded FileFormat template is used as the file name as it stands, so the
                // tokens it expands to must yield a valid name.
                string fileName = ParseNameVariables(UsrCfg.FileFormat, data);
                string file = dir + "/" + fileName + ".txt";
                // The false argument truncates any existing file of that name, so running the
                // export again replaces the earlier report.
                writer = new StreamWriter(file, false, _encodingType);

                int index = 1;

                // 初始化字符串长度，使其适应最大字符串长度
                int indexlen = 10;
                int rtlen = 7;
                int typelen = 5;
                int widthlen = 7;
                int arealen = 12;
                int heightlen = 12;
                int areaperlen = 8;
                int rawcollen = 10;

                // Widening pass: name, content, height and area widths each grow to at least their
                // longest text plus one. Height and area are measured from five-decimal
                // fixed-point text. For example, an area of 123456.78 gives "123456.78000" (12
                // characters) + 1, so arealen grows from 12 to 13. Retention time, type and width
                // keep their minimums.
                foreach (ChannelDataPackage channel in data.Channels)
                {
                    foreach (PeakStruct peak in channel.Results.List)
                    {
                        if (GetLenWithChinese(peak.name) + 1 > indexlen)
                        {
                            indexlen = GetLenWithChinese(peak.name) + 1;
                        }
                        if (GetLenWithChinese(peak.rawCon.ToString("0.0000")) + 1 > rawcollen)
                        {
                            rawcollen = GetLenWithChinese(peak.rawCon.ToString("0.0000")) + 1;
                        }
                        if (GetLenWithChinese(peak.height.ToString("0.00000")) + 1 > heightlen)
                        {
                            heightlen = GetLenWithChinese(peak.height.ToString("0.00000")) + 1;
                        }
                        if (GetLenWithChinese(peak.area.ToString("0.00000")) + 1 > arealen)
                        {
                            arealen = GetLenWithChinese(peak.area.ToString("0.00000")) + 1;
                        }
                    }
                }

                // Header lines end in an explicit CRLF on every platform. File, sample, time,
                // operator and method come from the package; the instrument, vial and
                // injection-volume lines are constant text.
                writer.Write("数据文件: " + data.ChromInfo.RawPath + "\r\n");
                writer.Write("样品名称: " + data.ChromInfo.Sample + "\r\n");
                writer.Write("仪器1 " + data.ChromInfo.Time + "\r\n");
                writer.Write("\r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("操作者          : " + data.ChromInfo.Operator + "\r\n");
                writer.Write("仪器            : 仪器1                              位置 : 样品瓶 101\r\n");
                writer.Write("                                                    进样量 : 0.1 µl\r\n");

                writer.Write("采集方法        : " + data.RunMtd.Name + "\r\n");
                writer.Write("最后修改        : " + data.RunMtd.EditedTime + "\r\n");
                writer.Write("分析方法        : " + data.ChromInfo.CalibSource + "\r\n");
                writer.Write("最后修改        : " + data.RunMtd.EditedTime + "\r\n");
                writer.Write("\r\n");

                // 报告标题处
                writer.Write("=====================================================================\r\n");
                writer.Write("                               面积百分比报告                               \r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("\r\n");
                writer.Write("排序　　　　　　      :      信号\r\n");
                writer.Write("乘积因子:                     :      1.0000\r\n");
                writer.Write("稀释因子:                     :      1.0000\r\n");
                writer.Write("内标使用乘积因子和稀释因子\r\n");
                writer.Write("\r\n");
                writer.Write("\r\n");

                writer.Write("信号 1: FID1 A, 前部信号\r\n");

                // 报告表头
                string title = "";

                // First heading row: each label is centred in its column width + 1, which matches
                // a cell plus its separating space. The content heading is added only when
                // checkResultRawCon is selected.
                title += FormatTitle("峰",indexlen + 1);
                title += FormatTitle("保留时间", rtlen + 1);
                title += FormatTitle("类型", typelen + 1);
                title += FormatTitle("峰宽", widthlen + 1);
                title += FormatTitle("峰面积", arealen + 1);
                title += FormatTitle("峰高", heightlen + 1);
                title += FormatTitle("峰面积", areaperlen + 1);
                if (resOrders.Contains("checkResultRawCon"))
                {
                    title += FormatTitle("含量", rawcollen + 1);
                }

                // The unit row adds its last cell whether or not the content column is shown, so
                // without that column the row just ends in blanks.
                string title2 = "";
                title2 += FormatTitle("#", indexlen + 1);
                title2 += FormatTitle("[min] ", rtlen + 1);
                title2 += FormatTitle("   ", typelen + 1);
                title2 += FormatTitle("[min] ", widthlen + 1);
                title2 += FormatTitle("[pA*s] ", arealen + 1);
                title2 += FormatTitle("[pA]", heightlen + 1);
                title2 += FormatTitle("% ", areaperlen + 1);
                title2+= FormatTitle("  ", rawcollen + 1);

                // Each column contributes width dashes and a bar, also width + 1 characters, so
                // the bars fall where the separating spaces sit in the data rows.
                string title3 = "";
                title3 += AddStr("-", indexlen) + "|";
                title3 += AddStr("-", rtlen) + "|";
                title3 += AddStr("-", typelen) + "|";
                title3 += AddStr("-", widthlen) + "|";
                title3 += AddStr("-", arealen) + "|";
                title3 += AddStr("-", heightlen) + "|";
                title3 += AddStr("-", areaperlen) + "|";
                if (resOrders.Contains("checkResultRawCon"))
                {

                    title3 += AddStr("-", rawcollen) + "|";
                }

                writer.Write(title + "\r\n");
                writer.Write(title2 + "\r\n");
                writer.Write(title3 + "\r\n");

                // Grand totals over all channels. Area and height feed the percentages and the
                // total line, and rawConSum feeds the content total. These sums include every
                // peak, even unnamed ones that the row loop later leaves out.
                double totalArea = 0;
                double totalHeight = 0;
                double areaSum = 0;
                double rawConSum = 0;

                // 一次性求出所有通道算总面积百分比用
                foreach (ChannelDataPackage package in data.Channels)
                {
                    IntegResult results = package.Results;
                    for (int j = 0; j < results.List.Count; j++)
                    {
                        totalArea += results.List[j].area;
                        totalHeight += results.List[j].height;
                        rawConSum += results.List[j].rawCon;
                    }
                }
                // A zero total is replaced by 1, so percentages come out as 0 instead of NaN. The
                // total line prints the sums from before the replacement.
                double sumArea = totalArea;
                double sumHeight = totalHeight;
                if (totalArea == 0)
                {
                    totalArea = 1;
                }
                if (totalHeight == 0)
                {
                    totalHeight = 1;
                }

                // Counter that names unnamed peaks 1, 2, 3 and so on across all channels. It
                // advances only when an unnamed peak is actually printed.
                index = 1;

                foreach (ChannelDataPackage channel in data.Channels)
                {
                    IntegResult results = channel.Results;

                    for (int j = 0; j < results.List.Count; j++)
                    {
                        string name = results.List[j].name;

                        // An unnamed (null or empty) peak is dropped unless the report setting
                        // checkShowUnknown is on; if it is on, the peak takes the next counter
                        // value as its name. The setting is read again for each unnamed peak.
                        if (string.IsNullOrEmpty(name))
                        {
                            if (!cfg.GetCfgBool("checkShowUnknown"))
                            {
                                continue;
                            }
                            else
                            {
                                name = $"{index}";
                                index++;
                            }
                        }

                        // Right-aligns the name to indexlen display columns. A two-character
                        // Chinese name (width 4) gets 6 leading spaces at the minimum width of 10.
                        for (int i = GetLenWithChinese(name); i < indexlen; i++)
                        {
                            name = " " + name;
                        }
                        // Retention time uses three decimals and peak width four; both are
                        // left-padded to their minimum widths, and longer values are printed in
                        // full.
                        string RT = results.List[j].apexTime.ToString("0.000");
                        while (RT.Length < rtlen)
                        {
                            RT = " " + RT;
                        }

                        string type = "BB";
                        while (type.Length < typelen)
                        {
                            type = " " + type;
                        }

                        string peakWidth = results.List[j].width.ToString("0.0000");
                        while (peakWidth.Length < widthlen)
                        {
                            peakWidth = " " + peakWidth;
                        }

                        // Area and height use E5 notation with the zero-padded exponent prefix
                        // shortened. 1234.5 gives "1.23450E+003", which becomes "1.23450e3" (9
                        // characters) before padding to arealen, and 1e-5 becomes "1.00000e-5".
                        // Exponents of two or more digits, such as E+010, are left unchanged.
                        string area = results.List[j].area.ToString("E5").Replace("E+00","e").Replace("E-00", "e-");
                        while (area.Length < arealen)
                        {
                            area = " " + area;
                        }

                        string height = results.List[j].height.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                        while (height.Length < heightlen)
                        {
                            height = " " + height;
                        }

                        // Percentage of the grand total area over all channels, with five
                        // decimals: an area of 250 out of 1000 prints 25.00000. areaSum adds the
                        // unrounded value, so the total line shows the sum of the printed rows'
                        // percentages.
                        string areaPer = (results.List[j].area * 100 / totalArea).ToString("0.00000");
                        areaSum += results.List[j].area * 100 / totalArea;
                        while (areaPer.Length < areaperlen)
                        {
                            areaPer = " " + areaPer;
                        }

                        string rawCon = results.List[j].rawCon.ToString("0.0000");
                        while (rawCon.Length < rawcollen)
                        {
                            rawCon = " " + rawCon;
                        }
                        // Without checkResultRawCon the content cell is emptied, and the row ends
                        // with the separating space.
                        if (!resOrders.Contains("checkResultRawCon"))
                        {
                            rawCon = "";
                        }
                        writer.Write($"{name} {RT} {type} {peakWidth} {area} {height} {areaPer} {rawCon}\r\n");
                    }
                }

                // 总量的模拟蒸馏定义
                string totaltitle = "总量 :";
                // "总量 :" measures 6 by GetLenWithChinese, so indexlen + 1 - 6 spaces bring it to
                // the width of the name cell plus its separator. The next three calls step over
                // the retention time, type and width columns.
                totaltitle += AddStr(" ", indexlen + 1 - 6);
                totaltitle += AddStr(" ", rtlen + 1);
                totaltitle += AddStr(" ", typelen + 1);
                totaltitle += AddStr(" ", widthlen + 1);

                // The area and height totals print sumArea and sumHeight, taken before a zero
                // total was replaced by 1, so a report with no peaks shows 0.00000e0.
                string atotalArea = sumArea.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                while (atotalArea.Length < arealen)
                {
                    atotalArea = " " + atotalArea;
                }

                string atotalHeight = sumHeight.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                while (atotalHeight.Length < heightlen)
                {
                    atotalHeight = " " + atotalHeight;
                }

                // Three decimals. This comes to about 100.000 when every peak is printed, less
                // when unnamed peaks are left out, and 0.000 when the total area is zero.
                string areaSumPer = areaSum.ToString("0.000");
                while (areaSumPer.Length < areaperlen)
                {
                    areaSumPer = " " + areaSumPer;
                }

                string rawConSumCon = rawConSum.ToString("0.0000");
                while (rawConSumCon.Length < rawcollen)
                {
                    rawConSumCon = " " + rawConSumCon;
                }

                if (!resOrders.Contains("checkResultRawCon"))
                {
                    rawConSumCon = "";
                }

                // No space follows totaltitle because its padding already includes the separator
                // before the area column.
                writer.Write($"{totaltitle}{atotalArea} {atotalHeight} {areaSumPer} {rawConSumCon}\r\n");

                writer.Write("\r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("                          *** 报告结束 ***\r\n");
                writer.Write("\r\n");

                // The writer is closed and set to null before Copy2Path, so the copy reads a
                // complete file and the catch block does not close it a second time if the copy
                // throws.
                writer.Close();
                writer = null;

                Copy2Path(file);
            }
            catch (Exception ex)
            {
                // Message, inner exception and stack trace are logged as one string.
                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);

                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Writes the PONA text report. Its header, heading rows, peak rows, unnamed-peak rule,
        /// percentages and total line have the same layout as the simulated-distillation report;
        /// only the starting column widths differ: name 4, type 4, area and height 10.
        /// </summary>
        private void ConvertData2AgilentTxtPONA(ChromDataPackage data)
        {
            StreamWriter? writer = null;

            try
            {
                ReportCreater cfg = new ReportCreater();
                // As in the other text layouts, only the presence of checkResultRawCon in this
                // list is checked.
                string[] resOrders = cfg.GetCfgText("labelResOrder").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                string dir = data.ChromInfo.RawPath.TrimEnd('/').TrimEnd('\\');
                // The name comes from the same FileFormat template as the other text layouts, so
                // each layout writes to the same .txt name for a given run.
                string fileName = ParseNameVariables(UsrCfg.FileFormat, data);
                string file = dir + "/" + fileName + ".txt";
                writer = new StreamWriter(file, false, _encodingType);

                int index = 1;

                // 初始化字符串长度，使其适应最大字符串长度
                int indexlen = 4;
                int rtlen = 7;
                int typelen = 4;
                int widthlen = 7;
                int arealen = 10;
                int heightlen = 10;
                int areaperlen = 8;
                int rawcollen = 10;

                // Any peak name of display width 4 or more widens the name column; for example, a
                // name of width 6 makes indexlen 7.
                foreach (ChannelDataPackage channel in data.Channels)
                {
                    foreach (PeakStruct peak in channel.Results.List)
                    {
                        if (GetLenWithChinese(peak.name) + 1 > indexlen)
                        {
                            indexlen = GetLenWithChinese(peak.name) + 1;
                        }
                        if (GetLenWithChinese(peak.rawCon.ToString("0.0000")) + 1 > rawcollen)
                        {
                            rawcollen = GetLenWithChinese(peak.rawCon.ToString("0.0000")) + 1;
                        }
                        if (GetLenWithChinese(peak.height.ToString("0.00000")) + 1 > heightlen)
                        {
                            heightlen = GetLenWithChinese(peak.height.ToString("0.00000")) + 1;
                        }
                        if (GetLenWithChinese(peak.area.ToString("0.00000")) + 1 > arealen)
                        {
                            arealen = GetLenWithChinese(peak.area.ToString("0.00000")) + 1;
                        }
                    }
                }

                writer.Write("数据文件: " + data.ChromInfo.RawPath + "\r\n");
                writer.Write("样品名称: " + data.ChromInfo.Sample + "\r\n");
                writer.Write("仪器1 " + data.ChromInfo.Time + "\r\n");
                writer.Write("\r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("操作者          : " + data.ChromInfo.Operator + "\r\n");
                writer.Write("仪器            : 仪器1                              位置 : 样品瓶 101\r\n");
                writer.Write("                                                    进样量 : 0.1 µl\r\n");

                writer.Write("采集方法        : " + data.RunMtd.Name + "\r\n");
                writer.Write("最后修改        : " + data.RunMtd.EditedTime + "\r\n");
                writer.Write("分析方法        : " + data.ChromInfo.CalibSource + "\r\n");
                writer.Write("最后修改        : " + data.RunMtd.EditedTime + "\r\n");
                writer.Write("\r\n");

                // 报告标题处
                writer.Write("=====================================================================\r\n");
                writer.Write("                               面积百分比报告                               \r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("\r\n");
                writer.Write("排序　　　　　　      :      信号\r\n");
                writer.Write("乘积因子:                     :      1.0000\r\n");
                writer.Write("稀释因子:                     :      1.0000\r\n");
                writer.Write("内标使用乘积因子和稀释因子\r\n");
                writer.Write("\r\n");
                writer.Write("\r\n");

                writer.Write("信号 1: FID1 A, 前部信号\r\n");

                // 报告表头
                string title = "";

                title += FormatTitle("峰", indexlen + 1);
                title += FormatTitle("保留时间", rtlen + 1);
                title += FormatTitle("类型", typelen + 1);
                title += FormatTitle("峰宽", widthlen + 1);
                title += FormatTitle("峰面积", arealen + 1);
                title += FormatTitle("峰高", heightlen + 1);
                title += FormatTitle("峰面积", areaperlen + 1);
                if (resOrders.Contains("checkResultRawCon"))
                {
                    title += FormatTitle("含量", rawcollen + 1);
                }

                string title2 = "";
                title2 += FormatTitle("#", indexlen + 1);
                title2 += FormatTitle("[min] ", rtlen + 1);
                title2 += FormatTitle("   ", typelen + 1);
                title2 += FormatTitle("[min] ", widthlen + 1);
                title2 += FormatTitle("[pA*s] ", arealen + 1);
                title2 += FormatTitle("[pA]", heightlen + 1);
                title2 += FormatTitle("% ", areaperlen + 1);
                title2 += FormatTitle("  ", rawcollen + 1);

                string title3 = "";
                title3 += AddStr("-", indexlen) + "|";
                title3 += AddStr("-", rtlen) + "|";
                title3 += AddStr("-", typelen) + "|";
                title3 += AddStr("-", widthlen) + "|";
                title3 += AddStr("-", arealen) + "|";
                title3 += AddStr("-", heightlen) + "|";
                title3 += AddStr("-", areaperlen) + "|";
                if (resOrders.Contains("checkResultRawCon"))
                {

                    title3 += AddStr("-", rawcollen) + "|";
                }

                writer.Write(title + "\r\n");
                writer.Write(title2 + "\r\n");
                writer.Write(title3 + "\r\n");

                // Grand totals over all channels form the percentage base. The zero-to-one
                // replacement below keeps the division finite, while the total line prints the
                // true sums.
                double totalArea = 0;
                double totalHeight = 0;
                double areaSum = 0;
                double rawConSum = 0;

                // 一次性求出所有通道算总面积百分比用
                foreach (ChannelDataPackage package in data.Channels)
                {
                    IntegResult results = package.Results;
                    for (int j = 0; j < results.List.Count; j++)
                    {
                        totalArea += results.List[j].area;
                        totalHeight += results.List[j].height;
                        rawConSum += results.List[j].rawCon;
                    }
                }
                double sumArea = totalArea;
                double sumHeight = totalHeight;
                if (totalArea == 0)
                {
                    totalArea = 1;
                }
                if (totalHeight == 0)
                {
                    totalHeight = 1;
                }

                // Unnamed peaks are numbered from 1 again for this report.
                index = 1;

                foreach (ChannelDataPackage channel in data.Channels)
                {
                    IntegResult results = channel.Results;

                    for (int j = 0; j < results.List.Count; j++)
                    {
                        string name = results.List[j].name;

                        if (string.IsNullOrEmpty(name))
                        {
                            if (!cfg.GetCfgBool("checkShowUnknown"))
                            {
                                continue;
                            }
                            else
                            {
                                name = $"{index}";
                                index++;
                            }
                        }

                        for (int i = GetLenWithChinese(name); i < indexlen; i++)
                        {
                            name = " " + name;
                        }
                        string RT = results.List[j].apexTime.ToString("0.000");
                        while (RT.Length < rtlen)
                        {
                            RT = " " + RT;
                        }

                        string type = "BB";
                        while (type.Length < typelen)
                        {
                            type = " " + type;
                        }

                        string peakWidth = results.List[j].width.ToString("0.0000");
                        while (peakWidth.Length < widthlen)
                        {
                            peakWidth = " " + peakWidth;
                        }

                        string area = results.List[j].area.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                        while (area.Length < arealen)
                        {
                            area = " " + area;
                        }

                        string height = results.List[j].height.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                        while (height.Length < heightlen)
                        {
                            height = " " + height;
                        }

                        // Each peak's share of the total area across channels; a single-peak run
                        // shows 100.00000 for that peak.
                        string areaPer = (results.List[j].area * 100 / totalArea).ToString("0.00000");
                        areaSum += results.List[j].area * 100 / totalArea;
                        while (areaPer.Length < areaperlen)
                        {
                            areaPer = " " + areaPer;
                        }

                        string rawCon = results.List[j].rawCon.ToString("0.0000");
                        while (rawCon.Length < rawcollen)
                        {
                            rawCon = " " + rawCon;
                        }
                        if (!resOrders.Contains("checkResultRawCon"))
                        {
                            rawCon = "";
                        }
                        writer.Write($"{name} {RT} {type} {peakWidth} {area} {height} {areaPer} {rawCon}\r\n");
                    }
                }

                // 总量
                string totaltitle = "总量 :";
                // With indexlen at its minimum of 4 this is 4 + 1 - 6 = -1, and AddStr returns no
                // padding.
                totaltitle += AddStr(" ", indexlen + 1 - 6);
                totaltitle += AddStr(" ", rtlen + 1);
                totaltitle += AddStr(" ", typelen + 1);
                totaltitle += AddStr(" ", widthlen + 1);

                string atotalArea = sumArea.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                while (atotalArea.Length < arealen)
                {
                    atotalArea = " " + atotalArea;
                }

                string atotalHeight = sumHeight.ToString("E5").Replace("E+00", "e").Replace("E-00", "e-");
                while (atotalHeight.Length < heightlen)
                {
                    atotalHeight = " " + atotalHeight;
                }

                string areaSumPer = areaSum.ToString("0.000");
                while (areaSumPer.Length < areaperlen)
                {
                    areaSumPer = " " + areaSumPer;
                }

                string rawConSumCon = rawConSum.ToString("0.0000");
                while (rawConSumCon.Length < rawcollen)
                {
                    rawConSumCon = " " + rawConSumCon;
                }

                if (!resOrders.Contains("checkResultRawCon"))
                {
                    rawConSumCon = "";
                }

                writer.Write($"{totaltitle}{atotalArea} {atotalHeight} {areaSumPer} {rawConSumCon}\r\n");

                writer.Write("\r\n");
                writer.Write("=====================================================================\r\n");
                writer.Write("                          *** 报告结束 ***\r\n");
                writer.Write("\r\n");

                writer.Close();
                // Set to null so that the catch block leaves the already closed writer alone if
                // Copy2Path throws.
                writer = null;

                Copy2Path(file);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);

                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Writes a text report in three bracketed sections: experiment information, an empty
        /// instrument-conditions section, and a results table. The table's columns and their order
        /// come from the labelResOrder setting. Each column is 13 characters wide, an 11-wide
        /// right-aligned value plus two spaces, and peak values are read by reflection through the
        /// Context name in tablixColInfos. Peaks are filtered by the checkShowUnknown and
        /// checkShowUnCalib settings, numbered in print order across channels, and summed per
        /// column into a closing total line.
        /// </summary>
        private void ConvertData2AgilentTxt1(ChromDataPackage data)
        {
            StreamWriter? writer = null;

            try
            {
                // A null package returns before any file is opened.
                if (data == null)
                {
                    return;
                }

                string dir = data.ChromInfo.RawPath.TrimEnd('/').TrimEnd('\\');
                string name = ParseNameVariables(UsrCfg.FileFormat, data);
                string file = dir + "/" + name + ".txt";
                ReportCreater cfg = new ReportCreater();
                writer = new StreamWriter(file, false, _encodingType);

                string lims = "";

                // The batch number is the first parameter value of the bound method value named
                // "LIMS ID". When there is no such entry, or it has no parameters, the line is
                // left blank.
                MtdValue? limsNode = data.ChromInfo.BindSeqItem.BindMtdValues.Find(a => a.Name == "LIMS ID");
                if (limsNode != null && limsNode.Params.Count > 0)
                {
                    lims = limsNode.Params[0].Value.ToString();
                }

                // WriteLine ends lines with Environment.NewLine, unlike the explicit CRLF used by
                // the other two text reports.
                writer.WriteLine("[实验信息]");
                writer.WriteLine("谱图文件:" + data.ChromInfo.RawPath);
                writer.WriteLine("样品名: " + data.ChromInfo.Sample);
                writer.WriteLine($"样品类型: {data.ChromInfo.BindSeqItem.SampleType}");
                writer.WriteLine("批号: " + lims);
                // Trailing separators are trimmed first, so a calibration source path ending in a
                // slash still yields its last segment without the extension.
                writer.WriteLine("数据处理方法: " + Path.GetFileNameWithoutExtension(data.ChromInfo.CalibSource.TrimEnd('/', '\\')));
                writer.WriteLine("取样点: ");
                writer.WriteLine("取样时间: ");
                writer.WriteLine("进样时间: " + data.ChromInfo.Time);
                // Stop time is the parsed injection time plus RunMtd.Time minutes, so a run time
                // of 30 prints a time 30 minutes after injection in yyyy-MM-dd HH:mm:ss form. An
                // unparsable injection time throws here and ends the report through the catch.
                writer.WriteLine($"停止时间: {Convert.ToDateTime(data.ChromInfo.Time).AddMinutes(data.RunMtd.Time):yyyy-MM-dd HH:mm:ss}");
                // Unit name is the textCorpName text from the report configuration.
                writer.WriteLine("单位名称: " + cfg.GetCfgText("textCorpName"));
                writer.WriteLine("做样人: " + data.ChromInfo.Operator);

                writer.WriteLine("");
                writer.WriteLine("[仪器条件]");
                writer.WriteLine("");

                writer.WriteLine("[分析结果]");

                string[] resOrders = cfg.GetCfgText("labelResOrder").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                List<string> resultOrders = resOrders.ToList();
                // When the content column is selected, a unit column is appended after every
                // selected column, so it lands last rather than next to the content.
                if (resultOrders.Find(a => a == "checkResultRawCon") != null)
                {
                    resultOrders.Add("checkResultUnit");
                    resOrders = resultOrders.ToArray();
                }
                // Maps each selectable column key to its heading and to Context, the PeakStruct
                // property name read by reflection. Width is not read in this method. Index, peak
                // type and channel cells come from special cases in the row loop, so their Context
                // is consulted only for the total line.
                Dictionary<string, TablixColInfo> tablixColInfos = new Dictionary<string, TablixColInfo>()
                {
                    {"checkResultCompound", new TablixColInfo(){Width = 1.8, Header="组分名",Context="name"} },
                    {"checkResultIndex", new TablixColInfo(){Width = 1.8, Header="峰序",Context = "Index"} },
                    {"checkResultChannel", new TablixColInfo(){ Width=1.3, Header="通道",Context = "=Fields!Channel.Value" } },
                    {"checkResultHeight", new TablixColInfo(){ Width=1.6, Header="峰高",Context="height" } },
                    {"checkResultArea", new TablixColInfo(){ Width=1.8, Header="峰面积",Context="area" } },
                    {"checkResultRT", new TablixColInfo(){ Width=1.8, Header="保留时间",Context="apexTime" } },
                    {"checkResultFactor", new TablixColInfo(){ Width=1.8, Header="校准因子",Context="conFactor" } },
                    {"checkResultRawCon", new TablixColInfo(){ Width=2.0255, Header="含量",Context="rawCon" } },
                    {"checkResultNormalCon", new TablixColInfo(){ Width=1.9, Header="面积%",Context="normalCon" } },
                    {"checkResolution", new TablixColInfo(){ Width=1.4, Header ="分离度", Context="resolution" } },
                    {"checkNeff", new TablixColInfo(){ Width=1.4, Header="塔板数", Context="Neff" } },
                    {"checkSNR", new TablixColInfo(){ Width=1.4, Header="信噪比", Context="SNR" } },
                    {"checkTail", new TablixColInfo(){ Width=1.4, Header="拖尾因子", Context="tailingFactor" } },
                    {"checkK", new TablixColInfo(){ Width=1.4, Header="容量因子", Context="K" } },
                    {"checkResultPeakType", new TablixColInfo(){ Width=1.4, Header="峰型", Context="peakType" } },
                    {"checkResultUnit", new TablixColInfo(){ Width=1.4, Header="单位", Context="unit" } }
                };
                string rule = "";
                string header = "";

                // Heading and rule cover only keys found in the map; unknown keys are skipped. A
                // heading is right-aligned by display width: "峰面积" counts 6, so it gets 5 leading
                // spaces and 2 trailing, filling 13 columns. A heading wider than 11 gets no
                // leading spaces.
                foreach (string key in resOrders)
                {
                    if (tablixColInfos.ContainsKey(key))
                    {
                        rule = rule + new string('-', 12) + "|";
                        int charLength = GetCharLength(tablixColInfos[key].Header);
                        header = header + new string(' ', Math.Max(0, 11 - charLength)) + tablixColInfos[key].Header + "  ";
                    }
                }

                // Trim drops the bar after the last column, so the rule ends in dashes. With no
                // known keys both lines are empty.
                rule = rule.Trim('|');
                writer.WriteLine(rule);
                writer.WriteLine(header);
                writer.WriteLine(rule);

                // One running total for each entry of resOrders, indexed by the same position as
                // the column loop, so totals stay with their columns even when unknown keys are
                // skipped.
                double[] totals = new double[resOrders.Length];
                int peakNumber = 0;

                // Channel count and per-channel peak counts are logged at info level on each
                // export.
                Log.Info($"data.Channels.Count={data.Channels.Count}");

                foreach (ChannelDataPackage channel in data.Channels)
                {
                    Log.Info($"chan={channel.Info.Name}, result count={channel.Results.List.Count}");

                    foreach (PeakStruct peak in channel.Results.List)
                    {
                        // An unnamed peak is left out unless checkShowUnknown is set, and a peak
                        // whose raw content is exactly 0.0 is left out unless checkShowUnCalib is
                        // set. Skipped peaks get no number and add nothing to the totals.
                        if (string.IsNullOrEmpty(peak.name) && !cfg.GetCfgBool("checkShowUnknown"))
                        {
                            continue;
                        }

                        if (peak.rawCon == 0.0 && !cfg.GetCfgBool("checkShowUnCalib"))
                        {
                            continue;
                        }

                        string row = "";
                        // Counts printed rows across all channels, so the index column shows 1, 2,
                        // 3 and so on in print order.
                        peakNumber++;

                        for (int i = 0; i < resOrders.Length; i++)
                        {
                            string key = resOrders[i];

                            if (!tablixColInfos.ContainsKey(key))
                            {
                                continue;
                            }

                            // Index prints the row number right-aligned in 11 characters, and peak
                            // type comes from ChromAlgorithm.ConvertPeakType; neither reads a
                            // PeakStruct property.
                            if (key == "checkResultIndex")
                            {
                                row += $"{peakNumber,11}  ";
                                continue;
                            }

                            if (key == "checkResultPeakType")
                            {
                                string peakType = ChromAlgorithm.ConvertPeakType(peak);
                                row += $"{peakType,11}  ";
                                continue;
                            }

                            if (key == "checkResultChannel")
                            {
                                // The channel's display name is aligned by GetCharLength, so CJK
                                // names take two columns per character.
                                row = row + new string(' ', Math.Max(0, 11 - GetCharLength(channel.Info.Name))) + channel.Info.Name + "  ";
                                continue;
                            }

                            // Every other column reads a public instance property named by
                            // Context. A name that does not resolve adds no cell for that column
                            // in this row.
                            PropertyInfo property = typeof(PeakStruct).GetProperty(tablixColInfos[key].Context);

                            if (property == null)
                            {
                                continue;
                            }

                            object value = property.GetValue(peak, null);

                            // Strings are right-aligned by display width so that Chinese text
                            // lines up. Any other value goes through composite formatting with
                            // width 11 and format 0.0000, which pads by character count; a null
                            // value prints as 11 spaces.
                            if (value is string str)
                            {
                                int charLength = GetCharLength(str);
                                row = row + new string(' ', Math.Max(0, 11 - charLength)) + str + "  ";
                            }
                            else
                            {
                                row += $"{value,11:0.0000}  ";
                            }

                            // Only double values add to the column total; int and string columns
                            // contribute nothing.
                            if (value is double num)
                            {
                                totals[i] += num;
                            }
                        }

                        writer.WriteLine(row);
                    }
                }

                // The dash rule is 13 characters for each entry of resOrders, counting keys that
                // produced no column.
                writer.WriteLine(new string('-', 13 * resOrders.Length));
                string totalLine = "";

                for (int j = 0; j < resOrders.Length; j++)
                {
                    string key = resOrders[j];

                    // The compound column holds the total label, right-aligned in 13 characters,
                    // and unknown keys add nothing. Every other column prints its four-decimal sum
                    // when its Context property is a double, or 13 blanks otherwise, so index,
                    // peak type and channel normally come out blank.
                    if (key == "checkResultCompound")
                    {
                        totalLine += $"{"总计:",13}";
                    }
                    else if (!tablixColInfos.ContainsKey(key))
                    {
                        continue;
                    }
                    else
                    {
                        PropertyInfo property = typeof(PeakStruct).GetProperty(tablixColInfos[key].Context);

                        if (property == null)
                        {
                            totalLine += new string(' ', 13);
                        }
                        else if (property.PropertyType == typeof(double))
                        {
                            totalLine += $"{totals[j],13:0.0000}";
                        }
                        else
                        {
                            totalLine += new string(' ', 13);
                        }
                    }
                }

                writer.WriteLine(totalLine);
                // Closed and set to null before Copy2Path, so the mirror copies a complete file
                // and the catch block skips the close.
                writer.Close();
                writer = null;
                Copy2Path(file);
            }
            catch (Exception ex)
            {
                if (writer != null)
                {
                    writer.Close();
                }

                Log.Error(ex);
            }
        }

        /// <summary>
        /// Writes a report pair into the run directory. Report00.CSV holds quoted
        /// "key","value","unit" metadata rows and a column list, and Report01.CSV holds one
        /// unquoted row per peak of channel index. Both files use Encoding.UTF8, so they start with
        /// a byte-order mark, and their names are fixed, so each export overwrites the previous
        /// pair. index must be valid for both ChromInfo.List and Channels; otherwise the indexer
        /// throws and the error is logged.
        /// </summary>
        private void ConvertData2CSV(ChromDataPackage data, int index)
        {
            StreamWriter? writer = null;

            try
            {
                if (data == null)
                {
                    return;
                }

                string dir = data.ChromInfo.RawPath.TrimEnd('/').TrimEnd('\\');
                string metaFile = dir + "/Report00.CSV";
                string peakFile = dir + "/Report01.CSV";

                writer = new StreamWriter(metaFile, false, Encoding.UTF8);

                writer.WriteLine("\"Sample Name\",\"" + data.ChromInfo.Sample + "\",\"\"");
                writer.WriteLine("\"Sample Info\",\"" + data.ChromInfo.Operator + "\",\"\"");
                // The data file entry is the absolute form of the run directory, written in both
                // the value field and the unit field.
                writer.WriteLine($"\"Data File\",\"{Path.GetFullPath(dir)}\",\"{Path.GetFullPath(dir)}\"");
                writer.WriteLine("\"Acq. Instrument\",\"" + data.ChromInfo.AcqDeviceSN + "\",\"\"");
                writer.WriteLine($"\"Analysis Method\",\"{mConfig.GetRootPath()}/Methods\",\"{data.RunMtd.Name}\"");
                writer.WriteLine("\"Method Info\",\"" + data.RunMtd.Name + "\",\"\"");
                writer.WriteLine("\"Results Created\",\"" + data.ChromInfo.LastProcTime + "\",\"\"");
                writer.WriteLine("\"Results Created by\",\"" + data.ChromInfo.Operator + "\",\"\"");
                writer.WriteLine("\"Acq. Method\",\"" + data.ChromInfo.BindSeqItem.ProcessMtd + "\",\"\"");
                writer.WriteLine("\"Injection Date\",\"" + data.ChromInfo.Time + "\",\"\"");
                writer.WriteLine("\"Acq. Operator\",\"" + data.ChromInfo.Operator + "\",\"\"");
                // Sequence line, location, injection count, injection volume, sequence file,
                // report title and sort order are constant text, not taken from the package.
                writer.WriteLine("\"Seq. Line\",1,\"\"");
                writer.WriteLine("\"Location\",1,\"\"");
                writer.WriteLine("\"unused Loc.\",0,\"\"");
                writer.WriteLine("\"Inj\",1,\"\"");
                writer.WriteLine($"\"Inj Volume\",{0.1},\"μL\"");
                writer.WriteLine($"\"Actual Inj Volume\",{0.1},\"μL\"");
                writer.WriteLine("\"Sequence File\",\"" + mConfig.GetRootPath() + "/Sequences\",\"Test Sequence\"");
                writer.WriteLine("\"Report Title\",\"Test Report\",\"\"");
                writer.WriteLine("\"Sorted By\",\"Signal\",\"\"");
                writer.WriteLine($"\"Multiplier\",\"{data.ChromInfo.BindSeqItem.Weight}\",\"\"");
                writer.WriteLine($"\"Dilution\",\"{data.ChromInfo.BindSeqItem.Dilution}\",\"\"");
                // The signal count comes from ChromInfo.List, while the peak table reads
                // Channels[index].
                writer.WriteLine($"\"Number of Signals\",\"{data.ChromInfo.List.Count}\",\"\"");
                writer.WriteLine("\"Signal 1\",\"" + data.ChromInfo.List[index].Name + "\",\"\"");
                writer.WriteLine("\"Number of Errors and Warnings\",0,\"\"");

                // Must equal the number of Column rows below and the number of fields in each peak
                // row: seven.
                int columnCount = 7;

                writer.WriteLine($"\"Number of Columns\",\"{columnCount}\",\"\"");
                writer.WriteLine("\"Column 1\",\"Peak Number\",\"\"");
                writer.WriteLine("\"Column 2\",\"Retention Time\",\"min\"");
                writer.WriteLine("\"Column 3\",\"Peak Type\",\"\"");
                writer.WriteLine("\"Column 4\",\"Peak Width\",\"min\"");
                writer.WriteLine("\"Column 5\",\"  Area  \",\" [pA*s]  \"");
                writer.WriteLine("\"Column 6\",\"Height\",\"  [pA]   \"");
                writer.WriteLine("\"Column 7\",\"  Area   %\",\"\"");
                writer.Close();
                writer = null;
                // The metadata writer is closed and set to null before the peak file opens, so the
                // catch block closes only a writer that is still open.
                writer = new StreamWriter(peakFile, false, Encoding.UTF8);

                for (int i = 0; i < data.Channels[index].Results.List.Count; i++)
                {
                    PeakStruct peak = data.Channels[index].Results.List[i];
                    string row = "";
                    // Peak numbers start at 0. Numeric fields use default ToString, so their
                    // formatting follows the current culture, and the peak type is the constant
                    // BP.
                    row += $"{i}";
                    row += $",{peak.apexTime}";
                    row += ",\"BP  \"";
                    row += $",{peak.width}";
                    row += $",{peak.area}";
                    row += $",{peak.height}";
                    row += $",{peak.normalCon}";
                    writer.WriteLine(row);
                }

                writer.Close();
                writer = null;
                // Both files are mirrored only after the second one is closed. If copying the
                // first throws, the second is not copied.
                Copy2Path(metaFile);
                Copy2Path(peakFile);
            }
            catch (Exception ex)
            {
                if (writer != null)
                {
                    writer.Close();
                }

                Log.Error(ex);
            }
        }       

        /// <summary>
        /// 输出原始数据到TXT文本（自定义格式1）
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="lineRaw"></param>
        public void SaveRawData2TxtCustom1(string fileName, LineSeries lineRaw)
        {
            // Writes one line per point of the raw series: X with four decimals, a tab, then Y in
            // E5 notation, so the point (1.5, 1234) becomes "1.5000", a tab and "1.23400E+003".
            // The encoding is always UTF-8 with a byte-order mark, independent of _encodingType.
            // An existing file is replaced, and errors are logged after the partial file is
            // closed.
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(fileName, false, Encoding.UTF8);

                for (int i = 0; i < lineRaw.Points.Count; i++)
                {
                    sw.WriteLine(lineRaw.Points[i].X.ToString("0.0000") + "\t" + lineRaw.Points[i].Y.ToString("E5"));
                }

                sw.Close();
                sw = null;
            }
            catch (Exception ex)
            {
                if (sw != null)
                {
                    sw.Close();
                }

                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);
            }
        }

        /// <summary>
        /// 输出原始数据到CSV文本
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="lineRaw"></param>
        public void SaveRawData2CSV(string fileName, LineSeries lineRaw)
        {
            // Writes "X,Y" per point using default ToString under the current culture, in
            // _encodingType as last set by ExportReport, or Encoding.Default if ExportReport has
            // not run. An existing file is replaced.
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(fileName, false, _encodingType);

                for (int i = 0; i < lineRaw.Points.Count; i++)
                {
                    sw.WriteLine(lineRaw.Points[i].X.ToString() + "," + lineRaw.Points[i].Y.ToString());
                }

                sw.Close();
                sw = null;
            }
            catch (Exception ex)
            {
                if (sw != null)
                {
                    sw.Close();
                }

                Log.Error(ex.Message + ex.InnerException + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// 转换原始数据格式
        /// </summary>
        /// <param name="data"></param>
        private void ConvertSignal2File(ChromDataPackage data)
        {
            // Saves a signal file for each channel whose Algorithm is a ChromAlgorithm, with name
            // and format taken from UsrCfg; other channels are skipped. One try covers the whole
            // loop, so an exception in one channel also ends the export for the channels after it.
            try
            {
                if (data == null)
                {
                    return;
                }

                // RawPath is used as given here, without the trailing-separator trimming done by
                // the report writers.
                string dir = data.ChromInfo.RawPath;

                for (int i = 0; i < data.Channels.Count; i++)
                {
                    if (data.Channels[i].Algorithm is ChromAlgorithm algorithm)
                    {
                        // ChromInfo.List is indexed in step with Channels, so it needs at least as
                        // many entries. The default name swaps raw for the extension in the joined
                        // path; a RawData of ch1.raw becomes ch1.csv or ch1.txt.
                        string name = dir + "/" + data.ChromInfo.List[i].RawData;
                        // Only the CSV signal type gets a .csv extension; every other type,
                        // including the final else branch, uses .txt.
                        string type = UsrCfg.SignalType == ChromaSignalConvertType.CSV ? "csv" : "txt";
                        string saveFile = name.Replace("raw", type);

                        // A non-empty SignalFormat replaces the default name: [n] becomes the
                        // 1-based channel number, so "Signal[n]" gives Signal1.txt for the first
                        // channel.
                        if (!string.IsNullOrEmpty(UsrCfg.SignalFormat))
                        {
                            saveFile = $"{dir}/{UsrCfg.SignalFormat.Replace("[n]", (i + 1).ToString())}.{type}";
                        }

                        // Simple calls the algorithm's own text writer with mode 0. Custom1 and
                        // CSV use the writers in this class on the algorithm's raw line series,
                        // and any other type uses mode 1 with the injection time and
                        // UsrCfg.TxtWithDate.
                        if (UsrCfg.SignalType == ChromaSignalConvertType.Simple)
                        {
                            //旧版格式
                            algorithm.SaveRawData2Txt(saveFile, 0);
                        }
                        else if (UsrCfg.SignalType == ChromaSignalConvertType.Custom1)
                        {
                            //自定义格式
                            SaveRawData2TxtCustom1(saveFile, algorithm.GetRawLine());
                        }
                        else if (UsrCfg.SignalType == ChromaSignalConvertType.CSV)
                        {
                            //CSV格式
                            SaveRawData2CSV(saveFile, algorithm.GetRawLine());
                        }
                        else
                        {
                            // Convert.ToDateTime parses the injection time here, so an unparsable
                            // value throws and stops the channels that remain.
                            algorithm.SaveRawData2Txt(saveFile, 1, Convert.ToDateTime(data.ChromInfo.Time), UsrCfg.TxtWithDate);
                        }

                        // Each file is mirrored right after it is written, before the next channel
                        // is handled.
                        Copy2Path(saveFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 输出到新的路径
        /// </summary>
        /// <param name="oldfile">旧文件名</param>
        private void Copy2Path(string oldfile)
        {
            // When SavePath is set, maps the file from <root>/Data to SavePath by string
            // replacement, creates the target folder and copies the file. For example, with a root
            // of /app and a SavePath of /backup, /app/Data/run1/r.txt goes to /backup/run1/r.txt.
            // Exceptions are not caught here; the callers' catch blocks log them.
            if (!string.IsNullOrEmpty(UsrCfg.SavePath))
            {
                // Both paths are converted to forward slashes, and the root's trailing separator
                // is trimmed, so a root given with a final separator still matches. The
                // replacement is case-sensitive.
                string newfile = oldfile.Replace("\\", "/").Replace(mConfig.GetRootPath().Replace("\\", "/").TrimEnd('/') + "/Data", UsrCfg.SavePath);
                string? newdir = Path.GetDirectoryName(newfile);

                // 创建文件夹
                if (newdir != null && !Directory.Exists(newdir))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(newdir);
                }

                // The true argument overwrites an existing copy, so each export refreshes the
                // mirrored file.
                File.Copy(oldfile, newfile, true);
            }
        }

        #endregion

        /// <summary>
        /// Adds no report generation functions; a new empty list is returned on each call.
        /// </summary>
        public override List<ReportGenFunc> GetReportGenFuncs()
        {
            return new List<ReportGenFunc>();
        }
    }
}
