/*
 * Pairs a parameter token with an optional replacement value and derives the token's inner text.
 */
using System;

namespace Tordadex.Sft.ActionsPool.Classes
{
    public class ReplaceParametersClass
    {
        public ReplaceParametersClass() { }
        public ReplaceParametersClass(string parameter) { Parameter = parameter; }
        public ReplaceParametersClass(string parameter, string value) { Parameter = parameter; ParameterValue = value; }
        public string Parameter { get; set; }
        public string ParameterText
        {
            // Takes the text after the first '|' (the whole string if none) and trims trailing
            // '%', so "X|NAME%" gives "NAME"; a null Parameter throws.
            get { return Parameter.Substring(Parameter.IndexOf("|") + 1).TrimEnd("%".ToCharArray()); }
        }
        public string ParameterValue { get; set; }
    }
}
