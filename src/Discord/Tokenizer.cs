// Project type: splits text into the Token list that TokenReader walks.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Discord
{
    /// <summary>
    /// Tokens: identifiers, "true"/"false" as Bool, quoted strings (double or single quotes, with
    /// \" \\ \n \t escapes), ints (m_FloatValue set too), floats (optional exponent and f suffix),
    /// ';' as EndStatement, brackets, braces, ':' and ',' as Symbol with their opcode, the other
    /// operators as Operator, and any other character as a Symbol with no opcode. Whitespace,
    /// newlines, // and /* */ comments separate tokens. A '-' directly before a digit makes a
    /// negative number unless it follows a value or a closing bracket.
    /// </summary>
    public class Tokenizer
    {
        [System.Flags]
        public enum BehaviourFlags
        {
            None = 0,
        }

        public BehaviourFlags m_Flags;

        /// <summary>
        /// Split swaps in a new list rather than clearing, so a list taken from Tokens before keeps
        /// the earlier tokens.
        /// </summary>
        private DList<Token> m_Tokens = new DList<Token>();
        private List<string> m_Errors = new List<string>();

        public DList<Token> Tokens { get { return m_Tokens; } }
        public List<string> Errors { get { return m_Errors; } }
        public int Count { get { return m_Tokens.Count; } }

        // Longest first, so "<<=" is matched before "<<" and "<".
        private static readonly string[] s_Operators =
        {
            "**=", "<<=", ">>=",
            "++", "--", ":=", "*=", "/=", "+=", "-=", "^=", "%=", "&=", "|=", "~=", "<=", ">=", "==", "!=",
            "&&", "||", "<<", ">>", "->", "**",
            "*", "/", "+", "-", "~", "!", "%", "^", "<", ">", "=", "&", "|", ".", "?",
            "(", ")", "[", "]", "{", "}", ":", ",",
        };

        /// <summary>
        /// Parallel to s_Operators: entry n is the opcode of operator n, so both arrays need the
        /// same length and order, 48 entries each.
        /// </summary>
        private static readonly Token.OpCode[] s_OpCodes =
        {
            Token.OpCode.OP_EXP_ASSIGN, Token.OpCode.OP_LSHIFT_ASSIGN, Token.OpCode.OP_RSHIFT_ASSIGN,
            Token.OpCode.OP_INC, Token.OpCode.OP_DEC, Token.OpCode.OP_PASCAL_ASSIGN, Token.OpCode.OP_MUL_ASSIGN,
            Token.OpCode.OP_DIV_ASSIGN, Token.OpCode.OP_ADD_ASSIGN, Token.OpCode.OP_SUB_ASSIGN, Token.OpCode.OP_NOT_ASSIGN,
            Token.OpCode.OP_MOD_ASSIGN, Token.OpCode.OP_AND_ASSIGN, Token.OpCode.OP_OR_ASSIGN, Token.OpCode.OP_APPEND_ASSIGN,
            Token.OpCode.OP_LEQ, Token.OpCode.OP_GEQ, Token.OpCode.OP_EQU, Token.OpCode.OP_NEQ,
            Token.OpCode.OP_AND, Token.OpCode.OP_OR, Token.OpCode.OP_SHIFTLEFT, Token.OpCode.OP_SHIFTRIGHT,
            Token.OpCode.OP_POINTERSCOPE, Token.OpCode.OP_EXP,
            Token.OpCode.OP_MUL, Token.OpCode.OP_DIV, Token.OpCode.OP_ADD, Token.OpCode.OP_SUB, Token.OpCode.OP_NOT,
            Token.OpCode.OP_COMPLIMENT, Token.OpCode.OP_MOD, Token.OpCode.OP_EOR, Token.OpCode.OP_LESS,
            Token.OpCode.OP_GREAT, Token.OpCode.OP_ASSIGN, Token.OpCode.OP_BITWISE_AND, Token.OpCode.OP_BITWISE_OR,
            Token.OpCode.OP_DATASCOPE, Token.OpCode.OP_QUESTION,
            Token.OpCode.OP_OPEN_A_SCOPE, Token.OpCode.OP_CLOSE_A_SCOPE, Token.OpCode.OP_OPEN_M_SCOPE,
            Token.OpCode.OP_CLOSE_M_SCOPE, Token.OpCode.OP_OPEN_S_SCOPE, Token.OpCode.OP_CLOSE_S_SCOPE,
            Token.OpCode.OP_COLON, Token.OpCode.OP_COMMA,
        };

        // Operators from this index on are punctuation and become Symbol tokens.
        private const int k_FirstPunctuation = 40;

        /// <summary>
        /// A missing asset is a failed split.
        /// </summary>
        public bool Split(TextAsset src)
        {
            return src != null && Split(src.text);
        }

        /// <summary>
        /// Replaces any earlier tokens; true when the whole text was read without errors.
        /// </summary>
        public bool Split(string src)
        {
            m_Tokens = new DList<Token>();
            m_Errors.Clear();

            // Lines count from 1 and advance only on '\n', so "\r\n" counts once and a lone '\r'
            // is skipped as whitespace.
            int line = 1;
            int i = 0;
            int length = src.Length;
            while (i < length)
            {
                char c = src[i];
                if (c == '\n')
                {
                    ++line;
                    ++i;
                }
                else if (char.IsWhiteSpace(c))
                {
                    ++i;
                }
                else if (c == '/' && i + 1 < length && src[i + 1] == '/')
                {
                    // The '\n' that ends a line comment is left for the next pass, which counts
                    // the line.
                    while (i < length && src[i] != '\n')
                        ++i;
                }
                else if (c == '/' && i + 1 < length && src[i + 1] == '*')
                {
                    int end = src.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                    if (end < 0)
                    {
                        m_Errors.Add("Line " + line + " : unterminated comment");
                        return false;
                    }
                    for (int j = i; j < end; ++j)
                    {
                        if (src[j] == '\n')
                            ++line;
                    }
                    i = end + 2;
                }
                else if (c == '"' || c == '\'')
                {
                    // ReadString gives the index after the closing quote, or -1 once it has
                    // recorded an error.
                    i = ReadString(src, i, line);
                    if (i < 0)
                        return false;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < length && char.IsDigit(src[i + 1]))
                    || (c == '-' && i + 1 < length && char.IsDigit(src[i + 1]) && !FollowsValue()))
                {
                    // A number starts with a digit, a '.' then a digit (".5"), or a '-' then a
                    // digit when the last token is no value: "x -1" gives Ident x, Operator "-",
                    // Int 1, while "= -1" gives the single Int -1.
                    i = ReadNumber(src, i, line);
                    if (i < 0)
                        return false;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    // char.IsLetter accepts any Unicode letter; digits and '_' may follow the
                    // first character.
                    while (i < length && (char.IsLetterOrDigit(src[i]) || src[i] == '_'))
                        ++i;
                    string word = src.Substring(start, i - start);
                    Token token = AddToken(Token.TokenType.Ident, word, line);
                    // The check is case-sensitive, so "True" stays an Ident; a Bool token keeps
                    // its word as its text.
                    if (word == "true" || word == "false")
                    {
                        token.m_TokenType = Token.TokenType.Bool;
                        token.m_BoolValue = word == "true";
                    }
                }
                else if (c == ';')
                {
                    AddToken(Token.TokenType.EndStatement, ";", line);
                    ++i;
                }
                else
                {
                    // Operators are tried in array order and the first match wins. Those at index
                    // 40 ("(") and later become Symbol tokens and earlier ones Operator tokens,
                    // and both take the opcode at the same index: "<=" is Operator OP_LEQ, "," is
                    // Symbol OP_COMMA.
                    int op = FindOperator(src, i);
                    if (op >= 0)
                    {
                        Token token = AddToken(op >= k_FirstPunctuation ? Token.TokenType.Symbol : Token.TokenType.Operator, s_Operators[op], line);
                        token.m_Opcode = s_OpCodes[op];
                        i += s_Operators[op].Length;
                    }
                    else
                    {
                        // Any other character, such as '@' or '#', becomes a one-character Symbol;
                        // its m_Opcode is not set here.
                        AddToken(Token.TokenType.Symbol, c.ToString(), line);
                        ++i;
                    }
                }
            }
            // Every error returns false where it is found, so reaching here means none was
            // recorded.
            return m_Errors.Count == 0;
        }

        private Token AddToken(Token.TokenType type, string text, int line)
        {
            Token token = new Token();
            token.m_TokenType = type;
            token.m_TextValue = text;
            token.m_Line = line;
            m_Tokens.InsertAtEnd(token);
            return token;
        }

        private bool FollowsValue()
        {
            // Only the last token decides: after a number, string, bool, identifier, ')' or ']' a
            // '-' is subtraction. '}' is not among them, so "} -1" reads as the negative Int -1.
            Token last = m_Tokens.Tail;
            if (last == null)
                return false;
            switch (last.m_TokenType)
            {
                case Token.TokenType.Int:
                case Token.TokenType.Float:
                case Token.TokenType.Ident:
                case Token.TokenType.String:
                case Token.TokenType.Bool:
                    return true;
            }
            return last.m_Opcode == Token.OpCode.OP_CLOSE_A_SCOPE || last.m_Opcode == Token.OpCode.OP_CLOSE_M_SCOPE;
        }

        private static int FindOperator(string src, int index)
        {
            for (int op = 0; op < s_Operators.Length; ++op)
            {
                // CompareOrdinal compares at most the operator's length and, near the end of the
                // text, just fails to match when fewer characters remain.
                if (string.CompareOrdinal(src, index, s_Operators[op], 0, s_Operators[op].Length) == 0)
                    return op;
            }
            return -1;
        }

        private int ReadString(string src, int i, int line)
        {
            // Either quote kind opens a string and only the same kind closes it, so 'say "hi"'
            // keeps its double quotes. A raw newline before the closing quote is an error.
            char quote = src[i];
            StringBuilder text = new StringBuilder();
            ++i;
            while (i < src.Length && src[i] != quote && src[i] != '\n')
            {
                char c = src[i];
                if (c == '\\' && i + 1 < src.Length)
                {
                    // After a backslash, n and t become newline and tab and any other character is
                    // kept as it is: "a\"b" gives a"b and "\\" gives one backslash. A backslash
                    // before a newline keeps that newline in the text without counting the line.
                    ++i;
                    c = src[i];
                    if (c == 'n')
                        c = '\n';
                    else if (c == 't')
                        c = '\t';
                }
                text.Append(c);
                ++i;
            }

            if (i >= src.Length || src[i] != quote)
            {
                m_Errors.Add("Line " + line + " : unterminated string");
                return -1;
            }

            AddToken(Token.TokenType.String, text.ToString(), line);
            return i + 1;
        }

        private int ReadNumber(string src, int i, int line)
        {
            int start = i;
            bool isFloat = false;
            // Example "-12.5e3f": sign, digits 12, fraction .5 and exponent e3 make text
            // "-12.5e3"; the f is consumed after the text is cut, giving a Float of -12500 with
            // m_IntValue -12500.
            if (src[i] == '-')
                ++i;
            while (i < src.Length && char.IsDigit(src[i]))
                ++i;
            if (i < src.Length && src[i] == '.')
            {
                isFloat = true;
                ++i;
                while (i < src.Length && char.IsDigit(src[i]))
                    ++i;
            }
            // The exponent is taken only when digits follow e, e+ or e-; otherwise the 'e' is left
            // to start an identifier, so "2e" gives Int 2 then Ident e.
            if (i < src.Length && (src[i] == 'e' || src[i] == 'E'))
            {
                int exp = i + 1;
                if (exp < src.Length && (src[exp] == '+' || src[exp] == '-'))
                    ++exp;
                if (exp < src.Length && char.IsDigit(src[exp]))
                {
                    isFloat = true;
                    i = exp;
                    while (i < src.Length && char.IsDigit(src[i]))
                        ++i;
                }
            }

            string text = src.Substring(start, i - start);
            if (i < src.Length && (src[i] == 'f' || src[i] == 'F'))
            {
                isFloat = true;
                ++i;
            }

            Token token = AddToken(isFloat ? Token.TokenType.Float : Token.TokenType.Int, text, line);
            if (isFloat)
            {
                float value;
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    m_Errors.Add("Line " + line + " : bad number " + text);
                    return -1;
                }
                token.m_FloatValue = value;
                // The cast drops the fraction toward zero: 2.7 gives 2 and -2.7 gives -2.
                token.m_IntValue = (int)value;
            }
            else
            {
                int value;
                // An int beyond Int32, such as 3000000000, fails here as a bad number rather than
                // becoming a float.
                if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                {
                    m_Errors.Add("Line " + line + " : bad number " + text);
                    return -1;
                }
                token.m_IntValue = value;
                token.m_FloatValue = value;
            }
            return i;
        }
    }
}
