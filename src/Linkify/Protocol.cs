namespace Linkify
{
    using System.Text.RegularExpressions;

    /// <summary>One link definition: the prefix that starts a link, how its parameter ends, and
    /// the utility that is started for it.</summary>
    public class Protocol
    {
        public enum Separator
        {
            SpecialChar,
            Default = SpecialChar,
            Space,
            LineRemainder,
            RegEx
        }

        public string prefix = "";
        public string exe = "";
        public string args = "";
        public string info = "";
        public string utilityUrl = "";
        public string regEx = "";
        public bool urlEscape;
        public bool confirmExecution;
        public bool expandEnvVars;
        public bool enabled = true;
        public Separator separator = Separator.Default;
        public RegexOptions regExOptions = RegexOptions.None;
    }
}
