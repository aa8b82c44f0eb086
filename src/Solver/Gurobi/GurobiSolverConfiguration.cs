/*
 * Holds the settings of the Gurobi adapters as plain auto-properties on top of
 * SolverConfiguration, with no logic of its own. The properties are grouped by type: strings
 * first, then nullable ints, nullable doubles and nullable bools. Three of the doubles hide base
 * members of the same name with new. OutputFile is kept out of XML serialisation, and all the
 * other properties are public get-and-set properties that XmlSerializer can write and read.
 */
using System.IO;
using System.Xml.Serialization;

namespace Optimization.Solver.Gurobi
{
    /// <summary>
    /// The settings of the Gurobi adapters. Each parameter has the name of the Gurobi parameter it sets;
    /// null leaves Gurobi's default. TimeLimit, MIPGap and MIPGapAbs are nullable here, unlike the base.
    /// IsvName and ApplicationName together open the licensed-vendor environment.
    /// </summary>
    public class GurobiSolverConfiguration : SolverConfiguration
    {
        public string IsvName { get; set; }
        public string ApplicationName { get; set; }
        public string LogFile { get; set; }
        public string NodefileDir { get; set; }
        public string ResultFile { get; set; }
        public string ServerPassword { get; set; }
        public string ServerPool { get; set; }

        /// <summary>
        /// XmlSerializer cannot handle FileInfo, which has no parameterless constructor, so this
        /// attribute keeps it out of the XML. After deserialisation the output file is null and has
        /// to be set again in code.
        /// </summary>
        [XmlIgnore]
        public FileInfo OutputFile { get; set; }

        /// <summary>
        /// Every setting from here to the end is nullable, so a value of 0 or false is kept apart
        /// from a setting left unset. A new instance starts with all of them null.
        /// </summary>
        public int? AggFill { get; set; }
        public int? BarCorrectors { get; set; }
        public int? BarHomogeneous { get; set; }
        public int? BarIterLimit { get; set; }
        public int? BarOrder { get; set; }
        public int? BranchDir { get; set; }
        public int? CliqueCuts { get; set; }
        public int? ConcurrentMIP { get; set; }
        public int? ConcurrentMIPJobs { get; set; }
        public int? CoverCuts { get; set; }
        public int? Crossover { get; set; }
        public int? CutAggPasses { get; set; }
        public int? CutPasses { get; set; }
        public int? Cuts { get; set; }
        public int? Disconnected { get; set; }
        public int? DisplayInterval { get; set; }
        public int? FlowCoverCuts { get; set; }
        public int? FlowPathCuts { get; set; }
        public int? GUBCoverCuts { get; set; }
        public int? GomoryPasses { get; set; }
        public int? IISMethod { get; set; }
        public int? ImpliedCuts { get; set; }
        public int? MIPFocus { get; set; }
        public int? MIPSepCuts { get; set; }
        public int? MIQCPMethod { get; set; }
        public int? MIRCuts { get; set; }
        public int? Method { get; set; }
        public int? MinRelNodes { get; set; }
        public int? ModKCuts { get; set; }
        public int? NetworkCuts { get; set; }
        public int? NodeMethod { get; set; }
        public int? NormAdjust { get; set; }
        public int? NumericFocus { get; set; }
        public int? PreDepRow { get; set; }
        public int? PreDual { get; set; }
        public int? PrePasses { get; set; }
        public int? PreQLinearize { get; set; }
        public int? PreSparsify { get; set; }
        public int? Presolve { get; set; }
        public int? PumpPasses { get; set; }
        public int? Quad { get; set; }
        public int? RINS { get; set; }
        public int? Seed { get; set; }
        public int? SiftMethod { get; set; }
        public int? Sifting { get; set; }
        public int? SimplexPricing { get; set; }
        public int? SolutionLimit { get; set; }
        public int? SolutionNumber { get; set; }
        public int? SubMIPCuts { get; set; }
        public int? SubMIPNodes { get; set; }
        public int? Symmetry { get; set; }
        public int? Threads { get; set; }
        public int? TuneJobs { get; set; }
        public int? TuneOutput { get; set; }
        public int? TuneResults { get; set; }
        public int? TuneTrials { get; set; }
        public int? VarBranch { get; set; }
        public int? ZeroHalfCuts { get; set; }
        public int? ZeroObjNodes { get; set; }

        public double? BarConvTol { get; set; }
        public double? BarQCPConvTol { get; set; }
        public double? Cutoff { get; set; }
        public double? FeasRelaxBigM { get; set; }
        public double? FeasibilityTol { get; set; }
        public double? Heuristics { get; set; }
        public double? ImproveStartGap { get; set; }
        public double? ImproveStartTime { get; set; }
        public double? IntFeasTol { get; set; }
        public double? IterationLimit { get; set; }
        /// <summary>
        /// new hides the base MIPGap rather than overriding it. Code that holds this object as a
        /// SolverConfiguration reads and writes the base property, not this one, so the two values
        /// can differ.
        /// </summary>
        public new double? MIPGap { get; set; }
        /// <summary>
        /// Hidden the same way as MIPGap, so a value set through the base type is not seen here.
        /// </summary>
        public new double? MIPGapAbs { get; set; }
        public double? MarkowitzTol { get; set; }
        public double? NodeLimit { get; set; }
        public double? NodefileStart { get; set; }
        public double? ObjScale { get; set; }
        public double? OptimalityTol { get; set; }
        public double? PSDTol { get; set; }
        public double? PerturbValue { get; set; }
        public double? PreSOS1BigM { get; set; }
        public double? PreSOS2BigM { get; set; }
        /// <summary>
        /// This also hides the base TimeLimit, so it must be set through a
        /// GurobiSolverConfiguration reference for the value to land here.
        /// </summary>
        public new double? TimeLimit { get; set; }
        public double? TuneTimeLimit { get; set; }

        /// <summary>
        /// The bools have three states: null for unset, plus true and false.
        /// </summary>
        public bool? Aggregate { get; set; }
        public bool? CrossoverBasis { get; set; }
        public bool? DualReductions { get; set; }
        public bool? InfUnbdInfo { get; set; }
        public bool? LazyConstraints { get; set; }
        public bool? LogToConsole { get; set; }
        public bool? NonBlocking { get; set; }
        public bool? OutputFlag { get; set; }
        public bool? PreCrush { get; set; }
        public bool? QCPDual { get; set; }
        public bool? ScaleFlag { get; set; }
    }
}
