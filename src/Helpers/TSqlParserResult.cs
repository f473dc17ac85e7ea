/*
 * Holds the outcome of TSqlParser.Parse: a return code, the text behind an error, the ordered
 * token list, and lists by category that repeat the tokens of each kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Helpers
{
    internal class TSqlParserResult
    {
        public enum EnumReturnCode
        {
            Ok = 0,
            InternalException = 1,
            UnmatchedBlockComments = 2,
            UnclosedStringLiteral = 3,
            UnclosedSquareBracketName = 4,
            ForbiddenName = 5
        }
        public EnumReturnCode ReturnCode;
        public string InvalidToken = "";

        public List<string> LineComments = new List<string>();
        public List<string> BlockComments = new List<string>();
        public List<string> StringLiterals = new List<string>();
        public List<string> NumericLiterals = new List<string>();
        public List<string> Names = new List<string>();
        public List<string> TokenList = new List<string>();

        public TSqlParserResult()
        {
        }

        /// <summary>
        /// Joins all tokens in order; after a successful parse this gives back the parsed text
        /// exactly.
        /// </summary>
        public override string ToString()
        {
            StringBuilder SB = new StringBuilder();
            for (int i = 0; i < TokenList.Count; i++)
                SB.Append(TokenList[i]);
            return SB.ToString();
        }
    }
}
