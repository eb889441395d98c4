// Stand-in for the host workstation's SDK, which cannot be had: the run data, the plug-in's
// messages and the file-name tokens, as plain classes that read and write with XmlSerializer.

using System.ComponentModel;

using PelteTor.Chroma.Algorithm;

namespace PelteTor.DataDef
{
    public class ChromDataPackage
    {
        public ChromInfo ChromInfo { get; set; } = new ChromInfo();

        public RunMethod RunMtd { get; set; } = new RunMethod();

        public List<ChannelDataPackage> Channels { get; set; } = new List<ChannelDataPackage>();
    }

    public class ChromInfo
    {
        /// <summary>
        /// Injection time as text.
        /// </summary>
        public string Time { get; set; } = "";

        public string RawPath { get; set; } = "";

        public string Sample { get; set; } = "";

        public string Operator { get; set; } = "";

        public string CalibSource { get; set; } = "";

        public string AcqDeviceSN { get; set; } = "";

        public string LastProcTime { get; set; } = "";

        public SequenceItem BindSeqItem { get; set; } = new SequenceItem();

        public List<ChannelInfo> List { get; set; } = new List<ChannelInfo>();
    }

    public class ChannelInfo
    {
        public string Name { get; set; } = "";

        /// <summary>
        /// File name of the channel's raw signal, relative to the run's raw-data folder.
        /// </summary>
        public string RawData { get; set; } = "";
    }

    public class SequenceItem
    {
        public string ProcessMtd { get; set; } = "";

        public int Index { get; set; }

        public string SampleName { get; set; } = "";

        public string SampleType { get; set; } = "";

        public double Weight { get; set; } = 1;

        public double Dilution { get; set; } = 1;

        public List<MtdValue> BindMtdValues { get; set; } = new List<MtdValue>();
    }

    public class MtdValue
    {
        public string Name { get; set; } = "";

        public List<MtdParam> Params { get; set; } = new List<MtdParam>();
    }

    public class MtdParam
    {
        public string Value { get; set; } = "";
    }

    public class RunMethod
    {
        public string Name { get; set; } = "";

        public string EditedTime { get; set; } = "";

        /// <summary>
        /// Run length in minutes.
        /// </summary>
        public double Time { get; set; }
    }

    public class ChannelDataPackage
    {
        public ChannelInfo Info { get; set; } = new ChannelInfo();

        public IntegResult Results { get; set; } = new IntegResult();

        public ChromAlgorithm? Algorithm { get; set; }
    }

    public class IntegResult
    {
        public List<PeakStruct> List { get; set; } = new List<PeakStruct>();
    }

    public class PeakStruct
    {
        public string name { get; set; } = "";

        public string unit { get; set; } = "";

        public double apexTime { get; set; }

        public double width { get; set; }

        public double area { get; set; }

        public double height { get; set; }

        public double rawCon { get; set; }

        public double normalCon { get; set; }

        public double conFactor { get; set; }

        public double resolution { get; set; }

        public double Neff { get; set; }

        public double SNR { get; set; }

        public double tailingFactor { get; set; }

        public double K { get; set; }

        /// <summary>
        /// The peak starts in a valley rather than on the baseline.
        /// </summary>
        public bool startValley { get; set; }

        /// <summary>
        /// The peak ends in a valley rather than on the baseline.
        /// </summary>
        public bool endValley { get; set; }
    }

    public class RespMsg
    {
        public string Info { get; set; } = "";
    }

    public class ProChromSysCfg
    {
    }

    public class ProChromUsrCfg
    {
    }

    /// <summary>
    /// A report generator that a plug-in offers to the host.
    /// </summary>
    public class ReportGenFunc
    {
    }

    public class TablixColInfo
    {
        public double Width { get; set; }

        public string Header { get; set; } = "";

        public string Context { get; set; } = "";
    }

    /// <summary>
    /// File-name tokens; each description is the token as it stands in a name format.
    /// </summary>
    public enum NameFormatType
    {
        [Description("[S]")]
        Sample,
        [Description("[DS]")]
        Date,
        [Description("[T]")]
        Time,
        [Description("[AM]")]
        AcqMtd,
        [Description("[PM]")]
        ProcMtd,
        [Description("[N]")]
        SeqIndexNumberA,
        [Description("[NN]")]
        SeqIndexNumberAA,
        [Description("[NNN]")]
        SeqIndexNumberAAAA,
    }
}
