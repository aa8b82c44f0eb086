// Stand-in for ILOG.CPLEX.Cplex.ExportModel: writes the model as free MPS (a name ending in .mps) or
// as LP, in the forms the project's own readers read. MPS has no objective sense, so a maximisation
// is written as the minimisation of its negation; quadratic terms, "[ f x * y ]", are written as LP only.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ILOG.Concert;

namespace ILOG.CPLEX
{
    public partial class Cplex
    {
        public void ExportModel(string path)
        {
            var mps = path.EndsWith(".mps", System.StringComparison.OrdinalIgnoreCase);
            if (mps && IsQuadratic)
                throw new System.NotSupportedException("This stand-in writes quadratic terms as LP only.");
            // Any name not ending in .mps is written as LP text, .sav included. CPLEX instead
            // chooses among its other formats by the extension.
            File.WriteAllText(path, mps ? Mps() : Lp());
        }

        private static string N(double value)
        {
            return double.IsPositiveInfinity(value) ? "+inf" : double.IsNegativeInfinity(value) ? "-inf" : value.ToString("R", CultureInfo.InvariantCulture);
        }

        private NumExpr ObjectiveExpression
        {
            get { return _objective == null ? new NumExpr() : _objective.Expression; }
        }

        private string Mps()
        {
            var text = new StringBuilder("NAME " + (string.IsNullOrEmpty(_name) ? "none" : _name) + "\nROWS\n N obj\n");
            // CPLEX keeps a maximisation as a maximisation in MPS by writing an OBJSENSE section.
            // Here the objective coefficients and the objective constant are negated by Sense, so
            // a reader sees a minimisation.
            var sense = Sense;
            foreach (var range in _ranges)
                text.Append(range.LB == range.UB ? " E " : double.IsNegativeInfinity(range.LB) ? " L " : " G ").AppendLine(range.Name);
            text.AppendLine("COLUMNS");
            foreach (var variable in _vars)
            {
                var entries = new[] { new { row = "obj", value = sense * ObjectiveExpression.Linear.Where(t => t.Key == variable).Sum(t => t.Value) } }
                    .Concat(_ranges.Where(r => r.Expression.Linear.Any(t => t.Key == variable))
                        .Select(r => new { row = r.Name, value = r.Expression.Linear.Where(t => t.Key == variable).Sum(t => t.Value) }));
                if (variable.IsInteger)
                    text.AppendLine(" M 'MARKER' 'INTORG'");
                foreach (var entry in entries)
                    text.Append("    ").Append(variable.Name).Append(' ').Append(entry.row).Append(' ').AppendLine(N(entry.value));
                if (variable.IsInteger)
                    text.AppendLine(" M 'MARKER' 'INTEND'");
            }
            text.Append("RHS\n    RHS obj ").AppendLine(N(-sense * ObjectiveExpression.Constant));
            foreach (var range in _ranges)
                text.Append("    RHS ").Append(range.Name).Append(' ')
                    .AppendLine(N((double.IsNegativeInfinity(range.LB) ? range.UB : range.LB) - range.Expression.Constant));
            var ranged = _ranges.Where(r => r.LB != r.UB && !double.IsInfinity(r.LB) && !double.IsInfinity(r.UB)).ToList();
            if (ranged.Count > 0)
                text.AppendLine("RANGES");
            foreach (var range in ranged)
                text.Append("    RNG ").Append(range.Name).Append(' ').AppendLine(N(range.UB - range.LB));
            text.AppendLine("BOUNDS");
            foreach (var variable in _vars)
            {
                if (variable.LB == variable.UB)
                    text.Append(" FX BND ").Append(variable.Name).Append(' ').AppendLine(N(variable.LB));
                else if (double.IsNegativeInfinity(variable.LB) && double.IsPositiveInfinity(variable.UB))
                    text.Append(" FR BND ").AppendLine(variable.Name);
                else
                {
                    if (double.IsNegativeInfinity(variable.LB))
                        text.Append(" MI BND ").AppendLine(variable.Name);
                    else if (variable.LB != 0)
                        text.Append(" LO BND ").Append(variable.Name).Append(' ').AppendLine(N(variable.LB));
                    if (!double.IsPositiveInfinity(variable.UB))
                        text.Append(" UP BND ").Append(variable.Name).Append(' ').AppendLine(N(variable.UB));
                }
            }
            if (_sos.Count > 0)
                text.AppendLine("SOS");
            foreach (var set in _sos)
            {
                text.Append(" S").Append(set.Type).AppendLine(" SOS");
                for (var i = 0; i < set.Members.Length; i++)
                    text.Append("    ").Append(set.Members[i].Name).Append(' ').AppendLine(N(i + 1));
            }
            return text.Append("ENDATA\n").ToString();
        }

        private static string Terms(NumExpr expression)
        {
            var terms = expression.Linear.Select(t => (t.Value < 0 ? "- " : "+ ") + N(System.Math.Abs(t.Value)) + " " + t.Key.Name)
                .Concat(expression.Quadratic.Select(t => (t.Value < 0 ? "- [ " : "+ [ ") + N(System.Math.Abs(t.Value)) + " " + t.Key[0].Name + " * " + t.Key[1].Name + " ]"));
            return expression.Linear.Count + expression.Quadratic.Count == 0 ? "0" : string.Join(" ", terms);
        }

        private string Lp()
        {
            var text = new StringBuilder("\\Problem name: " + _name + "\n");
            text.AppendLine(_objective != null && _objective.Sense == ObjectiveSense.Maximize ? "Maximize" : "Minimize");
            text.Append(" obj: ").Append(Terms(ObjectiveExpression));
            if (ObjectiveExpression.Constant != 0)
                text.Append(ObjectiveExpression.Constant < 0 ? " - " : " + ").Append(N(System.Math.Abs(ObjectiveExpression.Constant)));
            text.AppendLine().AppendLine("Subject To");
            foreach (var range in _ranges)
            {
                var lb = N(range.LB - range.Expression.Constant);
                var ub = N(range.UB - range.Expression.Constant);
                text.Append(' ').Append(range.Name).Append(": ");
                if (range.LB == range.UB)
                    text.Append(Terms(range.Expression)).Append(" = ").AppendLine(ub);
                else if (double.IsNegativeInfinity(range.LB))
                    text.Append(Terms(range.Expression)).Append(" <= ").AppendLine(ub);
                else if (double.IsPositiveInfinity(range.UB))
                    text.Append(Terms(range.Expression)).Append(" >= ").AppendLine(lb);
                else
                    text.Append(lb).Append(" <= ").Append(Terms(range.Expression)).Append(" <= ").AppendLine(ub);
            }
            text.AppendLine("Bounds");
            foreach (var variable in _vars)
                text.Append(' ').Append(N(variable.LB)).Append(" <= ").Append(variable.Name).Append(" <= ").AppendLine(N(variable.UB));
            if (_vars.Any(v => v.IsInteger))
                text.AppendLine("General").AppendLine(" " + string.Join(" ", _vars.Where(v => v.IsInteger).Select(v => v.Name)));
            if (_sos.Count > 0)
                text.AppendLine("SOS");
            for (var i = 0; i < _sos.Count; i++)
                text.Append(" s").Append(i).Append(": S").Append(_sos[i].Type).Append("::")
                    .AppendLine(string.Concat(_sos[i].Members.Select((m, k) => " " + m.Name + ":" + (k + 1))));
            return text.AppendLine("End").ToString();
        }
    }
}
