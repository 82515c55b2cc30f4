/*
 * Splits rule source text into tokens, consuming it from the front of remainingSource.
 * GetNextToken skips whitespace and then picks a scan path by the first character: '[' yields an
 * ATTRIBUTE, '"' yields QUOTEDTEXT, a digit yields NUMBER, and anything else yields a word. A word
 * is looked up case-insensitively against Token's registered texts and falls back to TEXT. After
 * each call, TokenText and LastToken describe the token just read. LookAhead classifies the next
 * word without consuming it, apart from dropping leading whitespace.
 */
using System;
using System.Collections.Generic;
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public class Scanner
    {
        private const string QUOTE = "\"";
        private const string DOT = ".";
        private const string OPENBRACKET = "[";
        private const string CLOSEBRACKET = "]";
        /// <summary>
        /// Holds the unconsumed tail of the input, while source keeps the whole input. Each
        /// GetNextToken cuts the leading whitespace and the token's characters from its front.
        /// </summary>
        public string remainingSource { get; private set; }
        private string source;
        /// <summary>
        /// Set by every scan path, but not cleared when NONE is returned, so after NONE it still
        /// holds the previous token's text.
        /// </summary>
        private string tokenText;
        private EToken token;
        /// <summary>
        /// Each entry is one character. It ends the word before it, and when it is the first
        /// character it becomes a one-character token on its own.
        /// </summary>
        private List<string> tokenSeperators = new List<string>() { Token.Get(EToken.EQUAL).Text, 
                                                            Token.Get(EToken.GREATERTHAN).Text, 
                                                            Token.Get(EToken.LESSTHAN).Text, 
                                                            Token.Get(EToken.OPENPAREN).Text, 
                                                            Token.Get(EToken.OPENBRACE).Text,
                                                            Token.Get(EToken.CLOSEBRACE).Text,
                                                            Token.Get(EToken.OPENBRACKET).Text,
                                                            Token.Get(EToken.CLOSEBRACKET).Text,
                                                            Token.Get(EToken.CLOSEPAREN).Text, 
                                                            Token.Get(EToken.COMMA).Text,
                                                            Token.Get(EToken.DOT).Text,
                                                            Token.Get(EToken.SEMICOLON).Text,
                                                            Token.Get(EToken.PLUS).Text,
                                                            Token.Get(EToken.MINUS).Text,
                                                            Token.Get(EToken.TIMES).Text,
                                                            Token.Get(EToken.DIVIDE).Text,
                                                            Token.Get(EToken.DOUBLEQUOTE).Text
        };
        private List<string> leftSideTokens = new List<string>() { Token.Get(EToken.AT).Text, Token.Get(EToken.UNDERSCORE).Text };
        private string whiteSpaceCharacters= " \r\n\t";
        private List<string> validNumberCharacters = new List<string>() { "0","1","2","3","4","5","6","7","8","9","."};
        private List<string> validDigitCharacters = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        public Scanner(string source)
        {
            this.source = source;
            this.remainingSource = source;
        }
        public string TokenText
        {
            get
            {
                return tokenText;
            }
        }
        public EToken LastToken
        {
            get
            {
                return token;
            }
        }
        public EToken GetNextToken()
        {
            // An empty or null source always gives NONE, before remainingSource is touched.
            if (String.IsNullOrEmpty(source))
            {
                token = EToken.NONE;
                return EToken.NONE;
            }
            SkipPastWhiteSpace();
            if (String.IsNullOrEmpty(remainingSource))
            {
                token = EToken.NONE;
                return EToken.NONE;
            }
            token = FindNextToken();
            return token;
            
        }
        /// <summary>
        /// This getter mutates state, because it strips leading whitespace from remainingSource. It
        /// uses only the word scan, so a leading quote reads as DOUBLEQUOTE and a bracket as
        /// OPENBRACKET, where GetNextToken would return QUOTEDTEXT or ATTRIBUTE.
        /// </summary>
        public EToken LookAhead
        {
            get
            {
                SkipPastWhiteSpace();
                return LookAheadAtNextToken();
            }
        }
       
        /// <summary>
        /// Counts the leading whitespace characters and cuts them all with a single Substring.
        /// </summary>
        protected void SkipPastWhiteSpace()
        {
            int count = 0;
            for (int i = 0; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                if (IsWhiteSpace(character))
                {
                    count++;
                }
                else { break; }

            }
            if (count > 0) { remainingSource = remainingSource.Substring(count); }

           
        }
        protected bool IsWhiteSpace(string character)
        {
            return whiteSpaceCharacters.Contains(character);
        }
        /// <summary>
        /// The order of the checks matters: brackets, quotes and digits must be tested before the
        /// word scan, which would otherwise split them at separators or treat "12" as TEXT.
        /// </summary>
        protected EToken FindNextToken() 
        {
            if (IsOpenBracket(remainingSource.Substring(0, 1)))
            {
                return GetAttributeToken();
            }
            if (IsQuote(remainingSource.Substring(0, 1)))
            {
                return GetQuoteToken();
            }
            if (IsNumber(remainingSource.Substring(0, 1)))
            {
                return GetNumberToken();
            }
            // pos starts at 1 so that a separator in first position is still consumed as a
            // one-character token. For "a,b" the word is "a"; the next call scans "," alone and
            // gets COMMA.
            int pos = 1;
            for (int i = 0; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                string leftSide = remainingSource.Substring(0,i);
                if (IsEndOfToken(character,leftSide))
                {
                    break;
                }
                else
                {
                    pos = i + 1;
                }
            }
            tokenText = remainingSource.Substring(0, pos);
            remainingSource = remainingSource.Substring(pos);
            return GetToken();
            
        }
        protected bool IsOpenBracket(string character)
        {
            return (character == OPENBRACKET);
        }
        protected bool IsCloseBracket(string character)
        {
            return (character == CLOSEBRACKET);
        }
        protected bool IsQuote(string character)
        {
            return (character == QUOTE);
        }
        /// <summary>
        /// The token text excludes both brackets. For "[Age] &gt; 3", closepos is 4, TokenText
        /// becomes "Age" and " &gt; 3" remains. "[]" gives an empty TokenText.
        /// </summary>
        protected EToken GetAttributeToken()
        {
            int closepos = FindNextCloseBracket(1);
            tokenText = remainingSource.Substring(1, closepos - 1);
            remainingSource = remainingSource.Substring(closepos + 1);
            return EToken.ATTRIBUTE;
        }
        /// <summary>
        /// Returns the index of the first ']' at or after startpos, with no nesting. If there is
        /// none, it throws InterpretationException.
        /// </summary>
        protected int FindNextCloseBracket(int startpos)
        {
            for (int i = startpos; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                if (character == CLOSEBRACKET)
                {
                    return i;
                }
                
            }
            throw new InterpretationException("A closing ] was expected but now found.");  
        }
        /// <summary>
        /// Strips the outer quotes and turns each doubled quote into one.
        /// </summary>
        protected EToken GetQuoteToken()
        {
            int closepos = FindClosingQuote(1);
            this.tokenText = RemoveDoubleDoubleQuotes(remainingSource.Substring(1, closepos - 1));
            remainingSource = remainingSource.Substring(closepos + 1);
            return EToken.QUOTEDTEXT;
        }
        /// <summary>
        /// A quote followed by another quote is an escaped quote and is skipped. For `"a""b" x`,
        /// the quotes at 2 and 3 are skipped and 5 is returned, so TokenText is `a"b` and " x"
        /// remains. A quote in the last position always closes.
        /// </summary>
        protected int FindClosingQuote(int startpos)
        {
            for (int i = startpos; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                if (character == QUOTE)
                {
                    if (i < remainingSource.Length - 1)
                    {
                        string nextchar = remainingSource.Substring(i + 1, 1);
                        if (nextchar == QUOTE)
                        {
                            i++;
                        }
                        else 
                        {
                            return i;
                        }
                    }
                    else
                    {
                        return i;
                    }
                }
            }
            throw new InterpretationException("A closing \" was expected but now found.");    
        }
        protected string RemoveDoubleDoubleQuotes(string raw)
        {
            return raw.Replace("\"\"", "\"");
        }
        /// <summary>
        /// Accepts digits, optionally followed by a dot and at least one digit. "12.50+x" gives
        /// "12.50" and leaves "+x". "12.x" and a trailing "12." throw InterpretationException. A
        /// sign is not part of the number, so "-5" scans as MINUS then NUMBER.
        /// </summary>
        protected EToken GetNumberToken()
        {
            int lastpos = FindLastDigit(0);
            string ret = remainingSource.Substring(0, lastpos + 1);
            if (remainingSource.Length > (lastpos + 1))
            {
                if (remainingSource.Substring(lastpos + 1, 1) == DOT)
                {
                    ret = ret = remainingSource.Substring(0, lastpos + 2);
                    //look for next digit
                    if (remainingSource.Length > (lastpos + 2) && IsDigitCharacter(remainingSource.Substring(lastpos + 2, 1)))
                    {
                        lastpos = FindLastDigit(lastpos + 2);
                        ret = remainingSource.Substring(0, lastpos + 1);
                    }
                    else
                    {
                        throw new InterpretationException("Number was expected in the format 999[.999]");
                    }
                }
            }
            remainingSource = remainingSource.Substring(lastpos + 1);
            tokenText = ret;
            return EToken.NUMBER;
        }
        
        /// <summary>
        /// Returns the index of the last digit in the run starting at startpos. If startpos itself
        /// is not a digit, startpos is still returned, so callers only pass positions known to hold
        /// a digit.
        /// </summary>
        protected int FindLastDigit(int startpos)
        {
            int pos = startpos;
            for (int i = startpos; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                if (IsDigitCharacter(character))
                {
                    pos = i;
                }
                else { break; }
            }
            return pos;
        }
        protected bool IsNumber(string character)
        {
            return IsDigitCharacter(character);
           
        }
        protected bool IsNumberCharacter(string character)
        {
            return validNumberCharacters.Contains(character);
        }
        protected bool IsDigitCharacter(string character)
        {
            return validDigitCharacters.Contains(character);

        }    
        /// <summary>
        /// Uses the same word-boundary loop as FindNextToken but copies the text into a local,
        /// leaving tokenText and remainingSource unchanged.
        /// </summary>
        protected EToken LookAheadAtNextToken() 
        {
            if (String.IsNullOrEmpty(remainingSource))
            {
                return EToken.NONE;
            }
            int pos = 1; 
            for (int i = 0; i < remainingSource.Length; i++)
            {
                string character = remainingSource.Substring(i, 1);
                string leftSide = remainingSource.Substring(0, i);
                if (IsEndOfToken(character,leftSide))
                {
                    break;
                }
                else
                {
                    pos = i + 1;
                    
                }
            }
            string tokenText = remainingSource.Substring(0, pos);
            return GetToken(tokenText);
        }
        protected bool IsEndOfToken(string character, string leftSide)
        {
            return (IsWhiteSpace(character) || IsTokenSeperator(character) || IsLeftSideToken(leftSide));
        }
        protected bool IsTokenSeperator(string character)
        {
            return tokenSeperators.Contains(character); 
        }
        protected bool IsLeftSideToken(string character)
        {
            return leftSideTokens.Contains(character);
        }
        /// <summary>
        /// Upper-cases the word before comparing, so "and", "And" and "AND" all give AND.
        /// Registered texts are unique, so dictionary order cannot change the result.
        /// </summary>
        protected EToken GetToken()
        {
            foreach (Token t in Token.AllTokens)
            {
                if (tokenText.ToUpper() == t.Text)
                {
                    return t.Type;
                }
            }
            return EToken.TEXT;
        }
        /// <summary>
        /// Applies the same case-insensitive match to text supplied by the caller rather than to
        /// the current token.
        /// </summary>
        protected static EToken GetToken(string tokenText)
        {
            foreach (Token t in Token.AllTokens)
            {
                if (tokenText.ToUpper() == t.Text)
                {
                    return t.Type;
                }
            }
            return EToken.TEXT;
        }
    }
}
