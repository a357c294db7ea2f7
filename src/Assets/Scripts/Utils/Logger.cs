using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class Logger
    {
        public enum LogType
        {
            EditorOnly
        }

        /// <summary>Writes message to the log when its type allows it here (EditorOnly: in the editor only).</summary>
        public static void Log(LogType logType, string message)
        {
            if (logType == LogType.EditorOnly && !Application.isEditor)
            {
                return;
            }
            Debug.Log(message);
        }
    }
}
