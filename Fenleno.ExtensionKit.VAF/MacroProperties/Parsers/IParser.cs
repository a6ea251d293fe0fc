/*
 * Parsers find expressions in text. After-expansion parsers rewrite the text on its own, while
 * before-expansion parsers also receive the object, so their result can depend on that object.
 */
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public interface IParser
    {
        bool ContainsExpression(string input);
    }

    #region AfterExpansion
    namespace AfterExpansion
    {
        public interface IAfterExpansionParser : IParser
        {
            string ParseExpression(string input);
        }
    }
    #endregion AfterExpansion

    #region BeforeExpansion
    namespace BeforeExpansion
    {
        public interface IBeforeExpansionParser : IParser
        {
            string ParseExpression(string input, ObjVerEx obj);
        }
    }
    #endregion BeforeExpansion
}
