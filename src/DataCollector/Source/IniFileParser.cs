/*
 * Reads an INI-style text file line by line and reports each key/value pair through the
 * OnKeyValuePair event, tagged with the most recent section name. Callers subscribe to the event,
 * may change the five marker strings, and then call ParseFile. The parser keeps no results of its
 * own. Blank lines and comment lines are skipped, any type prefix before the value-type separator
 * is removed, and a trailing comment is cut off the value.
 */
using System;
using System.IO;

namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    /// <summary>
    /// Summary description for IniFileParser.
    /// </summary>
    class IniFileParser
    {
        /// <summary>
        /// Raised once for each key/value line, in file order. The section argument is an empty
        /// string for keys that appear before any section header.
        /// </summary>
        public delegate void KeyValuePairEvent(string section, string key, string value);
        public event KeyValuePairEvent OnKeyValuePair;

        private string commentStart;
        public string CommentStart
        {
            get
            {
                return this.commentStart;
            }
            set
            {
                this.commentStart = value;
            }
        }
        private string keyValueSeparator;
        public string KeyValueSeparator
        {
            get
            {
                return this.keyValueSeparator;
            }
            set
            {
                this.keyValueSeparator = value;
            }
        }
        private string sectionStart;
        public string SectionStart
        {
            get
            {
                return this.sectionStart;
            }
            set
            {
                this.sectionStart = value;
            }
        }
        private string sectionEnd;
        public string SectionEnd
        {
            get
            {
                return this.sectionEnd;
            }
            set
            {
                this.sectionEnd = value;
            }
        }
        private string valueTypeSeparator;
        public string ValueTypeSeparator
        {
            get
            {
                return this.valueTypeSeparator;
            }
            set
            {
                this.valueTypeSeparator = value;
            }
        }
        /// <summary>
        /// Default markers: ';' starts a comment, '[' and ']' enclose a section name, '=' separates
        /// key from value, and ':' comes before the actual value.
        /// </summary>
        public IniFileParser()
        {
            this.commentStart = ";";
            this.sectionStart = "[";
            this.sectionEnd = "]";
            this.keyValueSeparator = "=";
            this.valueTypeSeparator = ":";
        }
        public void ParseFile(string fileName)
        {
            // With no subscriber every pair would be lost, so parsing is refused before the file
            // is opened.
            if (this.OnKeyValuePair == null)
            {
                throw new InvalidOperationException("No event listener registered");
            }

            StreamReader iniFile = new StreamReader(fileName);
            string section = "";
            while (!iniFile.EndOfStream)
            {
                string inputLine = iniFile.ReadLine().Trim();
                if (inputLine.Length == 0)
                {
                    continue;
                }
                if (this.commentStart.Length > 0 && inputLine.StartsWith(this.commentStart))
                {
                    continue;
                }
                // A header with no closing marker is ignored, and the previous section stays
                // current. Text after the closing marker is discarded, so "[ Bios ] x" sets the
                // section to "Bios".
                if (inputLine.StartsWith(this.sectionStart))
                {
                    int end = inputLine.IndexOf(this.sectionEnd);
                    if (end >= 0)
                    {
                        int start = this.sectionStart.Length;
                        section = inputLine.Substring(start, end - start).Trim();
                    }
                    continue;
                }
                // Lines that are not a comment or a header and contain no separator are skipped.
                // Only the first separator splits the line, so "A=b=c" gives key "A" and value
                // "b=c".
                int offset = inputLine.IndexOf(this.keyValueSeparator);
                if (offset >= 0)
                {
                    string key = inputLine.Substring(0, offset).Trim();
                    string value = inputLine.Substring(offset + this.keyValueSeparator.Length).Trim();
                    // Everything up to and including the first type separator is removed. For
                    // example, "Size = STRING: 512K" yields the value "512K".
                    if (this.valueTypeSeparator.Length > 0)
                    {
                        offset = value.IndexOf(this.valueTypeSeparator);
                        if (offset >= 0)
                        {
                            value = value.Substring(offset + this.valueTypeSeparator.Length).Trim();
                        }
                    }
                    if (this.commentStart.Length > 0)
                    {
                        offset = value.IndexOf(this.commentStart);
                        // The test is offset > 0, so a value that begins with the comment marker
                        // is kept whole. Only a marker after the first character cuts off the
                        // rest, so "512K ; note" becomes "512K".
                        if (offset > 0)
                        {
                            value = value.Substring(0, offset).Trim();
                        }
                    }
                    // Handlers run synchronously, so an exception thrown inside a handler stops
                    // parsing and propagates to the caller of ParseFile.
                    this.OnKeyValuePair(section, key, value);
                    continue;
                }
            }

            iniFile.Close();
        }
    }
}
