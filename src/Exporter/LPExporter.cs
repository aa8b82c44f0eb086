/*
 * Turns a model into LP text in one pass over its objective, constraints, variables, integer
 * variables and SOS sets, collects it in a StringBuilder and writes it to the stream as UTF-8 only
 * at the end. Names LP would not accept are replaced first, and the same map is handed to the
 * expression visitor so that terms carry the same replaced names as the Bounds, General and SOS
 * sections. Each constraint's constant is moved to its right-hand side.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Optimization.Interfaces;

namespace Optimization.Exporter
{
    /// <summary>
    /// Writes a model in LP format: the first objective, the constraints (a range as lower &lt;= expression
    /// &lt;= upper), the bounds of every variable, the integer variables, the SOS sets and End. Every token
    /// is set apart by blanks. Names with characters LP does not allow get them replaced by '_'.
    /// </summary>
    public class LPExporter
    {
        private readonly Stream filestream;
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        /// <summary>
        /// Maps original name to replaced name, only for names that change. Write fills this map
        /// and the builder without resetting either, so one exporter serves one Write: a second
        /// call would add any changed names again, where Dictionary.Add throws, and would append to
        /// the same text.
        /// </summary>
        private readonly Dictionary<string, string> changedVariableNames = new Dictionary<string, string>();

        public LPExporter(Stream filestream)
        {
            this.filestream = filestream;
        }

        public void Write(Model model)
        {
            foreach (var variable in model.Variables.Where(variable => LPName(variable.Name) != variable.Name))
                changedVariableNames.Add(variable.Name, LPName(variable.Name));
            IExpressionVisitor<string> visitor = new LPStringExprVisitor(changedVariableNames);

            _stringBuilder.Append("\\Problem name: ").AppendLine(model.Name ?? "none");
            var objective = model.Objectives.FirstOrDefault();
            // With no objective the header still reads Minimize and no objective line follows.
            _stringBuilder.AppendLine(objective != null && objective.Sense == ObjectiveSense.Maximize ? "Maximize" : "Minimize");
            if (objective != null)
            {
                _stringBuilder.Append(" ").Append(LPName(objective.Name)).Append(": ").Append(Text(visitor, objective.Expression));
                var constant = objective.Expression.Constant;
                // The sign is written apart from the value; a constant of -5 gives ' - 5'.
                if (constant != 0)
                    _stringBuilder.Append(constant > 0 ? " + " : " - ").Append(Number(System.Math.Abs(constant)));
                _stringBuilder.AppendLine();
            }

            _stringBuilder.AppendLine("Subject To");
            foreach (var constraint in model.Constraints)
            {
                var constant = constraint.Expression.Constant;
                var expression = Text(visitor, constraint.Expression);
                _stringBuilder.Append(" ").Append(LPName(constraint.Name)).Append(": ");
                // Bounds are shifted by the expression's constant: a row 4 tables + chairs + 2
                // with upper bound 40 is written with 38 on the right. Equal bounds are checked
                // first so an equality is never written as a range; a row unbounded on both sides
                // takes the second branch and gets '<= +inf'.
                if (constraint.LowerBound == constraint.UpperBound)
                    _stringBuilder.Append(expression).Append(" = ").Append(Number(constraint.UpperBound - constant));
                else if (constraint.LowerBound == double.NegativeInfinity)
                    _stringBuilder.Append(expression).Append(" <= ").Append(Number(constraint.UpperBound - constant));
                else if (constraint.UpperBound == double.PositiveInfinity)
                    _stringBuilder.Append(expression).Append(" >= ").Append(Number(constraint.LowerBound - constant));
                else
                    _stringBuilder.Append(Number(constraint.LowerBound - constant)).Append(" <= ").Append(expression)
                        .Append(" <= ").Append(Number(constraint.UpperBound - constant));
                _stringBuilder.AppendLine();
            }

            _stringBuilder.AppendLine("Bounds");
            foreach (var variable in model.Variables)
            {
                // Only a variable unbounded on both sides is free; any other gets both bounds, so
                // lower 0 and no upper bound gives '0 <= x <= +inf'.
                if (variable.LowerBound == double.NegativeInfinity && variable.UpperBound == double.PositiveInfinity)
                    _stringBuilder.Append(" ").Append(LPName(variable.Name)).AppendLine(" free");
                else
                    _stringBuilder.Append(" ").Append(Number(variable.LowerBound)).Append(" <= ").Append(LPName(variable.Name))
                        .Append(" <= ").AppendLine(Number(variable.UpperBound));
            }

            var integers = model.Variables.Where(variable => variable.Type == VariableType.Integer).ToList();
            if (integers.Count > 0)
            {
                _stringBuilder.AppendLine("General");
                foreach (var variable in integers)
                    _stringBuilder.Append(" ").AppendLine(LPName(variable.Name));
            }

            // Sets are numbered sos0, sos1 and on across all three types, with all S1 sets first,
            // then S2, then S3, and each member is written as name:weight.
            var sosSets = model.SOS1Sets.Select(set => new { set, type = "S1" })
                .Concat(model.SOS2Sets.Select(set => new { set, type = "S2" }))
                .Concat(model.SOS3Sets.Select(set => new { set, type = "S3" })).ToList();
            if (sosSets.Count > 0)
            {
                _stringBuilder.AppendLine("SOS");
                for (var i = 0; i < sosSets.Count; i++)
                {
                    _stringBuilder.Append(" sos").Append(i).Append(": ").Append(sosSets[i].type).Append("::");
                    foreach (var member in sosSets[i].set)
                        _stringBuilder.Append(" ").Append(LPName(member.Key.Name)).Append(":").Append(Number(member.Value));
                    _stringBuilder.AppendLine();
                }
            }
            _stringBuilder.AppendLine("End");

            // GetBytes adds no byte-order mark; the stream is flushed but left open.
            var info = Encoding.UTF8.GetBytes(_stringBuilder.ToString());
            filestream.Write(info, 0, info.Length);
            filestream.Flush();
        }

        private static string Text(IExpressionVisitor<string> visitor, Expression expression)
        {
            // A constant alone has no variable part; its value goes to the right-hand side. The
            // normalized expression is flat and puts its constant last, where the visitor leaves it.
            expression = expression.Normalize();
            return expression is ConstantExpression ? "0" : visitor.Visit(expression).Trim();
        }

        private static string LPName(string name)
        {
            return Regex.Replace(name, @"[^A-Za-z0-9_.\[\]]", "_");
        }

        private static string Number(double value)
        {
            if (double.IsPositiveInfinity(value))
                return "+inf";
            // The round-trip format with the invariant culture lets LPReader parse back the same
            // double, with '.' as decimal point.
            return double.IsNegativeInfinity(value) ? "-inf" : value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
