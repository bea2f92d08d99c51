/*
 * Lists config JSON lexer token kinds: value, compositional and separator tokens, plus Null.
 * Members before Null take implicit values 0 through 10, and Null is pinned to 14.
 */
using System;

namespace NorveRel.Config.ConfigJsonParser {
    public enum ConfigJsonToken {
        Unknown,

        // Value tokens
        String,
        Double,
        Int,
        Boolean,

        // Compositional Tokens 
        ObjectStart,
        ObjectEnd,
        ListStart,        
        ListEnd,

        // Separator Tokens
        Seperator,
        ValueSeperator,

        // Miscellaneous Tokens
        Null = 14,
        
    }
}
