/*
 * Extension and static helpers for exceptions, sequences, strings, files and enums, with no shared
 * state. Most exception helpers walk the InnerException chain: GetAllExceptions yields each
 * exception from the outermost to the innermost. GetAllExceptionMessages and
 * GetAllExceptionMessagesTrimmed join those messages with single spaces, and the trimmed variant
 * keeps only the first line of each message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    public static class OtherHelpers
    {
        public static string AllExceptionMessages(this Exception e, string separator)
        {
            if (e == null) return null;

            StringBuilder sb = new StringBuilder(e.Message ?? string.Empty);
            // The outer message is already in the builder, so the loop appends only inner
            // messages; A wrapping B wrapping C with separator "; " gives "A; B; C".
            for (Exception inner = e; inner.InnerException != null; inner = inner.InnerException)
                sb.Append(separator + inner.InnerException.Message);

            return sb.ToString();
        }

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int n)
            => source.Skip(Math.Max(0, source.Count() - n));

        public static string MessageTrimmed(this COMException exc) => MessageTrimmed(exc?.Message);
        private static string MessageTrimmed(string message)
        {
            if (String.IsNullOrWhiteSpace(message)) return string.Empty;
            var pos = message.IndexOf("\r\n");
            // The check is pos > 0, so a message that begins with a line break is returned whole
            // rather than as an empty string.
            if (pos > 0) return message.Substring(0, pos);
            pos = message.IndexOf("\n");
            if (pos > 0) return message.Substring(0, pos);
            return message;
        }

        public static string GetAllExceptionMessagesTrimmed(this Exception ex)
        {
            var separator = " ";
            // A null exception gives an empty array and so an empty string, and string.Join treats
            // null messages as empty.
            var result = ex?.GetAllExceptions()?.Select(e => MessageTrimmed(e?.Message)) ?? (new string[0]);
            return string.Join(separator, result);
        }

        public static string GetAllExceptionMessages(this Exception ex)
        {
            var separator = " ";
            var result = ex?.GetAllExceptions()?.Select(e => e?.Message) ?? (new string[0]);
            return string.Join(separator, result);
        }
        public static IEnumerable<Exception> GetAllExceptions(this Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
                yield return e;
        }

        /// <summary>
        /// True for values of the numeric types and for text that reads as a number (invariant culture).
        /// </summary>
        public static bool IsNumber(object value)
        {
            switch (value)
            {
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    return true;
                case string s:
                    // Float style allows surrounding whitespace, a sign, a decimal point and an
                    // exponent but no group separators, so "1e3" is true and "1,000" is false.
                    return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);
                default:
                    return false;
            }
        }

        //string modification
        public static string ToValidFileName(this string name)
            =>String.Join("_", name.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');

        //file IO
        public static string[] WriteSafeReadAllLines(string path)
        {
            if (path == null) return new string[0];
            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing.
            using (var csv = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(csv))
            {
                List<string> file = new List<string>();
                while (!sr.EndOfStream)
                    file.Add(sr.ReadLine());

                return file.ToArray();
            }
        }

        //Enums
        public static IEnumerable<string> EnumValues<T>()
                => Enum.GetValues(typeof(T)).Cast<T>().Select(e => e.ToString());


        #region mfiles errors

        public static string MFilesErrorMessage(this Exception e)
        {
            // "\r\n" is tested before "\n" so no trailing "\r" is left; unlike MessageTrimmed, a
            // break at position zero yields an empty string.
            if (e.Message.Contains("\r\n")) return e.Message.Substring(0, e.Message.IndexOf("\r\n")); //if error message contains VBve stack - omit that part
            if (e.Message.Contains("\n")) return e.Message.Substring(0, e.Message.IndexOf("\n"));
            return e.Message;
        }

        public static string MFilesStackTrace(this Exception e)
        {
            // Returns the text before the first "<bin>" marker, or the whole message when there is
            // none.
            if (e.Message.Contains("<bin>")) return e.Message.Substring(0, e.Message.IndexOf("<bin>"));
            return e.Message;
        }
        #endregion
    }
}
