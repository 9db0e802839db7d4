/*
 * Token describes one lexical unit produced from script text. It carries its category (TokenType),
 * a declared value type, an operator code, literal payloads and the source line, and it links into
 * a doubly linked token list through its DListNode base. TokenReader walks such a list and chooses
 * which payload field to read from TokenType and m_Opcode.
 */
using System;
using UnityEngine;

namespace Discord
{
	/// <summary>
	/// a node in the list of tokens
	/// </summary>
	[Serializable]
	public class Token: DListNode<Token>
	{
		/// <summary>
		/// various classes of token
		/// </summary>
		public enum TokenType
		{	/// <summary>
			/// uninitialised
			/// </summary>
			None = 0,	
			/// <summary>
			/// ';' or '\n'
			/// is a pre-eval'd operator
			/// </summary>
			EndStatement,		
			/// <summary>
			/// an operator
			/// otherwise unclassified
			/// </summary>
			Operator,			
			/// <summary>
			/// of string type
			/// </summary>
			String,				
			/// <summary>
			/// a function or stream name etc
			/// </summary>
			Ident,				
			/// <summary>
			/// an int
			/// </summary>
			Int,				
			/// <summary>
			/// floating point val
			/// </summary>
			Float,				
			/// <summary>
			/// true or false
			/// </summary>
			Bool,				
			/// <summary>
			/// unrecognised char
			/// treated as operator for all effective purposes
			/// </summary>
			Symbol,
		};

		/// <summary>
		/// variable type - used at run-time
		/// to tell us the expected type
		/// returned by a stream or action
		/// </summary>
		public enum ValueType
		{
			/// <summary>
			/// undeclared
			/// </summary>
			Empty = 0,
			/// <summary>
			/// declared string
			/// </summary>
			String,
			/// <summary>
			/// declared bool
			/// </summary>
			Bool,
			/// <summary>
			/// declared int
			/// </summary>
			Int,
			/// <summary>
			/// declared float
			/// </summary>
			Float,
			/// <summary>
			/// declared type created by
			/// action blocks etc
			/// </summary>
			Void,			
		};

		/// <summary>
		/// Values are numbered in declaration order from zero. Inserting or reordering a member
		/// renumbers every later member, which changes any opcode stored or compared as a number.
		/// </summary>
		public enum OpCode
		{
			/// <summary>
			/// denotes a keyword or symbol
			/// </summary>
			OP_NONE = 0,		
			/// <summary>
            /// increment operator (++)
			/// </summary>
            OP_INC,	
			/// <summary>
            /// decrement operator (--)
			/// </summary>
            OP_DEC,	
			/// <summary>
            /// multiple operator (*)
			/// </summary>
			OP_MUL,			
			/// <summary>
            /// divide operator (/)
			/// </summary>
			OP_DIV,			
			/// <summary>
            /// additive operator (+)
			/// </summary>
            OP_ADD,	
			/// <summary>
            /// subtractive operator (-)
			/// </summary>
            OP_SUB,
			/// <summary>
            /// not operator (~)
			/// </summary>
            OP_NOT,	
			/// <summary>
			/// exponentiation
			/// </summary>
			OP_EXP,	
			/// <summary>
			/// modolus operator (%)
			/// </summary>
			OP_MOD,
			/// <summary>
			/// axis inverse operator
			/// </summary>
			OP_COMPLIMENT,
			OP_COLON,		//!< colon symbol	
			OP_PASCAL_ASSIGN, //!< pascal-case-assignment :=
			OP_MUL_ASSIGN,	//!< *= operator assignment
			OP_DIV_ASSIGN,	//!< /= operator assigment
			OP_ADD_ASSIGN,	//!< += operator assigment
			OP_SUB_ASSIGN,	//!< -= op assignment
			OP_NOT_ASSIGN,	//!< ^= op assignment
			OP_EXP_ASSIGN,	//!< **= must ^^= for xlat'n
			OP_MOD_ASSIGN,	//!< mod-assign
			OP_AND_ASSIGN,	//!< &= op assignment
			OP_OR_ASSIGN,	//!< |= op assignment
			OP_APPEND_ASSIGN, //!< ~= op assignment - concatenates streams and strings
			OP_LSHIFT_ASSIGN, //!< <<=
			OP_RSHIFT_ASSIGN, //!< >>= 
			OP_LESS,		//!< < 
			OP_GREAT,		//!< > 
			OP_LEQ,			//!< <= 
			OP_GEQ,			//!< >= 
			OP_EQU,			//!< = 
			OP_NEQ,			//!< != 
			OP_AND,			//!< && 
			OP_OR,			//!< || 
			OP_BITWISE_AND,	//!< & 
			OP_BITWISE_OR,	//!< | 
			OP_EOR,			//!< exclusive or
			OP_SHIFTLEFT,	//!< << 
			OP_SHIFTRIGHT,	//!< >> 
			OP_ASSIGN,		//!< = assign 
			OP_OPEN_A_SCOPE,	//!< (  arg scope 
			OP_CLOSE_A_SCOPE,//!< )  
			OP_OPEN_M_SCOPE,	//!< [  access scope - operand could be reversed
			OP_CLOSE_M_SCOPE,//!< ]  
			OP_OPEN_S_SCOPE,	//!< {  statement scope 
			OP_CLOSE_S_SCOPE,//!< }  
			OP_DATASCOPE,	//!< .  scopes a data value on a struct or class
			OP_POINTERSCOPE, //!< -> scopes a pointer value (auto deref) 
			OP_COMMA,		//!< , comma
			OP_UNARY_NEGATIVE, //!< -1 * x
			OP_UNARY_POSITIVE, //!< 1 * x no effect
			OP_PREFIX_INC,	//!< x+1; after
			OP_PREFIX_DEC,	//!< x-1; after
			OP_QUESTION,
		}

		/// <summary>
		/// The original source text of the token. OptionalKeyword, OptionalSymbol and the scope and
		/// bracket checks in TokenReader match against this field, not against the opcode.
		/// </summary>
		public string m_TextValue;
		/// <summary>
		/// Only one payload is meaningful for a given TokenType. TokenReader.Float reads
		/// m_FloatValue for Int tokens as well, so an Int token's float field is what that call
		/// returns.
		/// </summary>
		public int m_IntValue;
		public float m_FloatValue;
		public bool m_BoolValue;
		public TokenType m_TokenType;
		public ValueType m_ValueType;
		/// <summary>
		/// OP_NONE marks a token that is not a classified operator. ToString uses it to choose
		/// between printing the type and text or printing the opcode name.
		/// </summary>
		public OpCode m_Opcode;
		/// <summary>
		/// AddError prefixes messages with this line, and SameLine and NextTokenLine report it.
		/// </summary>
		public int m_Line;	// for error reporting sake...

		
		/// <summary>
		/// With no initialisation, every field holds its default: TokenType.None, ValueType.Empty,
		/// OpCode.OP_NONE, zero numbers, false, and a null m_TextValue.
		/// </summary>
		public Token()
		{
		}
				
		/// <summary>
		/// debug to string
		/// </summary>
		public override string ToString()
		{
			if( m_Opcode==OpCode.OP_NONE)
			{
				// Padding to 15 columns lines up the text column in dumps. For example, an Ident
				// token "foo" prints as "Ident" plus ten spaces, then " : foo".
				string text = m_TokenType.ToString().PadRight(15);
				return text +" : "+ m_TextValue;
			}
			else
			{
				// Operators print only their opcode name, for example "OP_ADD_ASSIGN". Their
				// source text is not shown.
				return m_Opcode.ToString();
			}
		}
	};
}
