/*
 * Reads the whole stream, blanks out each '\' comment up to the line end and splits the rest on
 * whitespace into tokens. The main loop walks the tokens with a shared position: a section keyword
 * changes the current section, and anything else is an optional label followed by one item parsed
 * by that section's rule. Variables are created on first mention and then changed in place by the
 * Bounds, General and Binary items. The model is cleared and filled only after the loop has seen
 * End, so a parsing error thrown earlier leaves it as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Optimization
{
    /// <summary>
    /// Fills a model from an LP file as LPExporter writes it: Minimize/Maximize with one objective,
    /// Subject To with constraints (also ranges: lower &lt;= expression &lt;= upper), Bounds, General or
    /// Integer, Binary, SOS and End; '\' starts a comment. Tokens must be set apart by blanks. Load
    /// replaces what the model held. Anything else is refused.
    /// </summary>
    public class LPReader
    {
        /// <summary>
        /// These are the relations a constraint or bound may use; '=&lt;' and '=&gt;' act as
        /// '&lt;=' and '&gt;=' because later code only looks for '&lt;' or '&gt;' in them.
        /// </summary>
        private static readonly string[] Relations = { "<=", ">=", "=", "<", ">", "=<", "=>" };

        private readonly Model _model;
        /// <summary>
        /// Holds every variable met so far by exact name; each name maps to one Variable object
        /// shared by all sections.
        /// </summary>
        private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();
        private List<string> _tokens;
        private int _position;

        public LPReader(Model model)
        {
            _model = model;
        }

        public void LoadLP(Stream stream)
        {
            // The problem name the exporter writes is a comment, so it is dropped here and the
            // loaded model gets no name.
            var text = Regex.Replace(new StreamReader(stream).ReadToEnd(), @"\\[^\n]*", " ");
            _tokens = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
            _position = 0;
            var objectives = new List<Objective>();
            var constraints = new List<Constraint>();
            var sosSets = new List<KeyValuePair<Dictionary<Variable, double>, SOSType>>();
            // Before the first keyword no section is set, so any token there hits the default case
            // and throws.
            var section = "";
            while (_position < _tokens.Count)
            {
                var keyword = Section();
                if (keyword != null)
                {
                    section = keyword;
                    continue;
                }
                // A token ending in one colon is a label, as in 'wood:'; 'S1::' ends in two and
                // stays the SOS type.
                var label = Peek.EndsWith(":") && !Peek.EndsWith("::") ? Next().TrimEnd(':') : null;
                switch (section)
                {
                    case "minimize":
                    case "maximize":
                        // An objective without a label is named obj; each labelled line in the
                        // section adds one more objective.
                        objectives.Add(new Objective(Expression(), label ?? "obj",
                            section == "maximize" ? ObjectiveSense.Maximize : ObjectiveSense.Minimize));
                        break;
                    case "subject to":
                        constraints.Add(Constraint(label));
                        break;
                    case "bounds":
                        Bound();
                        break;
                    case "general":
                        Variable(Next()).Type = VariableType.Integer;
                        break;
                    case "binary":
                        // Binary also sets the bounds to 0 and 1, over any read in Bounds.
                        var binary = Variable(Next());
                        binary.Type = VariableType.Integer;
                        binary.LowerBound = 0;
                        binary.UpperBound = 1;
                        break;
                    case "sos":
                        var set = new Dictionary<Variable, double>();
                        // For 'sos0: S1:: tables:1 chairs:2' the label is already taken and 'S1::'
                        // becomes S1 through Enum.Parse. Members are read until a keyword or the
                        // next label; each splits at its last colon into name and weight.
                        sosSets.Add(new KeyValuePair<Dictionary<Variable, double>, SOSType>(set, (SOSType)Enum.Parse(typeof(SOSType), Next().TrimEnd(':'))));
                        while (_position < _tokens.Count && Keyword() == null && !Peek.EndsWith(":"))
                        {
                            var member = Next();
                            var colon = member.LastIndexOf(':');
                            set.Add(Variable(member.Substring(0, colon)), Number(member.Substring(colon + 1)));
                        }
                        break;
                    default:
                        throw new InvalidDataException("Unexpected '" + Next() + "' in the LP file.");
                }
            }
            // A token after End would be read in the end section and throw, so End must close the
            // file.
            if (section != "end")
                throw new InvalidDataException("The LP file has no End.");

            _model.Clear();
            _model.AddVariables(_variables.Values);
            _model.AddObjectives(objectives);
            _model.AddConstraints(constraints);
            foreach (var sos in sosSets)
                _model.AddSOS(sos.Key, sos.Value);
        }

        private string Peek
        {
            get
            {
                if (_position >= _tokens.Count)
                    throw new InvalidDataException("The LP file ends too early.");
                return _tokens[_position];
            }
        }

        private string Next()
        {
            var token = Peek;
            _position++;
            return token;
        }

        /// <summary>
        /// Reads a section keyword, if one stands here, and gives its canonical name.
        /// </summary>
        private string Section()
        {
            var keyword = Keyword();
            if (keyword != null)
                _position += keyword == "subject to" && _tokens[_position].ToLowerInvariant() == "subject" ? 2 : 1;
            return keyword;
        }

        private string Keyword()
        {
            // Matching ignores case and does not move the position, so a variable named like a
            // keyword, such as max or end, is read as the keyword.
            var word = _tokens[_position].ToLowerInvariant();
            var next = _position + 1 < _tokens.Count ? _tokens[_position + 1].ToLowerInvariant() : "";
            if (word == "minimize" || word == "minimum" || word == "min")
                return "minimize";
            if (word == "maximize" || word == "maximum" || word == "max")
                return "maximize";
            if (word == "st" || word == "s.t." || (word == "subject" && next == "to"))
                return "subject to";
            if (word == "bounds" || word == "bound")
                return "bounds";
            if (word == "general" || word == "generals" || word == "integer" || word == "integers")
                return "general";
            if (word == "binary" || word == "binaries")
                return "binary";
            return word == "sos" || word == "end" ? word : null;
        }

        /// <summary>
        /// Reads signed terms, constants and bracketed products up to a relation, a label or a section.
        /// </summary>
        private Expression Expression()
        {
            var parts = new List<Expression>();
            var sign = 1.0;
            // Reading stops at a relation, a label or a keyword. Signs multiply until a term, so
            // '- -' gives +, and the sign is reset after each term.
            while (_position < _tokens.Count && !Relations.Contains(Peek) && !Peek.EndsWith(":") && Keyword() == null)
            {
                var token = Next();
                if (token == "+" || token == "-")
                {
                    sign *= token == "-" ? -1 : 1;
                    continue;
                }
                if (token == "[")
                {
                    // '[ 2 x * y ]' gives 2·x·y; the token between the two names is skipped
                    // unread.
                    var factor = IsNumber(Peek) ? Number(Next()) : 1;
                    var left = Variable(Next());
                    Next();
                    var right = Variable(Next());
                    if (Next() != "]")
                        throw new InvalidDataException("A product in the LP file is not closed.");
                    parts.Add(new Term(left, sign * factor) * new Term(right));
                }
                else if (IsNumber(token) && (_position >= _tokens.Count || IsNumber(Peek) || Relations.Contains(Peek) || Peek == "+" || Peek == "-" || Peek.EndsWith(":") || Keyword() != null))
                    parts.Add(new ConstantExpression(sign * Number(token)));
                else if (IsNumber(token))
                    parts.Add(new Term(Variable(Next()), sign * Number(token)));
                else
                    parts.Add(new Term(Variable(token), sign));
                sign = 1;
            }
            return Optimization.Expression.Sum(parts);
        }

        private Constraint Constraint(string label)
        {
            // A range such as '2 <= x + y <= 8' starts with a number and a relation; its two
            // relation tokens are passed over and the numbers become the lower and upper bound.
            if (IsNumber(Peek) && Relations.Contains(_tokens[_position + 1]))
            {
                var lower = Number(Next());
                Next();
                var expression = Expression();
                Next();
                return new Constraint(expression, label, lower, Number(Next()));
            }
            var left = Expression();
            var relation = Next();
            var rhs = Number(Next());
            if (!Relations.Contains(relation))
                throw new InvalidDataException("Constraint " + label + " has no relation.");
            // '<=' gives [-inf, rhs], '>=' gives [rhs, +inf] and '=' gives [rhs, rhs]; a constant
            // in the left expression stays there.
            return new Constraint(left, label, relation.Contains("<") ? double.NegativeInfinity : rhs,
                relation.Contains(">") ? double.PositiveInfinity : rhs);
        }

        private void Bound()
        {
            // '0 <= tables <= 10' sets lower 0, then upper 10; with '>=' the first number is the
            // upper bound, and '=' fixes both.
            if (IsNumber(Peek))
            {
                var lower = Number(Next());
                var relation = Next();
                var variable = Variable(Next());
                if (relation.Contains("<"))
                    variable.LowerBound = lower;
                else
                    variable.UpperBound = lower;
                if (relation == "=")
                    variable.LowerBound = lower;
                if (_position < _tokens.Count && Relations.Contains(Peek))
                {
                    Next();
                    variable.UpperBound = Number(Next());
                }
                return;
            }
            var bounded = Variable(Next());
            var kind = Next();
            if (kind.ToLowerInvariant() == "free")
            {
                bounded.LowerBound = double.NegativeInfinity;
                bounded.UpperBound = double.PositiveInfinity;
                return;
            }
            var value = Number(Next());
            // After a name, 'x <= 5' sets the upper bound, 'x >= 2' the lower and 'x = 3' both.
            if (kind.Contains("<") || kind == "=")
                bounded.UpperBound = value;
            if (kind.Contains(">") || kind == "=")
                bounded.LowerBound = value;
        }

        private Variable Variable(string name)
        {
            Variable variable;
            if (!_variables.TryGetValue(name, out variable))
                _variables.Add(name, variable = new Variable(name, 0, double.PositiveInfinity, VariableType.Continuous));
            return variable;
        }

        private static bool IsNumber(string token)
        {
            double value;
            return Regex.IsMatch(token, @"^[+-]?(inf|infinity)$", RegexOptions.IgnoreCase)
                   || double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static double Number(string token)
        {
            // '+inf' and '-Infinity' map to the infinities; other text is parsed with the
            // invariant culture.
            var text = token.ToLowerInvariant().TrimStart('+');
            if (text == "inf" || text == "infinity")
                return double.PositiveInfinity;
            if (text == "-inf" || text == "-infinity")
                return double.NegativeInfinity;
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new InvalidDataException("'" + token + "' is not a number.");
            return value;
        }
    }
}
