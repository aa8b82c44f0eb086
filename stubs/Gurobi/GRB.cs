// Stand-in for the Gurobi .NET API: the constants, parameter and attribute names and the exception that
// the adapters use. The numbers are this stand-in's own.
using System;

namespace Gurobi
{
    public static class GRB
    {
        public const char CONTINUOUS = 'C';
        public const char BINARY = 'B';
        public const char INTEGER = 'I';
        public const char EQUAL = '=';
        public const char GREATER_EQUAL = '>';
        public const char LESS_EQUAL = '<';
        public const double INFINITY = 1e100;
        public const int SOS_TYPE1 = 1;
        public const int SOS_TYPE2 = 2;
        public const int TRUE = 1;
        public const int FALSE = 0;

        public const int CB_MIPSOL = 4;
        public const int CB_MESSAGE = 6;
        public const int CB_RUNTIME = 1000;
        public const int CB_MSG_STRING = 1001;
        public const int CB_MIPSOL_OBJ = 1002;
        public const int CB_MIPSOL_NODCNT = 1003;
        public const int CB_MIPSOL_SOLCNT = 1004;

        public static class Callback
        {
            public const int MIPSOL = CB_MIPSOL;
            public const int MESSAGE = CB_MESSAGE;
            public const int RUNTIME = CB_RUNTIME;
            public const int MSG_STRING = CB_MSG_STRING;
            public const int MIPSOL_OBJ = CB_MIPSOL_OBJ;
            public const int MIPSOL_NODCNT = CB_MIPSOL_NODCNT;
            public const int MIPSOL_SOLCNT = CB_MIPSOL_SOLCNT;
        }

        public enum IntParam
        {
            AggFill,
            Aggregate,
            BarCorrectors,
            BarHomogeneous,
            BarIterLimit,
            BarOrder,
            BranchDir,
            CliqueCuts,
            ConcurrentMIP,
            ConcurrentMIPJobs,
            CoverCuts,
            Crossover,
            CrossoverBasis,
            CutAggPasses,
            CutPasses,
            Cuts,
            Disconnected,
            DisplayInterval,
            DualReductions,
            FlowCoverCuts,
            FlowPathCuts,
            GUBCoverCuts,
            GomoryPasses,
            IISMethod,
            ImpliedCuts,
            InfUnbdInfo,
            LazyConstraints,
            LogToConsole,
            MIPFocus,
            MIPSepCuts,
            MIQCPMethod,
            MIRCuts,
            Method,
            MinRelNodes,
            ModKCuts,
            NetworkCuts,
            NodeMethod,
            NonBlocking,
            NormAdjust,
            NumericFocus,
            OutputFlag,
            PreCrush,
            PreDepRow,
            PreDual,
            PrePasses,
            PreQLinearize,
            PreSparsify,
            Presolve,
            PumpPasses,
            QCPDual,
            Quad,
            RINS,
            ScaleFlag,
            Seed,
            SiftMethod,
            Sifting,
            SimplexPricing,
            SolutionLimit,
            SolutionNumber,
            SubMIPCuts,
            SubMIPNodes,
            Symmetry,
            Threads,
            TuneJobs,
            TuneOutput,
            TuneResults,
            TuneTrials,
            VarBranch,
            ZeroHalfCuts,
            ZeroObjNodes
        }

        public enum DoubleParam
        {
            BarConvTol,
            BarQCPConvTol,
            Cutoff,
            FeasRelaxBigM,
            FeasibilityTol,
            Heuristics,
            ImproveStartGap,
            ImproveStartTime,
            IntFeasTol,
            IterationLimit,
            MIPGap,
            MIPGapAbs,
            MarkowitzTol,
            NodeLimit,
            NodefileStart,
            ObjScale,
            OptimalityTol,
            PSDTol,
            PerturbValue,
            PreSOS1BigM,
            PreSOS2BigM,
            TimeLimit,
            TuneTimeLimit
        }

        public enum StringParam
        {
            LogFile,
            NodefileDir,
            ResultFile,
            ServerPassword,
            ServerPool
        }

        /// <summary>
        /// This stub has only these seven integer attributes; Gurobi's IntAttr has many more, such
        /// as NumVars and NumConstrs.
        /// </summary>
        public enum IntAttr
        {
            Status,
            SolCount,
            IsMIP,
            NumIntVars,
            IISConstr,
            IISLB,
            IISUB
        }

        /// <summary>
        /// This stub has only these nine double attributes; Gurobi's DoubleAttr has many more, such
        /// as Runtime, Obj and Slack.
        /// </summary>
        public enum DoubleAttr
        {
            X,
            Xn,
            ObjVal,
            ObjBound,
            Pi,
            Start,
            LB,
            UB,
            RHS
        }

        public enum StringAttr
        {
            VarName,
            ConstrName
        }

        public enum CharAttr
        {
            VType
        }
    }

    /// <summary>
    /// This stub's exception carries only a message; Gurobi's GRBException also carries an
    /// ErrorCode.
    /// </summary>
    public class GRBException : Exception
    {
        public GRBException(string message) : base(message)
        {
        }
    }
}
