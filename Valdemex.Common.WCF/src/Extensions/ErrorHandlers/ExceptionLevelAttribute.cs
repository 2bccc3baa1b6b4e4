namespace Valdemex.Common.WCF.Extensions.ErrorHandlers
{
    using System;
    using System.Collections.Generic;
    using log4net.Core;

    /// <summary>
    /// Denotes throwable business layer exceptions shared between
    /// the service and client.
    /// 
    /// Note: This attribute can be overriden on class level only
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExceptionLevelAttribute : Attribute
    {
        /// <summary>
        /// Keys are matched case-sensitively, so "error" is rejected. Inherited subclasses of a
        /// marked exception pick up the same level.
        /// </summary>
        public const string ERROR = "ERROR";
        public const string WARN = "WARN";
        public const string INFO = "INFO";
        public const string FATAL = "FATAL";
        public const string DEBUG = "DEBUG";

        public const string DEFAULT_LEVEL = ERROR;
        /// <summary>
        /// Filled once in the static constructor and only read afterwards.
        /// </summary>
        static Dictionary<string, Level> levels;

        /// <summary>
        /// Static initializer
        /// </summary>
        static ExceptionLevelAttribute()
        {
            levels = new Dictionary<string, Level>();
            levels.Add(ERROR, Level.Error);
            levels.Add(WARN, Level.Warn);
            levels.Add(INFO, Level.Info);
            levels.Add(FATAL, Level.Fatal);
            levels.Add(DEBUG, Level.Debug);
        }

        string logLevel = DEFAULT_LEVEL;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ExceptionLevelAttribute(string logLevel)
        {
            LogLevel = logLevel;
        }

        /// <summary>
        /// Gets or sets the Log Level
        /// </summary>
        public string LogLevel
        {
            get
            {
                return logLevel;
            }
            set
            {
                if (!levels.ContainsKey(value))
                {
                    // An unknown name throws when the attribute is instantiated, which happens in
                    // the interceptor's GetCustomAttributes call. The name itself becomes the
                    // exception's parameter name.
                    throw new ArgumentOutOfRangeException(value);
                }

                logLevel = value;
            }
        }

        /// <summary>
        /// Get concrete log level
        /// </summary>
        internal Level ConcreteLogLevel
        {
            get
            {
                // Cannot miss, because the setter admits only keys of this dictionary.
                return levels[LogLevel];
            }
        }
    }
}
