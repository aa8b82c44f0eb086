// Shared by the stand-ins of stubs/Gurobi and stubs/ILOG (both projects compile this file): a model
// built in OR-Tools' linear solver, with quadratic terms added, solved by SCIP through OR-Tools'
// ModelBuilder, since the linear solver takes no quadratic terms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.OrTools.LinearSolver;
using Google.Protobuf;
using OperationsResearch;
using ModelBuilderHelper = Google.OrTools.ModelBuilder.ModelBuilderHelper;
using ModelSolverHelper = Google.OrTools.ModelBuilder.ModelSolverHelper;

namespace Stubs
{
    internal class Scip
    {
        public Solver.ResultStatus Status;
        public double[] X;
        public double Objective;
        public double Bound;
        public double Time;

        /// <summary>
        /// The model of the solver's variables, rows and objective, with the quadratic terms
        /// (coefficient by the indices of its two variables) of the objective and of the rows given
        /// by their index.
        /// </summary>
        internal static ModelBuilderHelper Model(Solver solver, Func<int, bool> integer, IEnumerable<KeyValuePair<int[], double>> objective,
            IDictionary<int, List<KeyValuePair<int[], double>>> rows = null)
        {
            var variables = solver.variables();
            var proto = new MPModelProto { Maximize = solver.Objective().Maximization(), ObjectiveOffset = solver.Objective().Offset(), QuadraticObjective = new MPQuadraticObjective() };
            for (var i = 0; i < variables.Count; i++)
                proto.Variable.Add(new MPVariableProto
                {
                    Name = variables[i].Name(), LowerBound = variables[i].Lb(), UpperBound = variables[i].Ub(),
                    IsInteger = integer(i), ObjectiveCoefficient = solver.Objective().GetCoefficient(variables[i])
                });
            foreach (var row in solver.constraints())
            {
                var indices = Enumerable.Range(0, variables.Count).Where(i => row.GetCoefficient(variables[i]) != 0).ToList();
                var coefficients = indices.Select(i => row.GetCoefficient(variables[i]));
                List<KeyValuePair<int[], double>> terms;
                if (rows == null || !rows.TryGetValue(row.Index(), out terms))
                {
                    var linear = new MPConstraintProto { Name = row.Name(), LowerBound = row.Lb(), UpperBound = row.Ub() };
                    linear.VarIndex.Add(indices);
                    linear.Coefficient.Add(coefficients);
                    proto.Constraint.Add(linear);
                    continue;
                }
                var quadratic = new MPQuadraticConstraint { LowerBound = row.Lb(), UpperBound = row.Ub() };
                quadratic.VarIndex.Add(indices);
                quadratic.Coefficient.Add(coefficients);
                quadratic.Qvar1Index.Add(terms.Select(term => term.Key[0]));
                quadratic.Qvar2Index.Add(terms.Select(term => term.Key[1]));
                quadratic.Qcoefficient.Add(terms.Select(term => term.Value));
                proto.GeneralConstraint.Add(new MPGeneralConstraintProto { Name = row.Name(), QuadraticConstraint = quadratic });
            }
            proto.QuadraticObjective.Qvar1Index.Add(objective.Select(term => term.Key[0]));
            proto.QuadraticObjective.Qvar2Index.Add(objective.Select(term => term.Key[1]));
            proto.QuadraticObjective.Coefficient.Add(objective.Select(term => term.Value));
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, proto.ToByteArray());
            var model = new ModelBuilderHelper();
            model.ReadModelFromProtoFile(path);
            File.Delete(path);
            return model;
        }

        /// <summary>
        /// Solves the model with SCIP under its settings ("limits/time = 10" and so on); OR-Tools cannot
        /// interrupt SCIP on this path. With duals (for a continuous model with linear rows), the solver
        /// is left solved as the LP over the same rows and bounds whose objective is the gradient at the
        /// optimum, c + (Q + Qᵀ)x, so that its rows' duals are the multipliers.
        /// </summary>
        internal static Scip Solve(Solver solver, Func<int, bool> integer, IEnumerable<KeyValuePair<int[], double>> objective,
            IDictionary<int, List<KeyValuePair<int[], double>>> rows, string parameters, bool duals)
        {
            using (var model = Model(solver, integer, objective, rows))
            using (var scip = new ModelSolverHelper("scip"))
            {
                scip.SetSolverSpecificParameters(parameters);
                scip.Solve(model);
                Solver.ResultStatus status;
                var result = new Scip { Status = Enum.TryParse(scip.Status().ToString(), out status) ? status : Solver.ResultStatus.NOT_SOLVED, Time = scip.WallTime() };
                if (!scip.HasSolution())
                    return result;
                result.X = Enumerable.Range(0, solver.NumVariables()).Select(scip.VariableValue).ToArray();
                result.Objective = scip.ObjectiveValue();
                result.Bound = scip.BestObjectiveBound();
                if (!duals)
                    return result;
                var variables = solver.variables();
                foreach (var term in objective)
                    for (var k = 0; k < 2; k++)
                        solver.Objective().SetCoefficient(variables[term.Key[k]], solver.Objective().GetCoefficient(variables[term.Key[k]]) + term.Value * result.X[term.Key[1 - k]]);
                solver.Solve();
                return result;
            }
        }
    }
}
