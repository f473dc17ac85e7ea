/*
 * Splits a T-SQL text into an ordered list of tokens with a single-pass state machine, and also
 * files comments, string literals, numeric literals and names into separate lists of a
 * TSqlParserResult. Parse keeps one cursor P into the input. FindNextToken emits runs of
 * whitespace and one-character symbols, then hands off to a state that reads one whole construct
 * and returns to FindNextToken with P on the first unread character. On success the TokenList
 * entries, joined in order, reproduce the input exactly. The first syntax problem stops parsing,
 * keeping the tokens gathered so far and setting a return code.
 */
using System;
using System.Globalization;

namespace Helpers
{
    internal static class TSqlParser
    {
        /// <summary>
        /// States of the Parse loop: Start runs once, End stops the loop, and each Get state reads
        /// one construct beginning at P.
        /// </summary>
        enum ParserStatus
        {
            Start = 0,
            FindNextToken,
            GetLineComment,
            GetBlockComment,
            GetNumericLiteral,
            GetStringLiteral,
            GetName,
            End
        }

        /// <summary>
        /// The local R carries the error code across states and is copied to Result.ReturnCode only
        /// after the loop ends, so every state that sets R also sets Status to End instead of
        /// returning.
        /// </summary>
        internal static TSqlParserResult Parse(string expression)
        {
            int Length = expression.Length;
            int P = 0;
            char C;
            char CC;
            // Holds the character at P and the one after it, set by FindNextToken and read again
            // by GetStringLiteral (to skip an N' prefix) and GetNumericLiteral (to detect 0x), so
            // those states must be entered straight from FindNextToken.
            string Chars = "";
            string Buffer = "";
            ParserStatus Status;
            TSqlParserResult Result = new TSqlParserResult();
            TSqlParserResult.EnumReturnCode R;
            int A;
            int I;
            int J;
            int BalanceCount;
            bool HexadecimalFlag;
            bool DotFlag;
            bool ExponentFlag;
            bool SquareBracketFound;
            try
            {
                Status = ParserStatus.Start;
                R = TSqlParserResult.EnumReturnCode.Ok;
                while (Status != ParserStatus.End)
                {
                    switch (Status)
                    {
                        case ParserStatus.Start:
                            // Empty or whitespace-only input yields a single token holding the
                            // whole input with ReturnCode Ok, so ToString still gives the input
                            // back.
                            if (string.IsNullOrWhiteSpace(expression))
                            {
                                Result.TokenList.Add(expression);
                                return Result;
                            }
                            Status = ParserStatus.FindNextToken;
                            break;
                        case ParserStatus.FindNextToken:
                            C = '\x0000';
                            Buffer = "";
                            for (; P < Length; P++)
                            {
                                C = expression[P];
                                // Every character at or below the space, including tabs and line
                                // breaks, counts as whitespace and goes into one token; the first
                                // character above space ends the run.
                                if (C.CompareTo(' ') > 0)
                                {
                                    break;
                                }
                                Buffer += C;
                            }
                            if (Buffer.Length > 0)
                                Result.TokenList.Add(Buffer);
                            if (P >= Length)
                            {
                                Status = ParserStatus.End;
                            }
                            else
                            {
                                // The lookahead pair is used to recognise two-character openers;
                                // at the last character CC is zero and Chars holds only one
                                // character.
                                Chars = C.ToString();
                                if (P + 1 < Length)
                                {
                                    CC = expression[P + 1];
                                    Chars += CC;
                                }
                                else
                                {
                                    CC = '\x0000';
                                }
                                // Order matters: N' is tested before the letter test, so N'abc' is
                                // a string rather than a name, and a dot counts as a number only
                                // when a digit follows, so .5 is numeric but a lone dot is a
                                // symbol.
                                if (Chars == "--")
                                    Status = ParserStatus.GetLineComment;
                                else if (Chars == "/*")
                                    Status = ParserStatus.GetBlockComment;
                                else if (C == '\'' || Chars == "N'")
                                    Status = ParserStatus.GetStringLiteral;
                                else if (Char.IsDigit(C) || C == '.' && Char.IsDigit(CC))
                                    Status = ParserStatus.GetNumericLiteral;
                                else if (Char.IsLetter(C) || C == '@' || C == '_' || C == '#' || C == '[')
                                    Status = ParserStatus.GetName;
                                else
                                {
                                    // Anything else, such as operators, commas and parentheses,
                                    // becomes a one-character token and the scan moves past it.
                                    Result.TokenList.Add(C.ToString());
                                    P++;
                                }
                            }
                            break;
                        case ParserStatus.GetLineComment:
                            // The comment runs up to, but not including, the next CR or LF; P
                            // stops on that break so the next FindNextToken puts it in a
                            // whitespace token. With no break the comment takes the rest of the
                            // input and parsing ends with Ok.
                            A = expression.IndexOfAny(new char[] { '\n', '\r' }, P);
                            if (A < 0)
                            {
                                Buffer = expression.Substring(P);
                                Result.LineComments.Add(Buffer);
                                Result.TokenList.Add(Buffer);
                                Status = ParserStatus.End;
                            }
                            else
                            {
                                Buffer = expression.Substring(P, A - P);
                                Result.LineComments.Add(Buffer);
                                Result.TokenList.Add(Buffer);
                                P = A;
                                Status = ParserStatus.FindNextToken;
                            }
                            break;
                        case ParserStatus.GetBlockComment:
                            BalanceCount = 1;
                            I = P + 1;
                            J = P + 2;
                            while (R == 0)
                            {
                                if (I >= 0)
                                    I = expression.IndexOf("/*", I);
                                J = expression.IndexOf("*/", J);
                                // Running out of closers while the count is above zero leaves the
                                // rest of the input without tokens and reports
                                // UnmatchedBlockComments.
                                if (J < 0)
                                {
                                    R = TSqlParserResult.EnumReturnCode.UnmatchedBlockComments;
                                    break;
                                }
                                if (I > 0 && I < J)
                                {
                                    BalanceCount++;
                                    I += 2;
                                }
                                else
                                {
                                    BalanceCount--;
                                    if (BalanceCount == 0)
                                        break;
                                    J += 2;
                                }
                            }
                            if (R != 0)
                            {
                                Status = ParserStatus.End;
                            }
                            else
                            {
                                Buffer = expression.Substring(P, J + 2 - P);
                                Result.TokenList.Add(Buffer);
                                Result.BlockComments.Add(Buffer);
                                P = J + 2;
                                Status = ParserStatus.FindNextToken;
                            }
                            break;
                        case ParserStatus.GetStringLiteral:
                            I = P + (Chars == "N'" ? 2 : 1);
                            if (I >= Length)
                            {
                                Result.InvalidToken = Chars;
                                R = TSqlParserResult.EnumReturnCode.UnclosedStringLiteral;
                            }
                            else
                            {
                                // Result.ReturnCode is not assigned until after the main loop, so
                                // this condition stays true and the loop ends only through its
                                // breaks.
                                while (Result.ReturnCode == TSqlParserResult.EnumReturnCode.Ok)
                                {
                                    I = expression.IndexOf('\'', I);
                                    if (I < 0)
                                    {
                                        R = TSqlParserResult.EnumReturnCode.UnclosedStringLiteral;
                                        break;
                                    }
                                    else if (I + 1 < Length && expression[I + 1] == '\'')
                                    {
                                        // A doubled quote is an escaped quote inside the literal,
                                        // so both are skipped. For 'it''s' the quotes at 3 and 4
                                        // are skipped and the one at 6 closes it, giving a
                                        // seven-character token.
                                        I += 2;
                                        if (I >= Length)
                                        {
                                            R = TSqlParserResult.EnumReturnCode.UnclosedStringLiteral;
                                            break;
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        // A quote not followed by another closes the literal; for
                                        // the empty literal '' the quote at index 1 closes it.
                                        break;
                                    }
                                }
                            }
                            if (R != 0)
                            {
                                Status = ParserStatus.End;
                            }
                            else
                            {
                                // The token includes both quotes and any N prefix, and P moves
                                // past the closing quote.
                                Buffer = expression.Substring(P, I + 1 - P);
                                Result.TokenList.Add(Buffer);
                                Result.StringLiterals.Add(Buffer);
                                P = I + 1;
                                Status = ParserStatus.FindNextToken;
                            }
                            break;
                        case ParserStatus.GetNumericLiteral:
                            // Takes the longest run that fits a decimal, exponent or 0x
                            // hexadecimal form and leaves P on the first character that does not
                            // fit. No error is raised here, because that character just starts the
                            // next token.
                            C = expression[P];
                            Buffer = C.ToString();
                            // Chars still holds the two characters FindNextToken saw at P, so 0x
                            // marks the literal as hexadecimal before the x is read.
                            HexadecimalFlag = Chars == "0x";
                            DotFlag = C == '.';
                            ExponentFlag = false;
                            while (P < Length)
                            {
                                P++;
                                if (P >= Length)
                                    break;
                                C = expression[P];
                                if (Char.IsDigit(C))
                                    Buffer += C;
                                else if (C == '.')
                                {
                                    if (DotFlag)
                                        break;
                                    Buffer += C;
                                    DotFlag = true;
                                }
                                else if (C == 'E' || C == 'e')
                                {
                                    // In a hexadecimal literal, E and e are digits rather than an
                                    // exponent marker.
                                    if (HexadecimalFlag)
                                    {
                                        Buffer += C;
                                    }
                                    else
                                    {
                                        if (ExponentFlag)
                                            break;
                                        Buffer += C;
                                        ExponentFlag = true;
                                    }
                                }
                                else if (C == '+' || C == '-')
                                {
                                    // A sign is kept only directly after the exponent letter. For
                                    // 1.5e-3+x the minus is kept and the plus stops the literal,
                                    // giving 1.5e-3 followed by a + token.
                                    if (!ExponentFlag || !Buffer.EndsWith("e", true, CultureInfo.InvariantCulture))
                                        break;
                                    Buffer += C;
                                    ExponentFlag = true;
                                }
                                else if (HexadecimalFlag && "abcdefABCDEF".IndexOf(C) >= 0)
                                {
                                    Buffer += C;
                                }
                                else if (HexadecimalFlag && Buffer == "0" && C == 'x')
                                {
                                    // The x is accepted only as the second character, right after
                                    // the leading 0.
                                    Buffer += C;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // P is already on the next unread character, so FindNextToken resumes
                            // there without another advance.
                            Result.TokenList.Add(Buffer);
                            Result.NumericLiterals.Add(Buffer);
                            Status = ParserStatus.FindNextToken;
                            break;
                        case ParserStatus.GetName:
                            // Reads an identifier one character ahead through CC. P points at the
                            // last character taken, and each normal exit advances P once so it
                            // lands on the first character after the name.
                            C = expression[P];
                            Buffer = C.ToString();
                            // Inside square brackets every character except [, ] and control
                            // characters becomes part of the name, spaces included.
                            SquareBracketFound = C == '[';
                            while (P < Length)
                            {
                                if ((P + 1) >= Length)
                                {
                                    P++;
                                    break;
                                }
                                CC = expression[P + 1];
                                // A control character, such as CR, LF or tab, ends the name even
                                // inside brackets; an open bracket then leads to
                                // UnclosedSquareBracketName.
                                if (CC.CompareTo(' ') < 0)
                                {
                                    P++;
                                    break;
                                }
                                // These characters extend a name anywhere; the dot keeps
                                // multi-part names such as dbo.Table in one token.
                                if (Char.IsLetter(CC) || Char.IsNumber(CC) || CC == '@' || CC == '_' || CC == '#' || CC == '$' || CC == '.')
                                {
                                    P++;
                                    Buffer += CC;
                                    continue;
                                }
                                if (CC == ']')
                                {
                                    if (SquareBracketFound)
                                    {
                                        SquareBracketFound = false;
                                        P++;
                                        Buffer += CC;
                                        continue;
                                    }
                                    else
                                    {
                                        // A ] with no open bracket is rejected, and InvalidToken
                                        // gets the name read so far plus the ].
                                        R = TSqlParserResult.EnumReturnCode.ForbiddenName;
                                        Buffer += CC;
                                        Result.InvalidToken = Buffer;
                                        break;
                                    }
                                }
                                if (CC == '[')
                                {
                                    // A [ may open a part only right after a dot, as in dbo.[Order
                                    // Details]; a [ inside brackets or after any other character,
                                    // as in a[b, gives ForbiddenName.
                                    if (SquareBracketFound || !Buffer.EndsWith("."))
                                    {
                                        R = TSqlParserResult.EnumReturnCode.ForbiddenName;
                                        Buffer += CC;
                                        Result.InvalidToken = Buffer;
                                        break;
                                    }
                                    else
                                    {
                                        SquareBracketFound = true;
                                        P++;
                                        Buffer += CC;
                                        continue;
                                    }
                                }
                                if (SquareBracketFound)
                                {
                                    P++;
                                    Buffer += CC;
                                    continue;
                                }
                                else
                                {
                                    // Any other character outside brackets, the space included,
                                    // ends the name and is left for the next token.
                                    P++;
                                    break;
                                }
                            }
                            if (R != 0)
                            {
                                Status = ParserStatus.End;
                            }
                            else if (SquareBracketFound)
                            {
                                // Input that ends while a bracket is still open is reported with
                                // the partial name as InvalidToken.
                                R = TSqlParserResult.EnumReturnCode.UnclosedSquareBracketName;
                                Result.InvalidToken = Buffer;
                                Status = ParserStatus.End;
                            }
                            else
                            {
                                Result.TokenList.Add(Buffer);
                                Result.Names.Add(Buffer);
                                Status = ParserStatus.FindNextToken;
                            }
                            break;
                    }
                }
                // The code is published only here, after whichever state stopped the loop.
                Result.ReturnCode = R;
            }
            catch (Exception e)
            {
                // Any exception is reported as InternalException, with its message and source in
                // InvalidToken; tokens gathered before it stay in the result.
                Result.ReturnCode = TSqlParserResult.EnumReturnCode.InternalException;
                Result.InvalidToken = "Exception: " + e.Message + "[" + e.Source + "]";
            }
            return Result;
        }
    }
}
