/*
 * Wraps Unity's Debug logging in static methods marked with a Conditional attribute, so each call
 * and the evaluation of its arguments is dropped from the calling code's build unless the
 * __NEVER_DEFINED__ symbol is defined there. Overloads that take a LogType send the message to
 * Debug.Log, LogWarning or LogError, optionally with a GameObject context or format arguments.
 * Overloads without a LogType have empty bodies.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Utils
{
    public static class WandsLogger
    {
        /// <summary>
        /// Has no body, so a call logs nothing even when the symbol is defined; use the LogType
        /// overload to produce output.
        /// </summary>
        [Conditional("__NEVER_DEFINED__")]
        public static void Log(object message)
        {
        }

        [Conditional("__NEVER_DEFINED__")]
        public static void Log(object message, LogType logType)
        {
            switch (logType)
            {
                case LogType.Log:
                    Debug.Log(message);
                    break;

                case LogType.Warning:
                    Debug.LogWarning(message);
                    break;

                case LogType.Error:
                    Debug.LogError(message);
                    break;

                default:
                    // Reached for LogType.Assert and LogType.Exception, the two members not
                    // handled above, so asking for either of them throws instead of logging.
                    throw new NotImplementedException("LogType not implemented: " + logType);
            }
        }

        [Conditional("__NEVER_DEFINED__")]
        public static void Log(object message, GameObject gameObject)
        {
        }

        /// <summary>
        /// Passing the GameObject as context lets the Unity console select that object when the
        /// entry is clicked.
        /// </summary>
        [Conditional("__NEVER_DEFINED__")]
        public static void Log(object message, GameObject gameObject, LogType logType)
        {
            switch (logType)
            {
                case LogType.Log:
                    Debug.Log(message, gameObject);
                    break;

                case LogType.Warning:
                    Debug.LogWarning(message, gameObject);
                    break;

                case LogType.Error:
                    Debug.LogError(message, gameObject);
                    break;

                default:
                    throw new NotImplementedException("LogType not implemented: " + logType);
            }
        }

        [Conditional("__NEVER_DEFINED__")]
        public static void LogFormat(string message, params object[] args)
        {
        }

        /// <summary>
        /// The arguments are substituted into the message's format placeholders by Debug's
        /// formatting methods.
        /// </summary>
        [Conditional("__NEVER_DEFINED__")]
        public static void LogFormat(LogType logType, string message, params object[] args)
        {
            switch (logType)
            {
                case LogType.Log:
                    Debug.LogFormat(message, args);
                    break;

                case LogType.Warning:
                    Debug.LogWarningFormat(message, args);
                    break;

                case LogType.Error:
                    Debug.LogErrorFormat(message, args);
                    break;

                default:
                    throw new NotImplementedException("LogType not implemented: " + logType);
            }
        }
    }
}
