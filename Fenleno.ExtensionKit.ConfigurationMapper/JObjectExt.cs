/*
 * Pairs a JSON token with a dot-joined path of earlier array names, and AddArrStr extends such a
 * path.
 */
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper
{
    public class JObjectExt
    {
        public JToken Token;
        public string PrevArr = "";

        public JObjectExt(JObjectExt obj)
        {
            Token = obj.Token;
            PrevArr = obj.PrevArr;
        }

        public JObjectExt(JToken token, string prevArr = "")
        {
            Token = token;
            PrevArr = prevArr;
        }

        /// <summary>
        /// A null path stays null and an empty one becomes toAdd alone; otherwise a dot joins them,
        /// so "a" and "b" give "a.b".
        /// </summary>
        public static string AddArrStr(string current, string toAdd)
        {
            if (current == null) return null;
            return current == string.Empty ? toAdd : (current + "." + toAdd);
        }
    }
}
