/*
 * Tokenizes free MPS one word at a time. At a line's first non-blank character it reads the rest
 * of the line ahead without consuming it and splits it into words. Each following call consumes
 * the next word and types it by the current section, its field number and the line's word count.
 * Runs of blanks go to the hidden channel, and a newline drops the line so the next word starts a
 * new one.
 */
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime;

namespace Optimization.Importer.MPS
{
    /// <summary>
    /// Lexer for <see cref="FreeMPSParser" />. Free MPS is read field by field: a word's token type
    /// depends on its section and its place on the line, so names such as N, UP or RHS stay names.
    /// Blanks and comment lines ('*' in the first column) go to the hidden channel.
    /// </summary>
    internal class FreeMPSLexer : Lexer
    {
        private static readonly Dictionary<string, int> Headers = new Dictionary<string, int>
        {
            { "NAME", FreeMPSParser.NAMEINDICATORCARD }, { "ROWS", FreeMPSParser.ROWINDICATORCARD },
            { "COLUMNS", FreeMPSParser.COLUMNINDICATORCARD }, { "RHS", FreeMPSParser.RHSINDICATORCARD },
            { "RANGES", FreeMPSParser.RANGESINDICATORCARD }, { "BOUNDS", FreeMPSParser.BOUNDSINDICATORCARD },
            { "SOS", FreeMPSParser.SOSINDICATORCARD }, { "ENDATA", FreeMPSParser.ENDATAINDICATORCARD }
        };

        private static readonly string[] SosTypes = { "S1", "S2", "S3" };

        /// <summary>
        /// Holds the header token type of the current section, kept across lines.
        /// </summary>
        private int _section;
        private List<string> _line;
        private int _field;

        public FreeMPSLexer(ICharStream input) : base(input)
        {
        }

        public override string GrammarFileName
        {
            get { return "FreeMPS.g"; }
        }

        public override void mTokens()
        {
            var c = input.LA(1);
            if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f')
            {
                while (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f')
                {
                    if (c == '\n')
                        _line = null;
                    input.Consume();
                    c = input.LA(1);
                }
                state.type = FreeMPSParser.WS;
                state.channel = TokenChannels.Hidden;
                return;
            }
            if (_line == null)
            {
                _line = Words();
                _field = 0;
            }
            // A '*' or '$' only starts a comment as a line's first word; the rest of the line is
            // consumed.
            if (_field == 0 && (c == '*' || c == '$'))
            {
                while (c != '\n' && c != CharStreamConstants.EndOfFile)
                {
                    input.Consume();
                    c = input.LA(1);
                }
                state.type = FreeMPSParser.LINE_COMMENT;
                state.channel = TokenChannels.Hidden;
                return;
            }
            // Blanks are consumed as their own tokens, so the input now stands at this word, and
            // consuming its length keeps input and field in step.
            var word = _line[_field];
            for (var i = 0; i < word.Length; i++)
                input.Consume();
            state.type = Classify(word, _field++);
        }

        /// <summary>
        /// The words of the line that starts here.
        /// </summary>
        private List<string> Words()
        {
            var line = new System.Text.StringBuilder();
            for (var i = 1; input.LA(i) != '\n' && input.LA(i) != CharStreamConstants.EndOfFile; i++)
                line.Append((char)input.LA(i));
            return line.ToString().Split(new[] { ' ', '\t', '\r', '\f' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private int Classify(string word, int field)
        {
            // A header counts only alone on its line, or as NAME followed by the model name, so in
            // 'RHS RHS wood 40' the first RHS is a name.
            if (field == 0 && Headers.ContainsKey(word) && (_line.Count == 1 || word == "NAME"))
                return _section = Headers[word];
            // A line holding 'MARKER' is typed by the marker rules in any section.
            if (_line.Contains("'MARKER'"))
            {
                if (word == "'MARKER'")
                    return FreeMPSParser.KEYWORDMARKER;
                if (word == "'INTORG'" || word == "'SOSORG'")
                    return FreeMPSParser.STARTMARKER;
                if (word == "'INTEND'" || word == "'SOSEND'")
                    return FreeMPSParser.ENDMARKER;
                // A four-word marker line opening with S1, S2 or S3 carries the set's type in its
                // first word.
                return field == 0 && _line.Count == 4 && SosTypes.Contains(word) ? FreeMPSParser.SOSTYPE : FreeMPSParser.IDENTIFIER;
            }
            switch (_section)
            {
                case FreeMPSParser.NAMEINDICATORCARD:
                    return word == "FREE" ? FreeMPSParser.KEYWORDFREE : FreeMPSParser.IDENTIFIER;
                case FreeMPSParser.ROWINDICATORCARD:
                    return field == 0 ? FreeMPSParser.ROWTYPE : FreeMPSParser.IDENTIFIER;
                case FreeMPSParser.BOUNDSINDICATORCARD:
                    // 'UP BND x 4' gives a bound key, two names and a number.
                    return field == 0 ? FreeMPSParser.BOUNDKEY : field == 3 ? FreeMPSParser.NUMERICALVALUE : FreeMPSParser.IDENTIFIER;
                case FreeMPSParser.SOSINDICATORCARD:
                    if (field == 0 && _line.Count == 2 && SosTypes.Contains(word))
                        return FreeMPSParser.SOSTYPE;
                    // A two-word line opening with S1, S2 or S3 starts a set; other lines read
                    // name and weight, so their second field is a number.
                    return field == 1 && !SosTypes.Contains(_line[0]) ? FreeMPSParser.NUMERICALVALUE : FreeMPSParser.IDENTIFIER;
                default:
                    // COLUMNS, RHS and RANGES lines pair names with values, so 'x wood 4 hours 2'
                    // has numbers in fields 2 and 4.
                    return field == 2 || field == 4 ? FreeMPSParser.NUMERICALVALUE : FreeMPSParser.IDENTIFIER;
            }
        }
    }
}
