// Stand-in for the host workstation's SDK, which cannot be had: its log writes one line to standard error.

namespace PelteTor.Logger
{
    public static class Log
    {
        public static void Error(Exception ex)
        {
            Error(ex.GetType().Name + ": " + ex.Message);
        }

        public static void Error(string msg)
        {
            Console.Error.WriteLine("[Error] " + msg);
        }

        public static void Info(string msg)
        {
            Console.Error.WriteLine("[Info] " + msg);
        }
    }
}
