// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.Logging (served by no registry):
// Logger writes time, level and message to the console; FileLogger appends to logs/<name>.log.
using System;
using System.IO;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Trace(string message, string source = null) => Write("TRACE", source == null ? message : $"{source} | {message}");

        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message, Exception exception = null) => Write("ERROR", exception == null ? message : $"{message} | {exception}");

        public static void Error(Exception exception) => Write("ERROR", exception.ToString());

        private static void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
    }

    public static class FileLogger
    {
        private static readonly object sync = new object();

        public static void Write(string message, string name)
        {
            lock (sync)
            {
                Directory.CreateDirectory("logs");
                File.AppendAllText(Path.Combine("logs", name + ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
    }
}
