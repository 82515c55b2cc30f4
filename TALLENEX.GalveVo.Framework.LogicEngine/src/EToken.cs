/*
 * Lists the token kinds the scanner reports. Token registers text for all of them except NONE and
 * SCREWED, so Token.Get throws for those two.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public enum EToken
    {
        DECLARE,
        ATTRIBUTE,
        /// <summary>
        /// GetNextToken returns NONE once the source is empty or holds only whitespace.
        /// </summary>
        NONE,
        /// <summary>
        /// A word that matches no registered token text is reported as TEXT.
        /// </summary>
        TEXT,
        EQUAL,
        GREATERTHAN,
        LESSTHAN,
        IF,
        THEN,
        ELSE,
        ENDIF,
        AND,
        OR,
        OPENPAREN,
        CLOSEPAREN,
        COMMA,
        DOT,
        RULE,
        PLUS,
        MINUS,
        TIMES,
        DIVIDE,
        OPENBRACE,
        CLOSEBRACE,
        SEMICOLON,
        DOUBLEQUOTE,
        QUOTEDTEXT,
        AT,
        UNDERSCORE,
        SET,
        OPENBRACKET,
        CLOSEBRACKET,
        LIST,
        IS,
        IN,
        NUMBER,
        SCREWED
    }
}
