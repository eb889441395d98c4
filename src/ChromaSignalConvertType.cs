namespace PelteTor.Chroma
{
    /// <summary>
    /// 原始信号输出格式
    /// </summary>
    public enum ChromaSignalConvertType
    {
        /// <summary>
        /// Minutes, or the clock time with TxtWithDate, and the value, tab-separated.
        /// </summary>
        Txt,
        Simple,
        Custom1,
        CSV,
    }
}
