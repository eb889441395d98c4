using PelteTor.Chroma;
using PelteTor.Common;
using PelteTor.DataDef;
using PelteTor.Logger;

namespace PelteTor.Modules
{
    /// <summary>
    /// 仅包含抽谱设置的用户配置
    /// 屏蔽输出信号，色谱分离和色谱报告展示
    /// </summary>
    public class CPluginChromDataUsrCfg
    {
        /// <summary>
        /// 抽谱原始数据的保存路径
        /// </summary>
        public string SavePath = "";


        /// <summary>
        /// When true, extraction runs in debug mode; no default is set, so it starts false.
        /// </summary>
        public bool DebugMode
        {
            get;
            set;
        }

        /// <summary>
        /// 将输出的文件名称格式
        /// </summary>
        public string FileFormat = "[S]_[DS]";

        /// <summary>
        /// 原始数据中的文件编码
        /// </summary>
        public string EncodingType = "";

        /// <summary>
        /// Defaults to false; when true, the Txt signal format writes clock times counted from
        /// the run's start instead of minutes.
        /// </summary>
        public bool TxtWithDate = false;

        /// <summary>
        /// 信号文件的名称格式，[n]为通道序号
        /// </summary>
        public string SignalFormat = "";
        /// <summary>
        /// 抽谱方式
        /// </summary>
        public ChromaDataConvertType ConvertType { get; set; }

        /// <summary>
        /// 信号追踪方式
        /// </summary>
        public ChromaSignalConvertType SignalType { get; set; }

        /// <summary>
        /// Defaults to true, so signals are exported unless turned off.
        /// </summary>
        public bool ExportSignal {get;set;} = true;

        /// <summary>
        /// Defaults to true, so reports are exported unless turned off.
        /// </summary>
        public bool ExportReport { get; set; } = true;
    }
}
