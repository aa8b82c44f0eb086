/*
 * Serializes an optimization model as MPS text and writes it to a stream. Write sets the thread
 * culture to invariant and then calls the section writers in a fixed order. Each writer appends to
 * one shared StringBuilder, and the stream gets the bytes only after every section has succeeded.
 * ROWS must run first. Besides writing the row lines, it picks replacement names for names
 * containing spaces, colons or percent signs, fills the per-variable coefficient table, and
 * records the right-hand sides and ranges that COLUMNS, RHS and RANGES later read. Only the first
 * objective of the model is exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Optimization.Operators.Interfaces;

namespace Optimization.Exporter
{
    /// <summary>
    /// Keeps the tables built during Write in fields. The constructor creates them empty and
    /// nothing in this class clears them afterwards.
    /// </summary>
    public class MPSExporter
    {
        /// <summary>
        /// Set by Write and read by every section writer, so the section methods only work after
        /// Write has assigned it.
        /// </summary>
        private Model model;

        /// <summary>
        /// Receives the whole text in one write at the end of Write and is flushed there but not
        /// closed, so the caller keeps ownership of it.
        /// </summary>
        private Stream filestream;
        private Encoding encoding;

        /// <summary>
        /// Maps each original variable name to that variable's coefficients, keyed by the row name
        /// as it will be written (the replacement name where one exists). ROWS fills it, SOSMarker
        /// removes the SOS1 and SOS3 members from it, and COLUMNS writes what remains.
        /// </summary>
        private Dictionary<string, Dictionary<string, double>> variables;
        /// <summary>
        /// Right-hand side per row, keyed by the original constraint name; RHS maps the key to the
        /// replacement name when writing. Rows built from a bare constant get no entry.
        /// </summary>
        private Dictionary<string, double> rhs;
        /// <summary>
        /// Range per row with two unequal finite bounds, keyed by the original constraint name.
        /// </summary>
        private Dictionary<string, double> range;
        private Dictionary<string, char> rows;

        private StringBuilder _stringBuilder;
        /// <summary>
        /// Original variable name to the written name, for names that contained a space, colon or
        /// percent sign.
        /// </summary>
        private Dictionary<string, string> changedVariableNames;
        /// <summary>
        /// Original objective or constraint name to the written name, filled under the same rules
        /// as the variable names.
        /// </summary>
        private Dictionary<string, string> changedRowNames;

        public MPSExporter(Stream filestream)
        {
            this.filestream = filestream;
            this._stringBuilder = new StringBuilder();
            // The text is turned into bytes with the runtime's default encoding, not a fixed one.
            this.encoding = Encoding.Default;

            this.variables = new Dictionary<string, Dictionary<string, double>>();
            this.rhs = new Dictionary<string, double>();
            this.range = new Dictionary<string, double>();
            this.rows = new Dictionary<string, char>();

            changedVariableNames = new Dictionary<string, string>();
            changedRowNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds the complete MPS text for the model and writes it to the stream. The sections
        /// must stay in this order: COLUMNS, RHS and RANGES only read the tables that ROWS fills,
        /// and BOUNDS and SOS read the replacement names chosen there.
        /// </summary>
        public void Write(Model model)
        {
            this.model = model;

            // Numbers are written with a decimal point, whatever the culture of the thread.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // The finally restores the caller's culture even when a section throws, for example
            // when AnalyseConstraint rejects an unsupported constraint. In that case nothing
            // reaches the stream.
            try
            {
                this.NAME();
                this.ROWS();
                this.COLUMNS();
                this.RHS();
                this.RANGES();
                this.BOUNDS();
                this.SOS();
                this.ENDATA();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // The text is converted and written only after every section has been built, so a
            // failure part way leaves the stream untouched.
            String data = this._stringBuilder.ToString();
            byte[] info = encoding.GetBytes(data);
            filestream.Write(info, 0, info.Length);
            filestream.Flush();
        }

        private void NAME()
        {
            // A null model name is written as "none". The name is padded to eight characters, so
            // "lp" becomes "NAME lp" followed by six spaces.
            this._stringBuilder.Append("NAME")
                .Append(" ")
                .AppendLine((model.Name ?? "none").PadRight(8, ' '));
        }

        private void ROWS()
        {
            this._stringBuilder.AppendLine("ROWS");
            foreach (var variable in model.Variables)
            {

                // Names with spaces, colons or percent signs get a written replacement. Spaces
                // become underscores and colons and percent signs are dropped, so "flow in:%a"
                // becomes "flow_ina".
                if(variable.Name.Contains(' ') || variable.Name.Contains(':') || variable.Name.Contains('%')) {

                    var str = variable.Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%",string.Empty);

                    // The cleaned name is accepted only if it matches no variable, no constraint,
                    // not the objective and no replacement already chosen. This keeps the written
                    // names distinct.
                    if (!model.Variables.Any(v => v.Name.Equals(str)) && !model.Constraints.Any(c => c.Name.Equals(str)) && !model.Objectives.First().Name.Equals(str) && !changedVariableNames.Values.Contains(str) && !changedRowNames.Values.Contains(str))
                        changedVariableNames.Add(variable.Name,str);
                    else
                    {
                        
                        // The first candidate is the unchanged name followed by 0. Each further
                        // pass appends the next counter value to the cleaned name, until a
                        // candidate passes the same checks as above.
                        int counter = 0;
                        str = new StringBuilder(variable.Name).Append(counter).ToString();
                        while (model.Variables.Any(v => v.Name.Equals(str)) || model.Constraints.Any(c => c.Name.Equals(str)) || model.Objectives.First().Name.Equals(str) || changedVariableNames.Values.Contains(str) || changedRowNames.Values.Contains(str))
                        {
                            counter++;

                            str = new StringBuilder(variable.Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%", string.Empty)).Append(counter).ToString();
                        }
                        changedVariableNames.Add(variable.Name, str);
                    }
                }


                // Every variable gets an empty coefficient table under its original name, even if
                // it appears in no row. A duplicate variable name makes this Add throw.
                var elements = new Dictionary<string, double>();


                this.variables.Add(variable.Name, elements);
            }
            // The objective is renamed under the same rules as a variable, except that its
            // candidate is not checked against its own original name.
            if (model.Objectives.First().Name.Contains(' ') || model.Objectives.First().Name.Contains(':') || model.Objectives.First().Name.Contains('%'))
            {

                var str = model.Objectives.First().Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%", string.Empty);

                if (!model.Variables.Any(v => v.Name.Equals(str)) && !model.Constraints.Any(c => c.Name.Equals(str)) && !changedVariableNames.Values.Contains(str) && !changedRowNames.Values.Contains(str))
                    changedRowNames.Add(model.Objectives.First().Name, str);
                else
                {

                    int counter = 0;
                    str = new StringBuilder(model.Objectives.First().Name).Append(counter).ToString();
                    while (model.Variables.Any(v => v.Name.Equals(str)) || model.Constraints.Any(c => c.Name.Equals(str)) || changedVariableNames.Values.Contains(str) || changedRowNames.Values.Contains(str))
                    {
                        counter++;

                        str = new StringBuilder(model.Objectives.First().Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%", string.Empty)).Append(counter).ToString();
                    }
                    changedRowNames.Add(model.Objectives.First().Name, str);
                }
            }

            // Normalization turns the objective into a flat list of terms, and Terms is null when
            // it has none. A term whose variable is not in model.Variables makes the table lookup
            // throw.
            Expression exp = model.Objectives.First().Expression.Normalize();
            if (exp.Terms != null)
            {
                foreach (var term in exp.Terms)
                {
                    // The objective row is always written as minimized. For a maximize objective
                    // each factor is negated, so maximizing 3x is written as coefficient -3 on x.
                    var value = model.Objectives.First().Sense == ObjectiveSense.Minimize ? term.Factor : term.Factor * (-1.0);
                    variables[term.Variable.Name].Add(changedRowNames.ContainsKey(model.Objectives.First().Name) ? changedRowNames[model.Objectives.First().Name] : model.Objectives.First().Name, value);
                }
            }



            // The row line takes the replacement name, as COLUMNS and RHS do.
            var objectiveName = changedRowNames.ContainsKey(model.Objectives.First().Name) ? changedRowNames[model.Objectives.First().Name] : model.Objectives.First().Name;
            // Names longer than eight characters are written unpadded, since padding only fills up
            // to eight.
            this._stringBuilder.Append(" ")
                .Append("N")
                .Append("  ")
                .AppendLine(objectiveName.Length > 8 ? objectiveName : objectiveName.PadRight(8, ' '));

            // Each row is written from its normalized expression: a flat sum of terms with its
            // constant last.
            foreach (var constraint in model.Constraints.Select(c => new Constraint(c.Expression.Normalize(), c.Name, c.LowerBound, c.UpperBound)))
            {

                // Constraint names are renamed under the same rules as the objective, checked
                // against all names including the objective's.
                if (constraint.Name.Contains(' ') || constraint.Name.Contains(':') || constraint.Name.Contains('%'))
                {

                    var str = constraint.Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%", string.Empty);

                    if (!model.Variables.Any(v => v.Name.Equals(str)) && !model.Constraints.Any(c => c.Name.Equals(str)) && !model.Objectives.First().Name.Equals(str) && !changedVariableNames.Values.Contains(str) && !changedRowNames.Values.Contains(str))
                        changedRowNames.Add(constraint.Name, str);
                    else
                    {

                        int counter = 0;
                        str = new StringBuilder(constraint.Name).Append(counter).ToString();
                        while (model.Variables.Any(v => v.Name.Equals(str)) || model.Constraints.Any(c => c.Name.Equals(str)) || model.Objectives.First().Name.Equals(str) || changedVariableNames.Values.Contains(str) || changedRowNames.Values.Contains(str))
                        {
                            counter++;

                            str = new StringBuilder(constraint.Name.Replace(' ', '_').Replace(":", string.Empty).Replace("%", string.Empty)).Append(counter).ToString();
                        }
                        changedRowNames.Add(constraint.Name, str);
                    }
                }

                // The name written on the row line. The rhs and range tables still use the
                // original name, which RHS and RANGES map back through changedRowNames.
                var rowName = changedRowNames.ContainsKey(constraint.Name) ? changedRowNames[constraint.Name] : constraint.Name;

                // Only a finite lower bound gives a G row with right-hand side lower minus the
                // expression constant. For 2x + 3 >= 7 the bound is 4. If AnalyseConstraint finds
                // a multiplication by -1, it records -4 instead and the row becomes L.
                if (constraint.LowerBound != double.NegativeInfinity && constraint.UpperBound == double.PositiveInfinity)
                {
                        double bound = constraint.LowerBound - constraint.Expression.Constant;

                        var changed = AnalyseConstraint(constraint,bound);

                        this._stringBuilder.Append(" ")
                            .Append(changed ? "L" : "G")
                            .Append("  ")
                            .AppendLine(rowName.Length > 8 ? rowName : rowName.PadRight(8, ' '));
                }
                else if (constraint.LowerBound == double.NegativeInfinity)
                {

                        // With no lower bound the row is L, and its right-hand side is the upper
                        // bound minus the constant. When both bounds are infinite this bound is
                        // positive infinity, which RHS writes as 1e+100.
                        double bound = constraint.UpperBound - constraint.Expression.Constant;

                        var changed = AnalyseConstraint(constraint, bound);

                        this._stringBuilder.Append(" ")
                            .Append(changed ? "G" : "L")
                            .Append("  ")
                            .AppendLine(rowName.Length > 8 ? rowName : rowName.PadRight(8, ' '));

                    
                }
                else 
                {

                    // The remaining case has two finite bounds and is always written as an E row.
                    this._stringBuilder.Append(" ")
                        .Append("E")
                        .Append("  ")
                        .AppendLine(rowName.Length > 8 ? rowName : rowName.PadRight(8, ' '));

                    if (constraint.LowerBound == constraint.UpperBound)
                    {
                        // Equal bounds give an equality whose right-hand side is the common bound
                        // minus the constant. The returned flag is not needed here because the row
                        // type stays E.
                        double bound = constraint.UpperBound - constraint.Expression.Constant;

                        AnalyseConstraint(constraint, bound);
                        
                    }
                    else if (constraint.LowerBound != constraint.UpperBound)
                    {
                        // Unequal finite bounds are written as an E row with a range. The
                        // right-hand side is the lower bound and the range is upper minus lower.
                        // For example, 2 <= r <= 5 gives right-hand side 2 and range 3. The
                        // expression constant is subtracted, as for the other rows.
                        double range = constraint.UpperBound - constraint.LowerBound;

                        if(range >= 0)
                        {
                            this.rhs.Add(constraint.Name, constraint.LowerBound - constraint.Expression.Constant);
                            this.range.Add(constraint.Name, range);
                        }
                        else
                        {
                            // When the lower bound exceeds the upper one, the right-hand side is
                            // taken from the upper bound and the negative difference is kept as
                            // the range. For 5 and 2 this gives a right-hand side of 2 minus the
                            // constant and a range of -3.
                            this.rhs.Add(constraint.Name, constraint.UpperBound - constraint.Expression.Constant);
                            this.range.Add(constraint.Name, range);
                        }                        
                    }
                }

                // Each term's factor goes into its variable's table under the written row name. A
                // variable appearing twice in the same row makes this Add throw.
                if (constraint.Expression.Terms != null)
                {
                    foreach (var term in constraint.Expression.Terms)
                    {
                        variables[term.Variable.Name].Add(changedRowNames.ContainsKey(constraint.Name) ? changedRowNames[constraint.Name] : constraint.Name, term.Factor);
                    }
                }
            }
        }
        /// <summary>
        /// Return value: Is constraint has been changed
        /// </summary>
        private bool AnalyseConstraint(Constraint constraint, double bound)
        {
            // Records the right-hand side for the row and reports whether it was stored negated. A
            // sum is inspected one level deep. If its first operand is a product, that product
            // decides. Otherwise, if its last operand is a product, that one decides.
            if (constraint.Expression is IPlus)
            {
                if ((constraint.Expression as IPlus).Expressions.First() is ITimes)
                {
                    return FindConstantExpressionInITimes(((constraint.Expression as IPlus).Expressions.First() as ITimes), constraint,bound);
                }
                else if ((constraint.Expression as IPlus).Expressions.Last() is ITimes)
                {
                    return FindConstantExpressionInITimes(((constraint.Expression as IPlus).Expressions.Last() as ITimes), constraint, bound);
                }else if((constraint.Expression as IPlus).Expressions.Any(e => e is Term) || 
                    ((constraint.Expression as IPlus).Expressions.First() is ConstantExpression && ((constraint.Expression as IPlus).Expressions.Last() is IPlus && ((constraint.Expression as IPlus).Expressions.Last() as IPlus).Expressions.Any(e => e is Term) ||
                    (constraint.Expression as IPlus).Expressions.Last() is Term)) ||
                    ((constraint.Expression as IPlus).Expressions.Last() is ConstantExpression && ((constraint.Expression as IPlus).Expressions.First() is IPlus && ((constraint.Expression as IPlus).Expressions.First() as IPlus).Expressions.Any(e => e is Term) || 
                    (constraint.Expression as IPlus).Expressions.First() is Term)))
                {
                    // Reached when the sum contains a term directly, or is a constant with a term
                    // or with a sum that holds a term, in either order. The bound is then stored
                    // unchanged. Any other sum is rejected with an ArgumentException.
                    rhs.Add(constraint.Name, bound);
                    return false;
                }
                else throw new ArgumentException("Constraint " + constraint.Name + " not supported, due to a operands of IPlus other than terms.");
            }
            else if(constraint.Expression is ITimes)
            {
                // A product is accepted only as a multiplication by -1;
                // FindConstantExpressionInITimes decides that and stores the bound.
                return FindConstantExpressionInITimes((constraint.Expression as ITimes), constraint, bound);
            }
            else if(constraint.Expression is Term)
            {
                // A single term takes the bound unchanged.
                rhs.Add(constraint.Name, bound);
                return false;
            }
            else if(constraint.Expression is ConstantExpression)
            {
                // A bare constant records no right-hand side at all, so this row gets no line in
                // the RHS section.
                return false;
            }

            // Any other expression type is rejected, which aborts Write before anything is written
            // to the stream.
            throw new ArgumentException("Constraint " + constraint.Name + " is not supported.");
        }

        private bool FindConstantExpressionInITimes(ITimes expression, Constraint constraint,double bound)
        {
            // A constant may stand as the first or the last factor, and it must be exactly -1. The
            // right-hand side is then stored negated and true is returned, so ROWS swaps G and L.
            // For -1 * x >= 3 the row becomes L with right-hand side -3.
            if (expression.Expressions.ElementAt(0) is ConstantExpression)
            {
                if ((expression.Expressions.First() as ConstantExpression).Constant != -1.0)
                {
                    throw new ArgumentException("Constraint " + constraint.Name + " not supported, due to a multiplication with a factor other than -1.");
                }
                else
                {
                    this.rhs.Add(constraint.Name, bound * -1.0);
                    return true;
                }
            }
            else if (expression.Expressions.Last() is ConstantExpression)
            {
                if ((expression.Expressions.Last() as ConstantExpression).Constant != -1.0)
                {
                    throw new ArgumentException("Constraint " + constraint.Name + " not supported, due to a multiplication with a factor other than -1.");
                }
                else
                {
                    this.rhs.Add(constraint.Name, bound * -1.0);
                    return true;
                }
            }
            else
            {
                // A product without a constant as its first or last factor, for example x * y, is
                // rejected.
                throw new ArgumentException("Constraint " + constraint.Name + " not supported, due to a multiplication in the expression.");
            }
        }

        private void COLUMNS()
        {
            this._stringBuilder.AppendLine("COLUMNS");

            // True while an integer marker block is open: opened by a binary variable, closed by
            // the next continuous one.
            bool marked = false;

            // SOS1 and SOS3 members are written first, between their own markers, and removed from
            // the table so the loop below does not write them a second time.
            this.SOSMarker(this.model.SOS1Sets, SOSType.S1);
            this.SOSMarker(this.model.SOS3Sets, SOSType.S3);

            // The number shared by the opening and closing marker of a block. It goes up only
            // after a block is closed, so the blocks are written as MARK0000, MARK0001 and so on.
            int markerCounter = 0;

            foreach (var variable in this.variables)
            {
                // A list copy gives the table's entries an index, so they can be written two to a
                // line.
                var expressions = variable.Value.ToList();

                // The first binary variable after a continuous one opens a block. A variable of
                // any other type neither opens nor closes a block.
                if (this.model.GetVariable(variable.Key).Type == VariableType.Binary && !marked)
                {
                    this._stringBuilder.Append("    ")
                        .Append("MARK")
                        .Append(markerCounter.ToString().PadLeft(4, '0'))
                        .Append("  ")
                        .Append("'MARKER'")
                        .Append("  ")
                        .Append(string.Empty.PadLeft(12, ' '))
                        .Append("   ")
                        .AppendLine("'INTORG'");

                    marked = true;
                }
                else if (this.model.GetVariable(variable.Key).Type == VariableType.Continuous && marked)
                {
                    // A continuous variable met inside a block closes it before its own column is
                    // written.
                    this._stringBuilder.Append("    ")
                        .Append("MARK")
                        .Append(markerCounter.ToString().PadLeft(4, '0'))
                        .Append("  ")
                        .Append("'MARKER'")
                        .Append("  ")
                        .Append(string.Empty.PadLeft(12, ' '))
                        .Append("   ")
                        .AppendLine("'INTEND'");

                    markerCounter++;

                    marked = false;
                }

                // Entries are written in pairs. Even indexes start a line, and the following odd
                // entry, if there is one, is added to the same line. A variable with no
                // coefficients writes no column line at all.
                for (int i = 0; i < variable.Value.Count; i++)
                {

                    if (i % 2 == 0)
                    {
                        bool longentry = false;

                        var variableName = changedVariableNames.ContainsKey(variable.Key) ? changedVariableNames[variable.Key] : variable.Key;
                        var rowName = changedRowNames.ContainsKey(expressions[i].Key) ? changedRowNames[expressions[i].Key] : expressions[i].Key;
                        var value = expressions[i].Value.ToString();

                        // The fixed-column layout pads names to eight characters and values to
                        // twelve. If any field is longer, all fields on the line are written
                        // without padding and the line becomes free-form.
                        if(variableName.Length > 8 || rowName.Length > 8 || value.Length > 12)
                        {
                            longentry = true;
                        }

                        this._stringBuilder.Append("    ")
                            .Append(longentry ? variableName : variableName.PadRight(8, ' '))
                            .Append("  ")
                            .Append(longentry ? rowName : rowName.PadRight(8, ' '))
                            .Append("  ")
                            .Append(longentry ? value : value.PadLeft(12, ' '));

                        // Because i is even, this is false only for the last entry of an odd
                        // count. With three entries, the first line carries entries 0 and 1 and
                        // the second line carries entry 2 alone.
                        if (i != variable.Value.Count - 1 || variable.Value.Count % 2 != 1)
                        {
                            var nextExp = expressions[i + 1];
                            rowName = changedRowNames.ContainsKey(nextExp.Key) ? changedRowNames[nextExp.Key] : nextExp.Key;

                            value = nextExp.Value.ToString();

                            // A long first half keeps the second half unpadded too. A long second
                            // half does not change the first half, which has already been
                            // appended.
                            if(longentry || rowName.Length > 8 || value.Length > 12)
                            {
                                longentry = true;
                            }

                            this._stringBuilder.Append("   ")
                                .Append(longentry ? rowName : rowName.PadRight(8,' '))
                                .Append("  ")
                                .Append(longentry ? value : value.PadLeft(12, ' '));
                        }
                        this._stringBuilder.AppendLine();
                    }
                }
            }

            // Closes a block still open after the last variable, using the current marker number.
            if (marked)
            {
                this._stringBuilder.Append("    ")
                        .Append("MARK")
                        .Append(markerCounter.ToString().PadLeft(4, '0'))
                        .Append("  ")
                        .Append("'MARKER'")
                        .Append("  ")
                        .Append(string.Empty.PadLeft(12, ' '))
                        .Append("   ")
                        .Append("'INTEND'")
                        .AppendLine();
            }
        }

        private void SOSMarker(IEnumerable<Dictionary<Variable, double>> sosSets, SOSType sosType)
        {
            // Set number written into the marker names, padded to three digits.
            var sos = 0;
            foreach (var sosSet in sosSets)
            {
                // The enum name minus its first character, so S1 gives "1" and S3 gives "3". This
                // digit is used in both marker lines.
                String sosTypeString = sosType.ToString().Substring(1);                
                // SOS3 marker lines start with four spaces, while the others start with " S1 " and
                // the type digit.
                if (sosType == SOSType.S3)
                {
                    this._stringBuilder.Append("    ");
                }
                else
                {
                    this._stringBuilder.Append(" ")
                    .Append("S")
                    .Append(sosTypeString)
                    .Append(" ");
                }

                    this._stringBuilder.Append("SOS")
                                    .Append(sosTypeString)
                                    .Append("_")
                                    .Append(sos.ToString().PadLeft(3, '0'))
                                    .Append("  ")
                                    .Append("'MARKER'")
                                    .Append("  ")
                                    .Append(string.Empty.PadLeft(12, ' '))
                                    .Append("   ")
                                    .AppendLine("'SOSORG'");

                // Members are written in set order. Each member's coefficients use the same paired
                // layout and long-entry rule as COLUMNS; the member's weight is not written here.
                foreach (var item in sosSet)
                {
                    // This local list shadows the field, which is reached through this.variables
                    // below.
                    var variables = this.variables[item.Key.Name].ToList();

                     for (int i = 0; i < variables.Count; i++)
                    {
                        if (i % 2 == 0)
                        {

                            bool longentry = false;

                            var variableName = changedVariableNames.ContainsKey(item.Key.Name) ? changedVariableNames[item.Key.Name] : item.Key.Name;
                            var rowName = changedRowNames.ContainsKey(variables[i].Key) ? changedRowNames[variables[i].Key] : variables[i].Key;
                            var value = variables[i].Value.ToString();

                            if (variableName.Length > 8 || rowName.Length > 8 || value.Length > 12)
                            {
                                longentry = true;
                            }

                            this._stringBuilder.Append("    ")
                                .Append(longentry ? variableName : variableName.PadRight(8, ' '))
                                .Append("  ")
                                .Append(longentry ? rowName : rowName.PadRight(8, ' '))
                                .Append("  ")
                                .Append(longentry ? value : value.PadLeft(12, ' '));

                            // Same pairing test as in COLUMNS, counted on the member's table.
                            if (i != this.variables[item.Key.Name].Count - 1 || this.variables[item.Key.Name].Count % 2 != 1)
                            {
                                var nextExp = variables[i + 1];
                                rowName = changedRowNames.ContainsKey(nextExp.Key) ? changedRowNames[nextExp.Key] : nextExp.Key;

                                value = nextExp.Value.ToString();

                                if (longentry || rowName.Length > 8 || value.Length > 12)
                                {
                                    longentry = true;
                                }

                                this._stringBuilder.Append("   ")
                                    .Append(longentry ? rowName : rowName.PadRight(8, ' '))
                                    .Append("  ")
                                    .Append(longentry ? value : value.PadLeft(12, ' '));
                            }

                            
                            this._stringBuilder.AppendLine();
                        }
                    }

                    // Removing the member from the table keeps COLUMNS from writing it again. A
                    // variable listed in a second set is no longer in the table when that set is
                    // reached.
                    this.variables.Remove(item.Key.Name);
                }

                    // The closing marker uses the same prefix and name as the opening one, ending
                    // with 'SOSEND'.
                    if (sosType == SOSType.S3)
                    {
                        this._stringBuilder.Append("    ");
                    }
                    else
                    {
                        this._stringBuilder.Append(" ")
                        .Append("S")
                        .Append(sosTypeString)
                        .Append(" ");
                    }
                    this._stringBuilder.Append("SOS")
                    .Append(sosTypeString)
                    .Append("_")
                    .Append(sos.ToString().PadLeft(3, '0'))
                    .Append("  ")
                    .Append("'MARKER'")
                    .Append("  ")
                    .Append(string.Empty.PadLeft(12, ' '))
                    .Append("   ")
                    .AppendLine("'SOSEND'");
            }
        }

        private void RHS()
        {
            this._stringBuilder.AppendLine("RHS");

            // A list copy gives the entries an index, so they can be written two to a line under
            // the set name RHS1.
            var listRHS = rhs.ToList();

            for (int i = 0; i < rhs.Count; i++)
            {
                bool longentry = false;

                var valuePair = listRHS[i];
                var name = changedRowNames.ContainsKey(valuePair.Key) ? changedRowNames[valuePair.Key] : valuePair.Key;
                double value = valuePair.Value;

                // The long-entry test is done on the value's text, which can differ from the
                // 1e+100 actually written for infinity.
                if (name.Length > 8 || value.ToString().Length > 12)
                {
                    longentry = true;
                }

                if (i % 2 == 0)
                {
                    // Positive infinity, which comes from a row with no finite bound, is written
                    // as 1e+100.
                    this._stringBuilder.Append("    ")
                        .Append("RHS1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(longentry ? name : name.PadRight(8, ' '))
                        .Append("  ")
                        .Append(value == double.PositiveInfinity ? longentry ? "1e+100" : "1e+100".PadLeft(12, ' ') : longentry ? value.ToString() : value.ToString().PadLeft(12, ' '));

                    // Only the second half of a pair ends the line. A final unpaired entry
                    // therefore leaves its line open, which is why a newline is added after the
                    // loop when the count is odd.
                    if (i != rhs.Count - 1 || rhs.Count % 2 != 1)
                    {
                        var nextExp = listRHS[i + 1];
                        name = changedRowNames.ContainsKey(nextExp.Key) ? changedRowNames[nextExp.Key] : nextExp.Key;

                        value = nextExp.Value;
                        
                        if(name.Length > 8 || value.ToString().Length > 12)
                        {
                            longentry = true;
                        }

                        // The second pair on the line is separated from its value by a single
                        // space, not two.
                        this._stringBuilder.Append("   ")
                            .Append(longentry ? name : name.PadRight(8, ' '))
                            .Append(" ")
                            .Append(value == double.PositiveInfinity ? longentry ? "1e+100" : "1e+100".PadLeft(12, ' ') : longentry ? value.ToString() : value.ToString().PadLeft(12, ' '))
                            .AppendLine();
                    }
                }
            }
            // With three entries, for example, the third line has no newline yet, so this ends it
            // before RANGES or BOUNDS starts.
            if (rhs.Count % 2 == 1)
            {
                this._stringBuilder.AppendLine();
            }
        }

        private void RANGES()
        {
            // The RANGES header is written only when at least one row had two unequal finite
            // bounds.
            if (this.range.Count != 0)
            {
                this._stringBuilder.AppendLine("RANGES");

                foreach (var range in this.range)
                {
                    bool longentry = false;

                    // Each range gets its own line under the set name RNG1, using the written row
                    // name and the same long-entry rule.
                    var name = changedRowNames.ContainsKey(range.Key) ? changedRowNames[range.Key] : range.Key;

                    if(name.Length > 8 || range.Value.ToString().Length > 12)
                    {
                        longentry = true;
                    }

                    this._stringBuilder.Append("    ")
                        .Append("RNG1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(longentry ? name : name.PadRight(8, ' '))
                        .Append("  ")
                        .Append(longentry ? range.Value.ToString() : range.Value.ToString().PadLeft(12, ' '))
                        .AppendLine();
                }
            }
        }

        private void BOUNDS()
        {
            // Ensures the BOUNDS header is written at most once, just before the first variable
            // whose bounds or type differ from a continuous variable on 0 to infinity.
            bool marked = false;

            foreach (var variable in this.model.Variables)
            {
                var variableName = changedVariableNames.ContainsKey(variable.Name) ? changedVariableNames[variable.Name] : variable.Name;


                if (!marked)
                {
                    // Every case below that writes a line has this condition true, so the header
                    // always comes before the first bound line. A model whose variables are all
                    // continuous on 0 to infinity gets no BOUNDS section.
                    if (variable.LowerBound != 0.0 || variable.UpperBound != double.PositiveInfinity || variable.Type != VariableType.Continuous)
                    {
                        this._stringBuilder.AppendLine("BOUNDS");
                        marked = true;
                    }
                }

                // A binary variable on 0 to 1 gets just UP 1. This is checked before FX, so only a
                // binary fixed to another value is written as FX.
                if (variable.LowerBound == 0 && variable.UpperBound == 1.0 && variable.Type == VariableType.Binary)
                {
                    this._stringBuilder.Append(" ")
                        .Append("UP")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .Append(" ")
                        .Append(variable.UpperBound)
                        .AppendLine();
                }
                else if (variable.LowerBound == variable.UpperBound)
                {
                    // Equal bounds fix the variable, for example FX 5 for 5 to 5. This also covers
                    // a continuous variable fixed at 0.
                    this._stringBuilder.Append(" ")
                        .Append("FX")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .Append(" ")
                        .Append(variable.LowerBound)
                        .AppendLine();
                }
                else if (variable.LowerBound == double.NegativeInfinity && variable.UpperBound == double.PositiveInfinity)
                {
                    // A variable with no bound on either side is written as FR with no value.
                    this._stringBuilder.Append(" ")
                        .Append("FR")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .AppendLine();
                }
                else if (variable.LowerBound == double.NegativeInfinity)
                {
                    // A missing lower bound is written as MI, followed by UP unless the upper
                    // bound is 0. Here the upper bound is never positive infinity, because that
                    // case was handled as FR.
                    this._stringBuilder.Append(" ")
                        .Append("MI")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .AppendLine();

                    if (variable.UpperBound != 0.0)
                    {
                        this._stringBuilder.Append(" ")
                            .Append("UP")
                            .Append(" ")
                            .Append("BND1".PadRight(8, ' '))
                            .Append("  ")
                            .Append(variableName)
                            .Append(" ")
                            .Append(variable.UpperBound)
                            .AppendLine();
                    }
                }
                else if (variable.LowerBound == 0 && variable.UpperBound != double.PositiveInfinity)
                {
                    // A lower bound of 0 is the default, so only UP is needed, for example UP 10
                    // for a continuous variable on 0 to 10.
                    this._stringBuilder.Append(" ")
                        .Append("UP")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .Append(" ")
                        .Append(variable.UpperBound)
                        .AppendLine();
                }
                else if (variable.LowerBound != 0.0 || variable.UpperBound != double.PositiveInfinity)
                {
                    // Reached only with a lower bound other than 0. A binary variable gets LI and
                    // any other type gets LO, followed by UP when the upper bound is finite. For a
                    // continuous variable on 2 to 10 this writes LO 2 and then UP 10.
                    if (variable.Type == VariableType.Binary)
                    {
                        this._stringBuilder.Append(" ")
                            .Append("LI")
                            .Append(" ")
                            .Append("BND1".PadRight(8, ' '))
                            .Append("  ")
                            .Append(variableName)
                            .Append(" ")
                            .Append(variable.LowerBound)
                            .AppendLine();
                    }
                    else
                    {
                        this._stringBuilder.Append(" ")
                            .Append("LO")
                            .Append(" ")
                            .Append("BND1".PadRight(8, ' '))
                            .Append("  ")
                            .Append(variableName)
                            .Append(" ")
                            .Append(variable.LowerBound)
                            .AppendLine();
                    }
                    if (variable.UpperBound != double.PositiveInfinity)
                    {
                        this._stringBuilder.Append(" ")
                            .Append("UP")
                            .Append(" ")
                            .Append("BND1".PadRight(8, ' '))
                            .Append("  ")
                            .Append(variableName)
                            .Append(" ")
                            .Append(variable.UpperBound)
                            .AppendLine();
                    }
                }
                else if (variable.UpperBound == double.PositiveInfinity && variable.Type == VariableType.Binary)
                {
                    // Reached only with lower bound 0 and no upper bound, so a binary variable
                    // with default bounds is written as LI 0.
                    this._stringBuilder.Append(" ")
                        .Append("LI")
                        .Append(" ")
                        .Append("BND1".PadRight(8, ' '))
                        .Append("  ")
                        .Append(variableName)
                        .Append(" ")
                        .Append(variable.LowerBound)
                        .AppendLine();
                }

            }
        }

        private void SOS()
        {
            // SOS2 sets get their own SOS section after BOUNDS, unlike SOS1 and SOS3 sets, which
            // are written as markers inside COLUMNS.
            if(this.model.SOS2Sets.Count() > 0)
            {
                this._stringBuilder.AppendLine("SOS");
                // A double that starts at 1, so the set headers read SET1, SET2 and so on under
                // the invariant culture.
                double counter = 1;
                foreach (var sosSet in this.model.SOS2Sets)
                {
                    this._stringBuilder.Append(" ")
                        .Append("S2")
                        .Append(" ")
                        .Append("SET")
                        .AppendLine(counter.ToString());                    

                    foreach (var item in sosSet)
                    {
                        var variableName = changedVariableNames.ContainsKey(item.Key.Name) ? changedVariableNames[item.Key.Name] : item.Key.Name;

                        // Each member line carries the written variable name padded to eight
                        // characters and its weight padded to twelve. Longer fields are not
                        // shortened.
                        this._stringBuilder.Append("    ")
                            .Append(variableName.PadRight(8, ' '))
                            .Append("  ")
                            .AppendLine(item.Value.ToString().PadLeft(12, ' '));
                    }
                    counter = counter + 1.0;
                }
            }
        }

        private void ENDATA()
        {
            // The closing keyword ends the text without a trailing newline.
            this._stringBuilder.Append("ENDATA");
        }

        

    }
}
