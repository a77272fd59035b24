/*
 * Holds one process-wide progress record: whether an action is running, its percent and a message.
 * Each value is written through its own setter under one shared lock.
 */
namespace AltaLia.EReceipt.Utils
{
    public static class ApiState
    {
        public static bool ActionInProgress { get; private set; }
        public static int Percent { get; private set; }
        public static string Message { get; private set; }
        /// <summary>
        /// Only the setters take this lock. Reads of the properties go through the plain getters
        /// without it.
        /// </summary>
        private static object _locker = new object();

        public static void SetActionInProgress(bool actionInProgress)
        {
            lock (_locker)
            {
                ActionInProgress = actionInProgress;
            }
        }

        public static void SetPercent(int percent)
        {
            lock (_locker)
            {
                Percent = percent;
            }
        }

        public static void SetMessages(string messages)
        {
            lock (_locker)
            {
                Message = messages;
            }
        }
    }
}
