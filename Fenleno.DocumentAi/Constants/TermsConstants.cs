/*
 * Shared string constants: double-underscore prefixes, a class-metadata marker and a
 * second-precision timestamp format with no offset.
 */
namespace Fenleno.DocumentAi.Constants
{
    public static class TermsConstants
    {
        public const string ListPrefix = "__LIST__";
        public const string DictPrefix = "__DICT__";
        public const string FilePrefix = "__FILE__";
        public const string ClassMetadata = "__CLASS__";
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
    }
}
