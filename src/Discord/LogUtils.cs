// Project type: logging helpers.
namespace Discord
{
    public static class LogUtils
    {
        /// <summary>
        /// Built fresh on each read, so it includes the caller's frames.
        /// </summary>
        public static string CurrentStackTrace
        {
            get { return System.Environment.StackTrace; }
        }
    }
}
