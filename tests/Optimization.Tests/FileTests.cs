/*
 * Checks the LP and MPS writers and readers of Model: exact text for each section of a sample,
 * round trips through both formats, hand-written files covering each section, and refusal of
 * malformed input. Write serialises into a MemoryStream and decodes it as UTF-8, and Read does the
 * reverse into a fresh Model. AssertSameModel compares two models by their variables, by each
 * row's slack to its bounds at one test point, by the objective value there, and by the SOS sets
 * in a sorted text form. Comparing slacks lets a reader move a constant from a row into its bounds
 * without failing the check.
 */
using System.Globalization;
using System.Text;
using Optimization;
using Xunit;

namespace Optimization.Tests
{
    public class FileTests
    {
        /// <summary>
        /// A small MIP with every kind of bound, an equality, a range and SOS sets of two types.
        /// </summary>
        private static Model Sample()
        {
            // x binary, y with a nonzero lower bound, z with no lower bound, w free and u plain
            // give one case for each bound form the MPS test expects.
            var x = new Variable("x", 0, 1, VariableType.Binary);
            var y = new Variable("y", 2, 8, VariableType.Integer);
            var z = new Variable("z", double.NegativeInfinity, 5, VariableType.Continuous);
            var w = new Variable("w", double.NegativeInfinity, double.PositiveInfinity, VariableType.Continuous);
            var u = new Variable("u", 0, 10, VariableType.Continuous);
            var model = new Model { Name = "sample" };
            model.AddObjective(x + y + 1.5 * z, "cost");
            model.AddConstraint(x + 2 * y <= 10, "c1");
            model.AddConstraint(1 * y - 1 * z >= 1, "c2");
            model.AddConstraint(x + z + w == 4, "c3");
            model.AddConstraint(new Constraint(x + u, "c4", 1, 6));
            model.AddSOS1(new Dictionary<Variable, double> { { u, 1 }, { w, 2 } });
            model.AddSOS2(new Dictionary<Variable, double> { { x, 1 }, { y, 2 } });
            return model;
        }

        private static string Write(Model model, FileType type)
        {
            var stream = new MemoryStream();
            model.Write(stream, type);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static Model Read(string text, FileType type)
        {
            var model = new Model();
            model.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)), type);
            return model;
        }

        private static string Sets(IEnumerable<Dictionary<Variable, double>> sets)
        {
            // Members within a set, and then the sets themselves, are sorted, so {u:1, w:2} and
            // {w:2, u:1} both become "u:1,w:2" whatever the dictionary order.
            return string.Join("|", sets.Select(set => string.Join(",", set.Select(m => m.Key.Name + ":" + m.Value).OrderBy(s => s))).OrderBy(s => s));
        }

        /// <summary>
        /// Same variables, same rows up to a constant moved to the bounds, same objective and SOS sets.
        /// </summary>
        private static void AssertSameModel(Model expected, Model actual)
        {
            Assert.Equal(expected.Variables.Select(v => v.Name + v.LowerBound + v.UpperBound + v.Type).OrderBy(s => s),
                actual.Variables.Select(v => v.Name + v.LowerBound + v.UpperBound + v.Type).OrderBy(s => s));
            // Each variable gets its own non-integer value i + 0.5 by position, so rows with
            // different coefficients are unlikely to agree at this point.
            var point = expected.Variables.Select((v, i) => new { v.Name, Value = i + 0.5 }).ToDictionary(p => p.Name, p => p.Value);
            Assert.Equal(expected.ConstraintsCount, actual.ConstraintsCount);
            foreach (var constraint in expected.Constraints)
            {
                // Names are looked up with spaces turned into underscores, matching how names such
                // as "cap limit" come back from the files.
                var read = actual.GetConstraint(constraint.Name.Replace(' ', '_'));
                // Comparing expression minus lower bound and upper bound minus expression accepts
                // a constant moved into the bounds: x + 3 in [1, 9] gives the same slacks as x in
                // [-2, 6].
                Assert.Equal(constraint.Expression.Evaluate(point) - constraint.LowerBound, read.Expression.Evaluate(point) - read.LowerBound, 9);
                Assert.Equal(constraint.UpperBound - constraint.Expression.Evaluate(point), read.UpperBound - read.Expression.Evaluate(point), 9);
            }
            var objective = expected.Objectives.Single();
            Assert.Equal(objective.Expression.Evaluate(point), actual.GetObjective(objective.Name.Replace(' ', '_')).Expression.Evaluate(point), 9);
            Assert.Equal(Sets(expected.SOS1Sets), Sets(actual.SOS1Sets));
            Assert.Equal(Sets(expected.SOS2Sets), Sets(actual.SOS2Sets));
            Assert.Equal(Sets(expected.SOS3Sets), Sets(actual.SOS3Sets));
        }

        [Fact]
        public void LPWriterWritesEverySection()
        {
            var text = Write(Sample(), FileType.LP);
            // The text uses \n line ends and one-space indents, and row c1 comes out as 2 y + x,
            // so these checks pin the writer's term order.
            Assert.Contains("Minimize\n cost: x + y + 1.5 z\n", text);
            Assert.Contains(" c1: 2 y + x <= 10\n", text);
            Assert.Contains(" c3: x + z + w = 4\n", text);
            Assert.Contains(" c4: 1 <= x + u <= 6\n", text);
            // A variable with no lower bound is written as -inf <= z <= 5 and a free one as "w
            // free"; the binary x is listed under General together with y.
            Assert.Contains(" -inf <= z <= 5\n w free\n", text);
            Assert.Contains("General\n x\n y\n", text);
            // SOS sets are numbered from sos0 in the order they were added, each with S1 or S2 and
            // name:weight pairs.
            Assert.Contains(" sos0: S1:: u:1 w:2\n sos1: S2:: x:1 y:2\n", text);
            Assert.EndsWith("End\n", text);
        }

        [Fact]
        public void MPSWriterWritesMarkersBoundsRangesAndSOS()
        {
            var text = Write(Sample(), FileType.MPS);
            Assert.Matches(@"MARK0000\s+'MARKER'\s+'INTORG'", text);
            Assert.Matches(@"\n S1 SOS1_000\s+'MARKER'\s+'SOSORG'", text);
            // The range c4 becomes an E row whose RANGES entry is its width 6 - 1 = 5; under the
            // MPS rule, a positive range R on an E row spans [rhs, rhs + R].
            Assert.Matches(@"\n E  c4\s*\n", text);
            Assert.Matches(@"RANGES\n\s+RNG1\s+c4\s+5", text);
            // The integer y with lower bound 2 gets LI, z gets MI plus UP, and w gets FR.
            Assert.Matches(@"LI BND1\s+y 2\n UP BND1\s+y 8\n MI BND1\s+z\n UP BND1\s+z 5\n FR BND1\s+w", text);
            Assert.Matches(@"SOS\n S2 SET1\n\s+x\s+1\n\s+y\s+2\n", text);
        }

        [Fact]
        public void WrittenFilesReadBackAsTheSameModel()
        {
            var model = Sample();
            AssertSameModel(model, Read(Write(model, FileType.MPS), FileType.MPS));
            AssertSameModel(model, Read(Write(model, FileType.LP), FileType.LP));
        }

        [Fact]
        public void LPWriterWritesWrappedRowsAndConstantsInSums()
        {
            var v = Enumerable.Range(0, 12).Select(i => new Variable("var_" + i, 0, 10, VariableType.Continuous)).ToList();
            var model = new Model();
            // Quadratic terms, one of them scaled.
            model.AddObjective(1 * v[0] - 2 * v[0] * (Term)v[1] + 3 * ((Term)v[0] * v[1]), "cost");
            // Twelve terms wrap before a negative one; 1E-05 holds a '-' of its own.
            model.AddConstraint(Expression.Sum(v.Select((x, i) => (i == 0 ? 1.5 : i % 2 == 0 ? 2.5 : -2.5) * x)) <= 40, "long");
            model.AddConstraint(0.00001 * v[0] + v[1] <= 3, "tiny");
            // The constant 5 sits inside the sum, and AssertSameModel accepts it either kept in
            // the row or moved into the bound, since both give the slack 10 - (v0 + 5 + v1).
            model.AddConstraint(1 * v[0] + 5 + v[1] <= 10, "constant");
            // A nested sum that wraps inside.
            model.AddConstraint(1 * v[0] + Expression.Sum(v.Skip(1).Select(x => -2.5 * x)) >= -60, "nested");
            AssertSameModel(model, Read(Write(model, FileType.LP), FileType.LP));
        }

        [Fact]
        public void MPSWriterWritesNormalizedRowsRangesWithAConstantAndRenamedRows()
        {
            var x = new Variable("x", 0, 10, VariableType.Continuous);
            var y = new Variable("y", 0, 10, VariableType.Continuous);
            var zz = new Variable("zz", 0, 10, VariableType.Continuous);
            var model = new Model();
            // The names with spaces come back with underscores, and the nested sums 2 * (x + y)
            // and x - (y + zz) have to be written as flat coefficient rows.
            model.AddObjective(2 * (x + y) - 1 * zz, "total cost");
            model.AddConstraint(1 * x - (y + zz) <= 10, "difference");
            model.AddConstraint(2 * (x + y) <= 12, "cap limit");
            // A range with a constant: x + 3 in [1, 9] has the same slacks as x in [-2, 6].
            model.AddConstraint(new Constraint(1 * x + 3, "rng", 1, 9));
            AssertSameModel(model, Read(Write(model, FileType.MPS), FileType.MPS));

            // A culture with a decimal comma still writes decimal points.
            var culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // The comma culture is active only around Write and is restored before Read, so the
            // check is on the written text alone.
            CultureInfo.CurrentCulture = comma;
            model.AddConstraint(0.5 * x + 1.5 * y <= 2.5, "fractions");
            var text = Write(model, FileType.MPS);
            CultureInfo.CurrentCulture = culture;
            AssertSameModel(model, Read(text, FileType.MPS));
        }

        [Fact]
        public void HandWrittenMPSReadsEverySection()
        {
            // The file covers FREE in NAME, INTORG/INTEND markers around X1 and X2, and an SOSORG
            // block holding X4 and X5. It also covers an RHS on the objective, ranges on an L row
            // and an E row, the bound kinds UP, MI, BV, FR and LI, and an SOS section.
            var model = Read(@"* a comment line
NAME          TESTLP FREE
ROWS
 N  COST
 L  LIM1
 G  LIM2
 E  MYEQN
 E  R2
COLUMNS
    MARKER1  'MARKER'  'INTORG'
    X1  COST  1  LIM1  1
    X2  COST  2  LIM2  1
    MARKER1  'MARKER'  'INTEND'
    X3  COST  -1  MYEQN  1
 S1 SOS1  'MARKER'  'SOSORG'
    X4  COST  1.5  R2  1
    X5  R2  1
 S1 SOS1  'MARKER'  'SOSEND'
RHS
    RHS  LIM1  4  LIM2  1
    RHS  MYEQN  7  R2  2
    RHS  COST  -3
RANGES
    RNG  LIM1  2.5  R2  -1
BOUNDS
 UP BND  X1  4
 MI BND  X3
 UP BND  X3  5
 BV BND  X5
 FR BND  X4
 LI BND  X2  1
SOS
 S2 SET1
    X1  1
    X3  2
ENDATA
", FileType.MPS);
            Assert.Equal("TESTLP", model.Name);
            // LI 1 gives X2 a lower bound of 1 and no upper bound; BV makes X5 an integer in [0,
            // 1], and X1 keeps lower bound 0 with UP 4.
            Assert.Equal(new[] { "X1 0 4 Integer", "X2 1 Infinity Integer", "X3 -Infinity 5 Continuous", "X4 -Infinity Infinity Continuous", "X5 0 1 Integer" },
                model.Variables.Select(v => v.Name + " " + v.LowerBound + " " + v.UpperBound + " " + v.Type).OrderBy(s => s));
            // LIM1, an L row with rhs 4 and range 2.5, becomes [1.5, 4]; R2, an E row with rhs 2
            // and negative range -1, becomes [1, 2]; MYEQN without a range is [7, 7].
            Assert.Equal(new[] { "LIM1 1.5 4", "LIM2 1 Infinity", "MYEQN 7 7", "R2 1 2" },
                model.Constraints.Select(c => c.Name + " " + c.LowerBound + " " + c.UpperBound).OrderBy(s => s));
            var values = new Dictionary<string, double> { { "X1", 1 }, { "X2", 1 }, { "X3", 1 }, { "X4", 2 }, { "X5", 1 } };
            // The columns give 1 + 2 - 1 + 1.5 * 2 = 5, and RHS COST -3 adds +3, for 8 in all.
            Assert.Equal(1 + 2 - 1 + 3 + 3, model.GetObjective("COST").Expression.Evaluate(values));
            // R2 is X4 + X5 = 2 + 1 = 3.
            Assert.Equal(3, model.GetConstraint("R2").Expression.Evaluate(values));
            // The members of the SOSORG marker block get the weights 1 and 2 in column order.
            Assert.Equal("X4:1,X5:2", Sets(model.SOS1Sets));
            Assert.Equal("X1:1,X3:2", Sets(model.SOS2Sets));
        }

        [Fact]
        public void HandWrittenLPReadsEverySection()
        {
            // b1 appears only in the Binary section, and the reader still creates it as a
            // variable.
            var model = Read(@"\ a comment
Maximize
 profit: 3 x + 2 y - z + 4
Subject To
 a: x + y <= 4
 b: - x + 2 y >= -2
 c: 1 <= x - z <= 3
 d: x + y + z = 3.5
Bounds
 x <= 3
 -1 <= z <= 2
 y free
General
 x
Binary
 b1
SOS
 s: S1:: x:1 y:2
End
", FileType.LP);
            Assert.Equal(ObjectiveSense.Maximize, model.GetObjective("profit").Sense);
            var values = new Dictionary<string, double> { { "x", 1 }, { "y", 2 }, { "z", 1 }, { "b1", 0 } };
            // 3 * 1 + 2 * 2 - 1 + 4 = 10, with the constant 4 kept in the objective.
            Assert.Equal(3 + 4 - 1 + 4, model.GetObjective("profit").Expression.Evaluate(values));
            // At these values the rows evaluate to a = 3, b = -1 + 4 = 3, c = 1 - 1 = 0 and d = 4;
            // the one-sided rows get an infinite other bound.
            Assert.Equal(new[] { "a -Infinity 4 3", "b -2 Infinity 3", "c 1 3 0", "d 3.5 3.5 4" },
                model.Constraints.Select(c => c.Name + " " + c.LowerBound + " " + c.UpperBound + " " + c.Expression.Evaluate(values)).OrderBy(s => s));
            // The Bounds line x <= 3 keeps x's lower bound 0, and General makes x an integer; y
            // free gives both infinities, and b1 from Binary is an integer in [0, 1].
            Assert.Equal(new[] { "b1 0 1 Integer", "x 0 3 Integer", "y -Infinity Infinity Continuous", "z -1 2 Continuous" },
                model.Variables.Select(v => v.Name + " " + v.LowerBound + " " + v.UpperBound + " " + v.Type).OrderBy(s => s));
            Assert.Equal("x:1,y:2", Sets(model.SOS1Sets));
        }

        [Fact]
        public void FilesWithSyntaxErrorsAreRefused()
        {
            Assert.ThrowsAny<Exception>(() => Read("NAME x\nROWS\n N\nCOLUMNS\n x COST 1\nRHS\n RHS COST 1\nENDATA\n", FileType.MPS));
            Assert.ThrowsAny<Exception>(() => Read("NAME x\nROWS\n N COST\nCOLUMNS\n x COST 1\nENDATA\n", FileType.MPS));
            // Row c has no comparison operator, and the next text ends without an End line; both
            // are refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Read("Minimize\n obj: x\nSubject To\n c: x 3\nEnd\n", FileType.LP));
            Assert.Throws<InvalidDataException>(() => Read("Minimize\n obj: x\n", FileType.LP));
        }
    }
}
