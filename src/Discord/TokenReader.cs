/*
 * Runs a forward-only cursor over the tokens a Tokenizer produces, for use by recursive-descent
 * parsers. Load splits the source into a linked token list and sets the cursor at its root. Each
 * read method then checks the current token's type or text, and if it matches, returns its value
 * and advances with IncToken. Required reads record a message in m_Errors when the token does not
 * match. Once any error exists, IsValid stays false, so every later read returns a default and
 * leaves the cursor where it is. Set m_Flags before Load, because Load copies the flags into the
 * new tokenizer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Discord
{
	[Serializable]
	public class TokenReader
	{
		//private
		Token m_CurrToken;
		/// <summary>
		/// Counts the tokens consumed. When it reaches m_TokenCount, IncToken sets m_CurrToken to
		/// null, which marks the end of input.
		/// </summary>
		int m_CurrPos;
		int m_TokenCount;
		Tokenizer m_Tokenizer;
		/// <summary>
		/// True only after a Load whose tokenize step succeeded and produced at least one token.
		/// Reset needs this before it can rewind.
		/// </summary>
		bool m_ReadOk = false;
		List<string> m_Errors = new List<string>();
		string m_SourceName = string.Empty;
		public Tokenizer.BehaviourFlags m_Flags;

		public TokenReader()
		{
		}

		/// <summary>
		/// These also report an error when nothing has been loaded yet, even though m_Errors is
		/// empty.
		/// </summary>
		public bool HasErrors { get { return this.m_Errors.Count > 0 || !this.m_ReadOk; } }
		public bool HasNoErrors { get { return this.m_Errors.Count == 0 && this.m_ReadOk; } }
		/// <summary>
		/// IsValid differs from HasNoErrors in also requiring a current token. At the end of the
		/// input it is false while HasNoErrors can still be true.
		/// </summary>
		public bool IsValid { get { return this.m_Errors.Count == 0 && this.m_ReadOk && this.m_CurrToken != null; } }

		public string SourceName { set { this.m_SourceName = value; } }
		public int TokenCount { get { return this.m_TokenCount; } }


		public void AddError( string text )
		{
			if( this.m_CurrToken != null)
			{
				if(string.IsNullOrEmpty(m_SourceName))
				{
					m_Errors.Add("Line "+m_CurrToken.m_Line+" : "+ text);
				}
				else
				{
					m_Errors.Add(m_SourceName+"(Line "+ m_CurrToken.m_Line+") : " + text);
				}
			}
			else
			{
				m_Errors.Add(text);
			}
		}

		/// <summary>
		/// Read from a text asset
		/// </summary>
		public bool Load(TextAsset src)
		{
			// clean
			this.m_CurrToken = null;
			// A new tokenizer replaces any earlier list, and all cursor state is cleared. A failed
			// or empty load therefore leaves the reader in the error state rather than on old
			// tokens.
			this.m_Tokenizer = new Tokenizer();
            m_Tokenizer.m_Flags = m_Flags;
			this.m_ReadOk = false;
			this.m_CurrPos = 0;
			this.m_TokenCount = 0;

			// This overload records no messages on failure. The caller sees the failure only
			// through the return value and HasErrors.
			if (this.m_Tokenizer.Split(src) && this.m_Tokenizer.Count > 0)
			{
				// ready to read back tokens when asked
				// in the order defined in the file
				this.m_CurrToken = this.m_Tokenizer.Tokens.Root;
				this.m_ReadOk	= true;
				this.m_TokenCount = this.m_Tokenizer.Count;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Read from text content
		/// </summary>
		public bool Load(string src)
		{
			this.m_CurrToken = null;
			this.m_Tokenizer = new Tokenizer();
            m_Tokenizer.m_Flags = m_Flags;
			this.m_ReadOk = false;
			this.m_CurrPos = 0;
			this.m_TokenCount = 0;

			// tokenise 
			if (this.m_Tokenizer.Split(src) == true)
			{
				// If tokenizing succeeds but yields no tokens, the method returns false without
				// recording a message, yet HasErrors is true because m_ReadOk remains false.
				if (this.m_Tokenizer.Count > 0)
				{
					// ready to read back tokens when asked
					// in the order defined in the file
					this.m_CurrToken = this.m_Tokenizer.Tokens.Root;
					this.m_ReadOk	= true;
					this.m_TokenCount = this.m_Tokenizer.Count;
					return true;
					
				}
			}
			else
			{
				// m_CurrToken is still null here, so the summary and each tokenizer error are
				// stored without a line prefix.
				int numerr = this.m_Tokenizer.Errors.Count;
				AddError("Failed to tokenize file : "+numerr+ " parsing errors");
				for(int t=0;t<numerr;t++)
				{
					AddError(this.m_Tokenizer.Errors[t]);
				}
			}
			return false;
		}

		/// <summary>
		/// Rewinds to the first token but keeps recorded errors. If any errors exist, IsValid stays
		/// false after the reset.
		/// </summary>
		public void Reset()
		{
			this.m_CurrToken = null;
			this.m_CurrPos = 0;
			if(this.m_ReadOk)
			{
				this.m_CurrToken = this.m_Tokenizer.Tokens.Root;
			}
		}

		public bool TokenRemaining()
		{
			if (this.HasNoErrors)
			{
				// The check compares the position with the count, so it does not depend on the
				// current token.
				return (this.m_CurrPos < this.m_TokenCount);
			}
			return false;
		}

		public bool SameLine(int line)
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_Line == line;
			}
			return false;
		}

		/// <summary>
		/// Advances one token. Past the last token it sets m_CurrToken to null and returns false.
		/// Further calls only keep increasing m_CurrPos, which the &lt; comparisons tolerate.
		/// </summary>
		public bool IncToken()
		{
			this.m_CurrPos++;
			if (this.m_CurrPos < this.m_TokenCount)
			{
				this.m_CurrToken = this.m_Tokenizer.Tokens.GetNext(this.m_CurrToken);
				return true;
			}
			else
			{
				this.m_CurrToken = null;
				return false;
			}
		}

		/// <summary>
		/// Returns -1 at the end of the input or after an error.
		/// </summary>
		public int NextTokenLine()
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_Line;
			}
			return -1;
		}

		public bool NextTokenIs(Token.TokenType type)
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_TokenType == type;
			}
			return false;
		}

		/// <summary>
		/// Compares text regardless of token type, so a String token containing "{" also matches
		/// "{".
		/// </summary>
		public bool NextTokenIs(string test)
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_TextValue == test;
			}
			return false;
		}

		public string NextTokenAsText()
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_TextValue;
			}
			return string.Empty;
		}

		public bool NextTokenIs(Token.OpCode opcode)
		{
			if (this.IsValid)
			{
				return this.m_CurrToken.m_Opcode == opcode;
			}
			return false;
		}

		public bool OptionalInt(ref int val)
		{
			if (this.IsValid && this.NextTokenIs(Token.TokenType.Int))
			{
				val = this.m_CurrToken.m_IntValue;
				this.IncToken();
				return true;
			}
			return false;
		}

		/// <summary>
		/// On a mismatch the cursor does not move and 0 is returned. A literal 0 looks the same, so
		/// callers must check HasErrors to tell them apart.
		/// </summary>
		public int Int()
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.Int))
				{
					int val = this.m_CurrToken.m_IntValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected integer");
				}
			}
			return 0;
		}

		public float Float()
		{
			if (this.IsValid)
			{
				// Int tokens are also accepted and read through m_FloatValue.
				if (this.NextTokenIs(Token.TokenType.Int) || this.NextTokenIs(Token.TokenType.Float))
				{
					float val = this.m_CurrToken.m_FloatValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected float");
				}
			}
			return 0;
		}
		public bool Bool()
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.Bool))
				{
					bool val = this.m_CurrToken.m_BoolValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected bool");
				}
			}
			return false;
		}

		public string String()
		{
			if (this.IsValid)
			{
				// Identifiers are accepted as strings, so unquoted words read as text.
				if (this.NextTokenIs(Token.TokenType.String) || this.NextTokenIs(Token.TokenType.Ident))
				{
					string val = this.m_CurrToken.m_TextValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected string");
				}
			}
			return string.Empty;
		}

		// eval an object
		public object Object()
		{
			if (this.IsValid)
			{
				// The type tests run in order: String or Ident, then Int, Float and Bool. The
				// result is boxed. Any other token records an error and returns string.Empty
				// without advancing.
				if (this.NextTokenIs(Token.TokenType.String) || this.NextTokenIs(Token.TokenType.Ident))
				{
					return this.String();
				}
				else if (this.NextTokenIs(Token.TokenType.Int))
				{
					return this.Int();
				}
				else if(this.NextTokenIs(Token.TokenType.Float))
				{
					return this.Float();
				}
				else if(this.NextTokenIs(Token.TokenType.Bool))
				{
					return this.Bool();
				}
				else
				{
					this.AddError("Syntax : expected string");
				}
			}
			return string.Empty;
		}

		public string Identifier()
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.Ident))
				{
					string val = this.m_CurrToken.m_TextValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected identifier");
				}
			}
			return string.Empty;
		}

		public Token.OpCode Operator()
		{
			if (this.IsValid)
			{
				// Symbol tokens are also accepted. OperatorAsString accepts only Operator tokens
				// and returns their text.
				if (this.NextTokenIs(Token.TokenType.Operator) || this.NextTokenIs(Token.TokenType.Symbol))
				{
					Token.OpCode val = this.m_CurrToken.m_Opcode;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected operator");
				}
			}
			return Token.OpCode.OP_NONE;
		}
		public string OperatorAsString()
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.Operator))
				{
					string val = this.m_CurrToken.m_TextValue;
					this.IncToken();
					return val;
				}
				else
				{
					this.AddError("Syntax : expected operator");
				}
			}
			return string.Empty;
		}

		public string OptionalString()
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.String) || this.NextTokenIs(Token.TokenType.Ident))
				{
					string val = this.m_CurrToken.m_TextValue;
					this.IncToken();
					return val;
				}
			}
			return string.Empty;
		}

		public string OptionalIdentifier()
		{
			if (this.IsValid && this.NextTokenIs(Token.TokenType.Ident))
			{
				string val = this.m_CurrToken.m_TextValue;
				this.IncToken();
				return val;
			}
			return string.Empty;
		}



		/// <summary>
		/// Matches only Ident tokens with exactly the given text; string equality here is
		/// case-sensitive. A non-match consumes nothing and records nothing.
		/// </summary>
		public bool OptionalKeyword(string test)
		{
			if (IsValid && NextTokenIs(Token.TokenType.Ident))
			{
				if (this.m_CurrToken.m_TextValue == test)
				{
					this.IncToken();
					return true;
				}
			}
			return false;
		}

		public bool OptionalKeywordAndColon(string test)
		{
			if (this.OptionalKeyword(test))
			{
				this.Colon();
				return true;
			}
			return false;
		}

		public bool OptionalSymbol(string test)
		{
			if (this.IsValid)
			{
				// Accepts either classification, so a "," or ":" matches whether the tokenizer
				// marked it as Symbol or as Operator.
				if (this.NextTokenIs(Token.TokenType.Symbol) || this.NextTokenIs(Token.TokenType.Operator))
				{
					if (this.m_CurrToken.m_TextValue == test)
					{
						this.IncToken();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// skips to next token
		/// </summary>
		public void SkipToken()
		{
			IncToken();
		}

		/// <summary>
		/// Passing strict as false lets a caller probe without recording an error. The scope,
		/// bracket and array helpers below follow the same rule and match by text alone.
		/// </summary>
		public bool EndStatement(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(Token.TokenType.EndStatement))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected end statement");
				}
			}
			return false;
		}

		public bool OpenScope(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs("{"))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected open scope");
				}
			}
			return false;
		}

		public bool CloseScope(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs("}"))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected close scope");
				}
			}
			return false;
		}

		public bool OpenBracket(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs("("))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected open bracket");
				}
			}
			return false;
		}

		public bool CloseBracket(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs(")"))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected close bracket");
				}
			}
			return false;
		}

		public bool OpenArray(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs("["))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected open array bracket");
				}
			}
			return false;
		}

		public bool CloseArray(bool strict = true)
		{
			if (this.IsValid)
			{
				if (this.NextTokenIs("]"))
				{
					this.IncToken();
					return true;
				}
				else if (strict)
				{
					this.AddError("Syntax : expected close array bracket");
				}
			}
			return false;
		}

		public bool Keyword(string test)
		{
			if (this.IsValid)
			{	
				if( this.NextTokenIs(Token.TokenType.Ident))
				{
					// Unlike OptionalKeyword, the token is consumed even when its text differs.
					// After a failed Keyword the cursor has already moved past the unexpected
					// identifier.
					bool res = (this.m_CurrToken.m_TextValue == test);
					this.IncToken();
					if (res==true)
					{
						return true;
					}
					else
					{
						this.AddError("Syntax : expected keyword : "+test);
					}
				}
				else
				{
					this.AddError("Syntax : expected keyword : "+test);
				}
			}
			return false;
		}

		public bool Symbol(string test)
		{
			if (this.IsValid)
			{
				// Only TokenType.Symbol is accepted here, so Colon and Comma fail on a token the
				// tokenizer marked as Operator, while OptionalColon accepts it.
				if (this.NextTokenIs(Token.TokenType.Symbol))
				{
					bool res = (this.m_CurrToken.m_TextValue == test);
					this.IncToken();
					if (res==true)
					{
						return true;
					}
					else
					{
						this.AddError("Syntax : expected symbol : "+ test);
					}
				}
				else
				{
					this.AddError("Syntax : expected symbol : "+ test);
				}
			}
			return false;
		}
		
		/// <summary>
		/// NextTokenIs already checks IsValid, so after an error or at the end of the input this
		/// returns false and ident is empty.
		/// </summary>
		public bool CheckAndConsumeIdent(out string ident)
		{
			if(NextTokenIs(Token.TokenType.Ident))
			{
				ident = Identifier();
				return true;
			}
			ident = string.Empty;
			return false;
		}

		public bool CheckAndConsumeIdent()
		{
			if(NextTokenIs(Token.TokenType.Ident))
			{
				IncToken();
				return true;
			}
			return false;
		}

		public bool OptionalColon()
		{
			return this.OptionalSymbol(":");
		}

		public void Colon()
		{
			Symbol(":");
		}

		public void Comma()
		{
			this.Symbol(",");
		}

		/// <summary>
		/// Reads the optional form "name : value" with an optional trailing comma. For example, the
		/// tokens speed : 3 , set value to 3. When the keyword is absent, value is left unchanged.
		/// </summary>
		public void IntParam(string name, ref int value)
		{
			if (this.OptionalKeyword(name))
			{
				this.Symbol(":");
				// HasNoErrors also counts errors recorded before this call, so any earlier error
				// stops the value from being read.
				if (this.HasNoErrors)
				{
					value = this.Int();
					this.OptionalSymbol(",");
				}
			}
		}

		public void FloatParam(string name, ref float value)
		{
			if (this.OptionalKeyword(name))
			{
				this.Symbol(":");
				if (this.HasNoErrors)
				{
					value = this.Float();
					this.OptionalSymbol(",");
				}
			}
		}

		public void StringParam(string name, ref string value)
		{
			if (this.OptionalKeyword(name))
			{
				this.Symbol(":");
				if (this.HasNoErrors)
				{
					value = this.String();
					this.OptionalSymbol(",");
				}
			}
		}

		/// <summary>
		/// Each reader call must consume at least one token or record an error. Otherwise the loop
		/// repeats on the same token forever.
		/// </summary>
		public void ArrayParam(string name, TokenReaderDelegate reader)
		{
			if (this.OptionalKeyword(name))
			{
				this.Symbol(":");
				this.OpenArray();
				while (!this.CloseArray(false) && this.HasNoErrors)
				{
					// Input that ends before the closing "]" gets a specific error here. Without
					// this check the loop would simply stop, because CloseArray(false) returns
					// false without recording one.
					if (!this.IsValid)
					{
						this.AddError("Syntax : expected close array bracket");
						break;
					}
					reader(this);
				}
				this.OptionalSymbol(",");
			}
		}

		public void ObjectParam(string name, TokenReaderDelegate reader)
		{
			if (this.OptionalKeyword(name))
			{
				this.Symbol(":");
				this.OpenScope();
				while (!this.CloseScope(false) && this.HasNoErrors)
				{
					if (!this.IsValid)
					{
						this.AddError("Syntax : expected close scope");
						break;
					}
					reader(this);
				}
				this.OptionalSymbol(",");
			}
		}

		public void PrintErrors()
		{
			foreach(string str in m_Errors)
			{
			}
		}

		/// <summary>
		/// Appends to target without clearing it or m_Errors, so repeated calls add duplicates.
		/// </summary>
		public void GetErrors(List<string> target)
		{
			foreach(string str in m_Errors)
			{
				target.Add(str);
			}
		}
	}
}
