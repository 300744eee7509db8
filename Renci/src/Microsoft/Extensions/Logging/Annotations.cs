using System;
using System.ComponentModel;

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// Extension methods for the <see cref="ILoggerFactory"/> interface that always
    /// return a logger that does nothing.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class LoggerFactoryExtensions
    {
        /// <summary>
        /// Returns a shared <see cref="ILogger{T}"/> that does nothing.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="f">Not used.</param>
        /// <returns> The <see cref="ILogger{T}"/>.</returns>
        public static ILogger<T> CreateLogger<T>(this ILoggerFactory f) => NullLogger<T>.Instance;

        /// <summary>
        /// Returns a shared <see cref="ILogger"/> that does nothing.
        /// </summary>
        /// <param name="f">Not used.</param>
        /// <param name="t">Not used.</param>
        public static ILogger CreateLogger(this ILoggerFactory f, System.Type t) => NullLogger<object>.Instance;
    }

    /// <summary>
    /// A logger that does nothing.
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class NullLogger<T> : ILogger<T>
    {
        /// <summary>
        /// Gets a shared instance of <see cref="NullLogger{T}" />.
        /// </summary>
        public static readonly NullLogger<T> Instance = new NullLogger<T>();
        /// <summary>
        /// Always returns <see langword="false"/>.
        /// </summary>
        /// <param name="l">Not used.</param>
        public bool IsEnabled(LogLevel l) => false;
    }

    /// <summary>
    /// Logging extension methods for the <see cref="ILogger"/> interface that discard
    /// every message.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Discards a message at the Trace level.
        /// </summary>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogTrace(this ILogger l, string m, params object[] a) { }

        /// <summary>
        /// Discards a message and an exception at the Trace level.
        /// </summary>
        /// <param name="e">Not used.</param>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogTrace(this ILogger l, System.Exception e, string m, params object[] a) { }

        /// <summary>
        /// Discards a message at the Debug level.
        /// </summary>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogDebug(this ILogger l, string m, params object[] a) { }

        /// <summary>
        /// Discards a message and an exception at the Debug level.
        /// </summary>
        /// <param name="e">Not used.</param>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogDebug(this ILogger l, System.Exception e, string m, params object[] a) { }

        /// <summary>
        /// Discards a message at the Information level.
        /// </summary>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogInformation(this ILogger l, string m, params object[] a) { }

        /// <summary>
        /// Discards a message and an exception at the Information level.
        /// </summary>
        /// <param name="e">Not used.</param>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogInformation(this ILogger l, System.Exception e, string m, params object[] a) { }

        /// <summary>
        /// Discards a message at the Warning level.
        /// </summary>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogWarning(this ILogger l, string m, params object[] a) { }

        /// <summary>
        /// Discards a message and an exception at the Warning level.
        /// </summary>
        /// <param name="e">Not used.</param>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogWarning(this ILogger l, System.Exception e, string m, params object[] a) { }

        /// <summary>
        /// Discards a message at the Error level.
        /// </summary>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogError(this ILogger l, string m, params object[] a) { }

        /// <summary>
        /// Discards a message and an exception at the Error level.
        /// </summary>
        /// <param name="e">Not used.</param>
        /// <param name="m">Not used.</param>
        /// <param name="a">Not used.</param>
        public static void LogError(this ILogger l, System.Exception e, string m, params object[] a) { }
    }
}

namespace Microsoft.Extensions.Logging.Abstractions
{
    /// <summary>
    /// Neuter version of Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.
    /// </summary>
    internal sealed class NullLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Gets a shared instance of <see cref="NullLoggerFactory" />.
        /// </summary>
        public static readonly NullLoggerFactory Instance = new NullLoggerFactory();
        /// <summary>
        /// Returns a shared <see cref="ILogger"/> that does nothing.
        /// </summary>
        /// <param name="name">Not used.</param>
        /// <returns>The <see cref="ILogger"/>.</returns>
        public ILogger CreateLogger(string name) => NullLogger<object>.Instance;
    }

    /// <summary>
    /// Neuter version of Microsoft.Extensions.Logging.Abstractions.NullLogger.
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    internal sealed class NullLogger<T> : ILogger<T>
    {
        /// <summary>
        /// Gets a shared instance of <see cref="NullLogger{T}" />.
        /// </summary>
        public static readonly NullLogger<T> Instance = new NullLogger<T>();
        /// <summary>
        /// Always returns <see langword="false"/>.
        /// </summary>
        /// <param name="l">Not used.</param>
        public bool IsEnabled(LogLevel l) => false;
    }
}

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// Minimal internal logger contract holding only the member the library queries. Being
    /// internal, it stays invisible outside this assembly, so callers never see these types. The
    /// Log* methods are extension methods rather than members, so implementations need only supply
    /// IsEnabled.
    /// </summary>
    internal interface ILogger
    {
        /// <summary>
        /// Every implementation shown returns false for all levels, so any caller that checks this
        /// before building a message skips that work entirely.
        /// </summary>
        bool IsEnabled(LogLevel level);
    }

    /// <summary>
    /// A logger whose category is the type T. It adds no member to <see cref="ILogger"/>.
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    internal interface ILogger<out T> : ILogger
    {
    }

    /// <summary>
    /// Factory contract kept to a single method. The typed CreateLogger overloads come from
    /// LoggerFactoryExtensions, which ignore the factory and return a shared NullLogger instance.
    /// </summary>
    internal interface ILoggerFactory
    {
        /// <summary>
        /// The only implementation shown ignores the name and returns the same shared
        /// NullLogger&lt;object&gt; for every name, including null or empty.
        /// </summary>
        ILogger CreateLogger(string name);
    }

    /// <summary>
    /// Members take implicit values in declaration order, Trace = 0 up to None = 6. Inserting or
    /// reordering members changes those numbers, which any stored, cast or compared level relies
    /// on.
    /// </summary>
    internal enum LogLevel
    {
        /// <summary>
        /// Lowest value, 0. Passing it to IsEnabled still yields false here.
        /// </summary>
        Trace,
        /// <summary>
        /// Value 1.
        /// </summary>
        Debug,
        /// <summary>
        /// Value 2.
        /// </summary>
        Information,
        /// <summary>
        /// Value 3.
        /// </summary>
        Warning,
        /// <summary>
        /// Value 4. LoggerExtensions has no Critical method, so Error is the highest level callers
        /// can log through it.
        /// </summary>
        Error,
        /// <summary>
        /// Value 5. No extension method logs at this level.
        /// </summary>
        Critical,
        /// <summary>
        /// Value 6, the highest value. It sorts above every real severity.
        /// </summary>
        None
    }
}
