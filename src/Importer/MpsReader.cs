/*
 * Lexes and parses the stream with the ANTLR grammar, refuses it on syntax errors, then walks the
 * tree's top-level nodes in order. Rows, their terms, right-hand sides, ranges, columns and SOS
 * sets are gathered in dictionaries keyed by name. The loop carries the current section, the
 * integer marker, the open SOS set with its type and the last SOS member from node to node. Fill
 * then clears the model and builds it from what was gathered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using Optimization.Importer.MPS;

namespace Optimization
{
    /// <summary>
    /// Fills a model from a free MPS file: the first N row is the objective (minimised), INTORG markers
    /// make integer columns, SOSORG markers and the SOS section make SOS sets (a marker set without a type
    /// is S3; its members are weighted by their order), and RHS, RANGES and BOUNDS follow the usual MPS
    /// rules. Load replaces what the model held. A file with a syntax error is refused.
    /// </summary>
    public class MpsReader
    {
        private readonly Model _model;
        private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();
        /// <summary>
        /// Maps row name to its type letter, N, L, G or E; a row named twice makes Add throw.
        /// </summary>
        private readonly Dictionary<string, string> _rowTypes = new Dictionary<string, string>();
        /// <summary>
        /// Holds each row's terms in the order its columns appear.
        /// </summary>
        private readonly Dictionary<string, List<Term>> _rows = new Dictionary<string, List<Term>>();
        private readonly Dictionary<string, double> _rhs = new Dictionary<string, double>();
        private readonly Dictionary<string, double> _ranges = new Dictionary<string, double>();
        private readonly List<KeyValuePair<Dictionary<Variable, double>, SOSType>> _sosSets = new List<KeyValuePair<Dictionary<Variable, double>, SOSType>>();
        /// <summary>
        /// Name of the first N row; further N rows are skipped in Fill.
        /// </summary>
        private string _objective;

        public MpsReader(Model model)
        {
            _model = model;
        }

        public void LoadMps(Stream stream)
        {
            var parser = new FreeMPSParser(new CommonTokenStream(new FreeMPSLexer(new ANTLRInputStream(stream))));
            var tree = (CommonTree)parser.modell().Tree;
            if (parser.NumberOfSyntaxErrors > 0)
                throw new InvalidDataException("The MPS file has " + parser.NumberOfSyntaxErrors + " syntax error(s).");

            string model = null;
            // Flat nodes outside COLUMNS are told apart by the type of the last childless header
            // node before them.
            var section = 0;
            var integer = false;
            SOSType? sosType = null;
            Dictionary<Variable, double> sos = null;
            Variable member = null;
            foreach (CommonTree node in tree.Children)
            {
                switch (node.Type)
                {
                    case FreeMPSParser.NAMEINDICATORCARD:
                        // Takes the first name under NAME, or null when the node has no children
                        // or no name.
                        model = node.Children?.Cast<ITree>().Where(child => child.Type == FreeMPSParser.IDENTIFIER).Select(child => child.Text).FirstOrDefault();
                        break;
                    case FreeMPSParser.ROWINDICATORCARD:
                        foreach (ITree row in node.Children)
                        {
                            _rowTypes.Add(row.GetChild(0).Text, row.Text);
                            _rows.Add(row.GetChild(0).Text, new List<Term>());
                            // Each row node carries its type as text and its name as first child.
                            if (row.Text == "N" && _objective == null)
                                _objective = row.GetChild(0).Text;
                        }
                        break;
                    case FreeMPSParser.COLUMNINDICATORCARD:
                        foreach (ITree card in node.Children)
                        {
                            // Cards in COLUMNS are either markers or column lines. 'INTORG' to
                            // 'INTEND' makes columns integer, any other start marker opens an SOS
                            // set, and a type card before it sets that set's type.
                            if (card.Type == FreeMPSParser.SOSTYPE)
                                sosType = (SOSType)Enum.Parse(typeof(SOSType), card.Text);
                            else if (card.Type == FreeMPSParser.STARTMARKER && card.Text == "'INTORG'")
                                integer = true;
                            else if (card.Type == FreeMPSParser.STARTMARKER)
                                sos = new Dictionary<Variable, double>();
                            else if (card.Type == FreeMPSParser.ENDMARKER && card.Text == "'INTEND'")
                                integer = false;
                            else if (card.Type == FreeMPSParser.ENDMARKER)
                            {
                                // A set closed without a type card is S3; sosType is reset for the
                                // next set.
                                _sosSets.Add(new KeyValuePair<Dictionary<Variable, double>, SOSType>(sos, sosType ?? SOSType.S3));
                                sos = null;
                                sosType = null;
                            }
                            else if (card.ChildCount > 0)
                            {
                                var variable = Column(card.Text);
                                if (integer)
                                    variable.Type = VariableType.Integer;
                                // A column's first appearance in an open set gets weight 1, the
                                // next column 2 and so on; a column spread over several lines is
                                // added once.
                                if (sos != null && !sos.ContainsKey(variable))
                                    sos.Add(variable, sos.Count + 1);
                                // Each child is a row name holding the value; a row not declared
                                // under ROWS makes the indexer throw KeyNotFoundException.
                                for (var i = 0; i < card.ChildCount; i++)
                                    _rows[card.GetChild(i).Text].Add(new Term(variable, Number(card.GetChild(i).GetChild(0).Text)));
                            }
                        }
                        break;
                    case FreeMPSParser.SOSTYPE:
                        // In the SOS section a type node starts a set that is stored at once; the
                        // flat nodes after it fill it.
                        sos = new Dictionary<Variable, double>();
                        _sosSets.Add(new KeyValuePair<Dictionary<Variable, double>, SOSType>(sos, (SOSType)Enum.Parse(typeof(SOSType), node.Text)));
                        break;
                    default:
                        // Members come as a name node and then a number node, so the name is kept
                        // until its weight arrives.
                        if (node.ChildCount == 0 && section == FreeMPSParser.SOSINDICATORCARD && node.Type == FreeMPSParser.NUMERICALVALUE)
                            sos.Add(member, Number(node.Text));
                        else if (node.ChildCount == 0 && section == FreeMPSParser.SOSINDICATORCARD)
                            member = Column(node.Text);
                        else if (node.ChildCount == 0)
                            section = node.Type;
                        else if (section == FreeMPSParser.BOUNDSINDICATORCARD)
                            Bound(Column(node.GetChild(0).Text), node.GetChild(0).GetChild(0).Text,
                                node.GetChild(0).ChildCount > 1 ? Number(node.GetChild(0).GetChild(1).Text) : 0);
                        else
                            for (var i = 0; i < node.ChildCount; i++)
                                (section == FreeMPSParser.RHSINDICATORCARD ? _rhs : _ranges)[node.GetChild(i).Text] = Number(node.GetChild(i).GetChild(0).Text);
                        break;
                }
            }
            Fill(model);
        }

        private void Fill(string name)
        {
            _model.Clear();
            _model.Name = name;
            foreach (var variable in _variables.Values)
                _model.AddVariable(variable);
            foreach (var row in _rows)
            {
                var expression = Expression.Sum(row.Value);
                double rhs, range;
                _rhs.TryGetValue(row.Key, out rhs);
                if (row.Key == _objective)
                {
                    // An RHS on the objective row becomes a constant with the opposite sign: rhs 5
                    // gives expression - 5. The sense is always Minimize.
                    _model.AddObjective(new Objective(rhs == 0 ? expression : expression - rhs, row.Key, ObjectiveSense.Minimize));
                    continue;
                }
                if (_rowTypes[row.Key] == "N")
                    continue;
                // L gives [-inf, rhs], G gives [rhs, +inf] and E gives [rhs, rhs].
                var lower = _rowTypes[row.Key] == "L" ? double.NegativeInfinity : rhs;
                var upper = _rowTypes[row.Key] == "G" ? double.PositiveInfinity : rhs;
                if (_ranges.TryGetValue(row.Key, out range))
                {
                    // With rhs 10 and range 4, an L row becomes [6, 10] and a G row [10, 14]; an E
                    // row goes down to [6, 10] for range -4 and up to [10, 14] for range 4.
                    if (_rowTypes[row.Key] == "L" || (_rowTypes[row.Key] == "E" && range < 0))
                        lower = rhs - Math.Abs(range);
                    else
                        upper = rhs + Math.Abs(range);
                }
                _model.AddConstraint(new Constraint(expression, row.Key, lower, upper));
            }
            foreach (var sos in _sosSets)
                _model.AddSOS(sos.Key, sos.Value);
        }

        private Variable Column(string name)
        {
            Variable variable;
            if (!_variables.TryGetValue(name, out variable))
                _variables.Add(name, variable = new Variable(name, 0, double.PositiveInfinity, VariableType.Continuous));
            return variable;
        }

        private static void Bound(Variable variable, string key, double value)
        {
            switch (key)
            {
                case "UP":
                    // UP with a negative value on a column whose lower bound is still 0 also frees
                    // the lower bound, so UP -5 gives [-inf, -5]. Bounds apply in file order, so
                    // later lines overwrite earlier ones, and unknown keys change nothing.
                    if (value < 0 && variable.LowerBound == 0)
                        variable.LowerBound = double.NegativeInfinity;
                    variable.UpperBound = value;
                    break;
                case "LO":
                    variable.LowerBound = value;
                    break;
                case "FX":
                    variable.LowerBound = variable.UpperBound = value;
                    break;
                case "FR":
                    variable.LowerBound = double.NegativeInfinity;
                    variable.UpperBound = double.PositiveInfinity;
                    break;
                case "MI":
                    variable.LowerBound = double.NegativeInfinity;
                    break;
                case "PL":
                    variable.UpperBound = double.PositiveInfinity;
                    break;
                // BV makes the column integer on [0, 1], whatever value the line carried.
                case "BV":
                    variable.Type = VariableType.Integer;
                    variable.LowerBound = 0;
                    variable.UpperBound = 1;
                    break;
                case "LI":
                    variable.Type = VariableType.Integer;
                    variable.LowerBound = value;
                    break;
                case "UI":
                    variable.Type = VariableType.Integer;
                    variable.UpperBound = value;
                    break;
            }
        }

        /// <summary>
        /// A number; 1e30 and beyond stand for infinity, as MPS files write it.
        /// </summary>
        private static double Number(string text)
        {
            // double.Parse throws FormatException on text that is not a number.
            var value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return value >= 1e30 ? double.PositiveInfinity : value <= -1e30 ? double.NegativeInfinity : value;
        }
    }
}
