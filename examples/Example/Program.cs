/*
 * Builds a small model with one integer and one continuous variable, two constraints and a
 * maximised objective. It writes the model to memory in LP and then MPS format, prints the text,
 * loads it into a fresh model and prints what was read. Last it solves the original model and
 * prints the status, the objective value and each variable's value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Optimization;

// A small production model: how many tables (integer) and chairs to make.
var tables = new Variable("tables", 0, 10, VariableType.Integer);
var chairs = new Variable("chairs", 0, 40, VariableType.Continuous);
var model = new Model { Name = "furniture" };
model.AddObjective(30 * tables + 10 * chairs, "profit", ObjectiveSense.Maximize);
model.AddConstraint(4 * tables + 1 * chairs <= 40, "wood");
model.AddConstraint(2 * tables + 1 * chairs <= 30, "hours");

foreach (var fileType in new[] { FileType.LP, FileType.MPS })
{
    var stream = new MemoryStream();
    model.Write(stream, fileType);
    Console.WriteLine("--- written as " + fileType);
    Console.WriteLine(System.Text.Encoding.UTF8.GetString(stream.ToArray()));

    var read = new Model();
    // The written stream's position stands at its end, so a new stream over its bytes is read from
    // the start. The MPS read-back shows the objective as Minimize, since the MPS reader gives
    // every objective that sense.
    read.Load(new MemoryStream(stream.ToArray()), fileType);
    Console.WriteLine("--- read back from " + fileType);
    foreach (var variable in read.Variables)
        Console.WriteLine($"variable {variable.Name} in [{variable.LowerBound}, {variable.UpperBound}], {variable.Type}");
    foreach (var constraint in read.Constraints)
        Console.WriteLine($"constraint {constraint.Name}: {constraint.LowerBound} <= {string.Join(" + ", constraint.Expression.Terms.Select(t => t.Factor + " " + t.Variable.Name))} <= {constraint.UpperBound}");
    foreach (var objective in read.Objectives)
        Console.WriteLine($"objective {objective.Name}: {objective.Sense} {string.Join(" + ", objective.Expression.Terms.Select(t => t.Factor + " " + t.Variable.Name))}");
    Console.WriteLine();
}

// Solve it with one of the Gurobi adapters (here on the stand-in that solves through OR-Tools).
var solution = new Optimization.Solver.Gurobi650.GurobiSolver().Solve(model);
Console.WriteLine($"--- solved: {solution.Status}, profit {solution.ObjectiveValues.Values.Single()}");
foreach (var value in solution.VariableValues)
    Console.WriteLine($"{value.Key} = {value.Value}");
