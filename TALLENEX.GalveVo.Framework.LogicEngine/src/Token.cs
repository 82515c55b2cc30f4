/*
 * Registers every token kind with its source text and its C# translation in a static table, filled
 * once by the static constructor. Get looks a token up by kind, and Scanner builds its separator
 * list through Get. Scanner also walks AllTokens and compares each upper-cased word with Text. The
 * translations map rule syntax to C# fragments: IF "if (", THEN ") { ", ELSE " } else { " and
 * ENDIF " }". So IF a = b THEN x ENDIF translates token by token to an if block with a == b as its
 * condition.
 */
using System;
using System.Collections.Generic;
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class Token
    {
        public EToken Type { get { return type; } }
        public string Text { get { return text; } }
        public string CSharpTranslation { get { return cSharpTranslation; } }
        private EToken type;
        private string text;
        private string cSharpTranslation;
        
        
        /// <summary>
        /// Static field initialisers run before the static constructor body, so both dictionaries
        /// exist before AddToken fills them.
        /// </summary>
        private static Dictionary<EToken, Token> ByType = new Dictionary<EToken, Token>();
        private static Dictionary<string, Token> ByText = new Dictionary<string, Token>();
        /// <summary>
        /// Throws KeyNotFoundException for a kind that was never registered, which here means NONE
        /// and SCREWED.
        /// </summary>
        public static Token Get(EToken type)
        {
            return ByType[type];
        }
        private Token(EToken type, string text,string csText)
        {
            this.type = type;
            this.text = text;
            this.cSharpTranslation = csText;
        }
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so every kind and every text may be registered
        /// only once; a second token with the same text stops the type from initialising.
        /// </summary>
        private static void AddToken(EToken type, string text,string csText)
        {
            Token t = new Token(type, text,csText);
            ByType.Add(t.Type, t);
            ByText.Add(t.Text, t);
            
        }
        
        static Token()
        {
            // The lower-case "text" never equals an upper-cased word, so TEXT is reached only
            // through Scanner's fallback. Keyword texts must stay upper case for Scanner's
            // matching to find them.
            AddToken(EToken.TEXT, "text","");
            AddToken(EToken.EQUAL, "=","==");
            AddToken(EToken.GREATERTHAN, ">",">");
            AddToken(EToken.LESSTHAN, "<","<");
            AddToken(EToken.IF, "IF","if (");
            AddToken(EToken.THEN, "THEN",") { ");
            AddToken(EToken.ELSE, "ELSE"," } else { ");
            AddToken(EToken.ENDIF, "ENDIF"," }");
            AddToken(EToken.OPENPAREN, "(", "(");
            AddToken(EToken.CLOSEPAREN, ")", ")");
            AddToken(EToken.OPENBRACE, "{", "{");
            AddToken(EToken.CLOSEBRACE, "}", "}");
            AddToken(EToken.COMMA, ",", ",");
            AddToken(EToken.AND, "AND", "&&");
            AddToken(EToken.OR, "OR", "||");
            AddToken(EToken.DOT, ".", ".");
            AddToken(EToken.RULE, "RULE","");
            AddToken(EToken.PLUS, "+", "+");
            AddToken(EToken.MINUS, "-", "-");
            AddToken(EToken.TIMES, "*", "*");
            AddToken(EToken.DIVIDE, "/", "/");
            AddToken(EToken.SEMICOLON, ";",";");
            AddToken(EToken.DOUBLEQUOTE, "\"","\"");
            AddToken(EToken.AT, "@", "@");
            AddToken(EToken.UNDERSCORE, "_", "_");
            // QUOTEDTEXT, NUMBER and ATTRIBUTE are produced by Scanner's dedicated quote, digit
            // and bracket paths before any text lookup, so their texts here do not drive
            // GetNextToken.
            AddToken(EToken.QUOTEDTEXT, "", "\"");
            AddToken(EToken.SET, "SET", "");
            AddToken(EToken.OPENBRACKET, "[", "");
            AddToken(EToken.CLOSEBRACKET, "]", "");
            AddToken(EToken.LIST, "LIST", "");
            AddToken(EToken.IS, "IS", "IS");
            AddToken(EToken.IN, "IN", "IN");
            AddToken(EToken.NUMBER, "9", "9");
            AddToken(EToken.ATTRIBUTE, "[]", "[]");
            AddToken(EToken.DECLARE, "DECLARE", "");
            
        }
        /// <summary>
        /// Returns the live value collection of ByType, with one entry per registered kind.
        /// </summary>
        public static ICollection<Token> AllTokens 
        {
            get{ return ByType.Values; }
        }
    }
}
