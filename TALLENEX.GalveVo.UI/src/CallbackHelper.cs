/*
 * Parses callback argument strings into key/value dictionaries. With the default '|' and '~'
 * separators, "a~1|b~2|c" becomes a=1, b=2, c=c.
 */
using System;
using System.Collections.Generic;

namespace TALLENEX.GalveVo.UI
{
    public static class CallbackHelper
    {
     public static Dictionary<string, string> GetParameters(string parameterString, string argumentSeparator, string valueSeparator) 
     { 
      Dictionary<string, string> arguments = new Dictionary<string, string>(); 
      string[] pairs = parameterString.Split(new string[] { argumentSeparator }, StringSplitOptions.RemoveEmptyEntries); 
      foreach (string item in pairs) 
      { 
       string[] temp = item.Split(new string[] { valueSeparator }, StringSplitOptions.None); 
       // A pair with two or more value separators is rejected and empty pairs are skipped. A
       // repeated key makes Dictionary.Add throw.
       if (temp.Length > 2) 
        throw new ArgumentException("Invalid Callback argument key-value pair", item); 
       arguments.Add(temp[0], temp.Length == 1 ? temp[0] : temp[1]); 
      } 
      return arguments; 
     }
     public static Dictionary<string, string> GetParameters(string parameterString) { return GetParameters(parameterString, "|", "~"); } 

    }
}
