// Stand-in for Galvivio.Framework.Logging (the studio's in-house logger): per-type loggers writing to UnityEngine.Debug.
using System;

namespace Galvivio.Framework.Logging
{
    /// <summary>Entry point: <c>L.O.G(typeof(X))</c> gives the logger of type X.</summary>
    public static class L
    {
        public static readonly Factory O = new Factory();

        public class Factory
        {
            public Logger G(Type owner)
            {
                return new Logger(owner);
            }
        }
    }

    public class Logger
    {
        private readonly string m_prefix;

        public Logger(Type owner)
        {
            m_prefix = "[" + (owner != null ? owner.Name : "?") + "] ";
        }

        public void Debug(string message = null, params object[] args)
        {
            UnityEngine.Debug.Log(Format(message, args));
        }

        public void Warning(string message = null, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Format(message, args));
        }

        public void Error(string message = null, params object[] args)
        {
            UnityEngine.Debug.LogError(Format(message, args));
        }

        private string Format(string message, object[] args)
        {
            if (string.IsNullOrEmpty(message) || args == null || args.Length == 0)
            {
                return m_prefix + message;
            }
            try
            {
                return m_prefix + string.Format(message, args);
            }
            catch (FormatException)
            {
                return m_prefix + message;
            }
        }
    }
}
