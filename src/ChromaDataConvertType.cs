/*
 * Names the report layouts a converted run can be written in.
 */
namespace PelteTor.Chroma
{
    /// <summary>
    /// 报告输出格式
    /// </summary>
    public enum ChromaDataConvertType
    {
        CSV,
        AgilentTxt1,
        AgilentTxtSimuDist,
        AgilentTxtPONA,
    }
}
