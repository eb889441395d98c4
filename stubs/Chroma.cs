// Stand-in for the host workstation's SDK, which cannot be had: the plug-in base class and the
// host's report settings.

using System.Xml.Linq;

using PelteTor.Common;
using PelteTor.DataDef;

namespace PelteTor.Chroma
{
    /// <summary>
    /// Base of the plug-ins the host loads. The host calls Init once, then the data hooks for
    /// each run.
    /// </summary>
    public abstract class ChromPluginModel
    {
        public abstract string GetName();

        public virtual void Init(ProChromSysCfg syscfg, ProChromUsrCfg usrcfg)
        {
        }

        /// <summary>
        /// Selects channel chan of data; a channel the run lacks throws.
        /// </summary>
        public virtual RespMsg ChangeData(ChromDataPackage data, int chan)
        {
            _ = data.Channels[chan];
            return new RespMsg();
        }

        public virtual RespMsg BeforeUpdateData(ChromDataPackage data, int chan)
        {
            return new RespMsg();
        }

        public virtual RespMsg AfterUpdateData(ChromDataPackage data, int chan)
        {
            return new RespMsg();
        }

        public virtual List<ReportGenFunc> GetReportGenFuncs()
        {
            return new List<ReportGenFunc>();
        }
    }

    /// <summary>
    /// The host's report settings in &lt;root&gt;/ReportCreater.xml, one element per key under the
    /// root element.
    /// </summary>
    public class ReportCreater
    {
        private readonly XElement? _root;

        public ReportCreater()
        {
            string file = mConfig.GetRootPath() + "/ReportCreater.xml";
            if (File.Exists(file))
            {
                _root = XDocument.Load(file).Root;
            }
        }

        public string GetCfgText(string key)
        {
            return _root?.Element(key)?.Value ?? "";
        }

        public bool GetCfgBool(string key)
        {
            return string.Equals(GetCfgText(key), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
