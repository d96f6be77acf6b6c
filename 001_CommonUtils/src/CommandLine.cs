using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
/*
 * Commandline Parser
 */
namespace CommonUtils
{
    /// <summary>
    /// Parses switches written as -key, --key or /key, with an optional value after "=" or ":" or
    /// in the next argument. Each key maps to every value given for it, in order.
    /// </summary>
    public class CommandLine
    {
        private Dictionary<string, List<string>> _parameter;

        // get args[] and split those into one of key and a lot of value
        public CommandLine(string[] Args)
        {
            _parameter = new Dictionary<string, List<string>>();
            // temporary for storing key and value
            Regex RxSplitter = new Regex(@"^-{1,2}|^/|=|:",
                              RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Regex RxTrimer = new Regex(@"^['""]?(.*?)['""]?$",
                              RegexOptions.IgnoreCase | RegexOptions.Compiled);
            String key = null;
            String[] tempArray;
            foreach (String str in Args)
            {
                // Splitting at most three ways keeps any further "=" or ":" inside the value. For
                // example, "/out:c:\x" gives key "out" and value "c:\x".
                tempArray = RxSplitter.Split(str, 3);
                // An argument that starts with no "-", "--" or "/" is a value, kept whole even
                // when it holds "=" or ":", as "c:\x" does.
                if (tempArray[0].Length > 0)
                {
                    tempArray = new String[] { str };
                }
                switch (tempArray.Length)
                {
                    // not include any parameter since key isn't detected.
                    case 1:
                        // A bare argument with no pending key is dropped.
                        if (key == null)
                        {
                            continue;
                        }
                        tempArray[0] = RxTrimer.Replace(tempArray[0], "$1");
                        InsertIntoDictionary(key, tempArray[0]);
                        key = null;
                        break;
                    // a key alone; its value may follow in the next argument
                    case 2:
                        // last key hasn't any value.
                        if (key != null)
                        {
                            // A key followed directly by another key is stored with the value
                            // "true".
                            InsertIntoDictionary(key, "true");
                        }
                        key = tempArray[1];
                        break;
                    // including key and value.
                    case 3:
                        // last key hasn't any value.
                        if (key != null)
                        {
                            InsertIntoDictionary(key, "true");
                        }
                        key = tempArray[1];
                        tempArray[2] = RxTrimer.Replace(tempArray[2], "$1");
                        InsertIntoDictionary(key, tempArray[2]);
                        key = null;
                        break;
                }
            }
            // A key at the end of the arguments also gets the value "true".
            if (key != null)
            {
                InsertIntoDictionary(key, "true");
            }
        }

        private void InsertIntoDictionary(string param, string value)
        {
            if (!_parameter.ContainsKey(param))
            {
                _parameter.Add(param, new List<string>());
            }
            _parameter[param].Add(value);
        }

        public List<string> this[string param]
        {
            // Throws KeyNotFoundException for an unknown key, so callers check HasParemeter first.
            // Keys are matched case-sensitively.
            get { return (_parameter[param]); }
        }

        public bool HasParemeter(string param)
        {
            return _parameter.ContainsKey(param);
        }
    }
}
