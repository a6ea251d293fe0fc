/*
 * Static helpers for exceptions, strings, files and enums that share no state, so each method can
 * be called on its own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Fenleno.VAF.Helpers.Core;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class Helpers
    {
        public static string AllErrorMessages(this Exception e)
        {
            StringBuilder sb = new StringBuilder();
            while(e != null)
            {
                sb.Append(e.Message);
                sb.Append(" ");
                e = e.InnerException;
            }
            // Trim drops the space appended after the last message in the chain.
            return sb.ToString().Trim();
        }

        public static string ToValidFileName(this string name)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Empty pieces are removed, so each run of invalid characters becomes one underscore
            // and leading ones vanish; for example "a/b//c." gives "a_b_c" once trailing dots are
            // trimmed.
            return string.Join("_", name.Split(invalidFileNameChars, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
        }


        public static string[] WriteSafeReadAllLines(string path)
        {
            if (path == null)
                return new string[0];
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing; a missing file still throws.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var textReader = new StreamReader(fileStream))
            {
                List<string> ret = new List<string>();

                while (!textReader.EndOfStream)
                    ret.Add(textReader.ReadLine());
                return ret.ToArray();
            }
        }


        public static IEnumerable<string> EnumValues<T>()
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>().Select(e => e.ToString());
        }

        public static string MFilesErrorMessage(this Exception e)
        {
            if(e.Message.Contains("\r\n"))
            {
                // CRLF is checked before a lone LF so the returned first line never ends with a
                // stray carriage return.
                return e.Message.Substring(0, e.Message.IndexOf("\r\n"));
            }
            else if(e.Message.Contains("\n"))
            {
                return e.Message.Substring(0, e.Message.IndexOf("\n"));
            }
            return e.Message;
        }

        public static string MFilesStackTrace(this Exception e)
        {
            if (e.Message.Contains("<bin>"))
            {
                // Cuts the message, not the StackTrace property, at the marker; without the marker
                // the whole message comes back.
                return e.Message.Substring(0, e.Message.IndexOf("<bin>"));
            }
            return e.Message;
        }

    }
}
