using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using Optimization.Interfaces;
using Optimization.Solver.Interfaces;

using Optimization;
using Optimization.Solver;

namespace Optimization.Solver.MOPS
{


    /// <summary>
    /// Solver Class for MOPS
    /// </summary>
    public class MOPSSolver : ISolver, ICanSolve<Model, Solution>, IAbortable
    {
        #region MOPS Properties

        //Version of mops.dll, should be initialized in the constructor
        private string _version = "";
        /// <summary>
        /// Set from the version call in the constructor. Only the two invalid values checked there
        /// are rejected.
        /// </summary>
        private MOPSLicenseType _licenseType = MOPSLicenseType.ValidNoLimits;
        /// <summary>
        /// Bound magnitude treated as infinite. InitMOPS replaces it with the value MOPS reports.
        /// </summary>
        private double _xinf = 1e+25;

        private Model _model;

        /// <summary>
        /// To-path of the MOPS Profile (mops.pro)
        /// </summary>
        public string ProfileName { get; set; }
       
        /// <summary>
        /// Request to abort MOPS
        /// </summary>
        public bool IsAbortRequested { get; set; }
        
        /// <summary>
        /// number of iterations
        /// </summary>
        public int NumberOfIterations { get; set; }
        
        /// <summary>
        /// Number of infeasiblities
        /// </summary>
        public int NumberOfInfeasiblities { get; set; }
        
        /// <summary>
        /// Number of nodes in search tree
        /// </summary>
        public int NumberOfNodes { get; set; }
        
        /// <summary>
        /// Number of integer solutions
        /// </summary>
        public int NumberOfIPSolutions { get; set; }
        
        /// <summary>
        /// Objective value of a linear program
        /// </summary>
        public double LPObjectiveValue { get; set; }
        
        /// <summary>
        /// Objective value of an integer program
        /// </summary>
        public double IPObjectiveValue { get; set; }

        #endregion

        #region MOPS Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="configuration">solver configuration; the default configuration is used if null</param>
		public MOPSSolver(MOPSSolverConfiguration configuration = null)
        {
			//Use default configuration if config is null
			if(configuration == null)
				configuration = new MOPSSolverConfiguration();			
			_configuration = configuration;
			
			ProfileName = "mops.pro";
            IsAbortRequested = false;

            // The library directory must be on PATH before the first native call, or the DLL
            // cannot be loaded.
            SetupHelpers.SetPathForSolverLib("MOPS");

            // Any failure of the first native call, including DllNotFoundException and
            // BadImageFormatException, is reported as a missing or mismatched DLL.
            try
            {
                // Capacity handed to the native call for the version text.
                StringBuilder message = new StringBuilder(256);
                _licenseType = (MOPSLicenseType)MOPSDLLFunctions.GetMOPSVersion(message);
                _version = message.ToString();
            }
            catch (Exception)
            {
                throw new ApplicationException("MOPS.DLL not found or maybe bad platform (x86/x64).");
            }

            if (_licenseType == MOPSLicenseType.InvalidDongleMissing)
                throw new ApplicationException("Cannot find dongle for MOPS.");

            if (_licenseType == MOPSLicenseType.InvalidTimeLimit)
                throw new ApplicationException("Time limit of MOPS.DLL has expired.");
        }
        #endregion

        #region MOPS methods


        /// <summary>
        /// initialize mops (called from Solve)
        /// </summary>
        private void InitMOPS()
        {   
            int ret;
            // A nonzero return stops the solve before any model data is sent.
            ret = MOPSDLLFunctions.Initialize();
            if (ret != 0)
                throw new ApplicationException("Could not initialize MOPS.");

            MOPSDLLFunctions.SetLicense(-871);

            // define callback function
            _callbackDelegate = new Action(CallbackFunction);

            // set callback function
            MOPSDLLFunctions.SetCallback(_callbackDelegate, 1);

            MOPSDLLFunctions.SetParameter("XCBNIT = 200");

            // read value for "infinity"			
            StringBuilder msg = new StringBuilder(256);
            ret = MOPSDLLFunctions.GetParameter("XINF", msg);
            if (ret != 0)
                throw new ApplicationException("Could not read parameter 'XINF' from MOPS.");
            _xinf = Convert.ToDouble(msg.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Kept in a field so the delegate stays reachable while native code can call it. A local
		/// would be eligible for garbage collection during Optimize.
		/// </summary>
		private Action _callbackDelegate;

        /// <summary>
        /// read mops profile. If no file can be found and ProfileName is not set, a default profile is generated
        /// </summary>
        private void ReadProfile()
        {
            // copy ConfigFile to ProfileName to allow existing code to read it
            if (_configuration != null && !string.IsNullOrEmpty(_configuration.ConfigFile) && ProfileName == "mops.pro")
            {
                // A configured file replaces only the default profile name. A ProfileName set by
                // the caller takes precedence.
                ProfileName = _configuration.ConfigFile;
            }
            
            // read profile (MPS and SOL files have to exist)
            if (System.IO.File.Exists(ProfileName))
            {
                int ret;
                // Return codes 1 to 4 get specific messages. Any other nonzero code gives a
                // general error.
                ret = MOPSDLLFunctions.ReadProfile(ProfileName);

                if (ret != 0)
                {
                    switch (ret)
                    {
                        case 1:
                            throw new ApplicationException("IO error while reading MOPS profile " + ProfileName);
                        case 2:
                            throw new ApplicationException("Model dimensions exceeded in MOPS profile " + ProfileName);
                        case 3:
                            throw new ApplicationException("Syntax error in MOPS profile " + ProfileName);
                        case 4:
                            throw new ApplicationException("Logical error (e.g. lb>ub) in MOPS profile " + ProfileName);
                        default:
                            throw new ApplicationException("Error reading MOPS profile " + ProfileName);
                    }
                }
            }
            else
            //configure file name otherwise
            {
				// Without a profile file, file names are generated from mops.mps instead.
				MOPSDLLFunctions.GenFileNames("mops.mps");
            }
        }
       
       
        /// <summary>
        /// read, convert and fill variable data into model data structure 
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="md">Model Data</param>
        private void ReadVariables(Model model, MOPSModelData md)
        {
            // The bounds arrays leave room for constraint rows after the variables.
            // ReadConstraints fills that part.
            md.NVar = model.VariablesCount;
            md.NCon = model.ConstraintsCount;

            md.VariableTypes = new int[md.NVar];
            md.ObjectiveCoefficients = new double[md.NVar];
            md.LowerBounds = new double[md.NVar + md.NCon];
            md.UpperBounds = new double[md.NVar + md.NCon];

            md.variablesInMOPS = new Dictionary<string, int>(md.NVar);

            int i = 0;
            foreach (var variable in model.Variables)
            {
                switch (variable.Type)
                {
                    case VariableType.Integer:
                        md.VariableTypes[i] = 1; //Integer
                        break;
                    case VariableType.Continuous:
                    default:
                        md.VariableTypes[i] = 0; //Real
                        break;
                }

                // Bounds beyond ±_xinf are clamped so infinite bounds reach MOPS as its own
                // infinity. For example, with _xinf = 1e25, a lower bound of -1e30 becomes -1e25.
                md.LowerBounds[i] = (variable.LowerBound < -(_xinf)) ? -(_xinf) : variable.LowerBound;
                md.UpperBounds[i] = (variable.UpperBound > _xinf) ? _xinf : variable.UpperBound;
                
                // MOPS columns are 1-based, so the first variable gets index 1. This is why array
                // accesses subtract 1.
                md.variablesInMOPS.Add(variable.Name, i + 1);

                i++;
            }

            // ....objective:
            MOPSExprVisitor visitor = new MOPSExprVisitor(md.variablesInMOPS);

            md.Direction = 1;
            md.ObjFuncConst = 0;

            // With no objective, all coefficients stay 0 and Direction stays 1.
            if (model.ObjectivesCount == 1)
            {
                //This works for single Objective Models Only:
                if (model.Objectives.Single().Sense == ObjectiveSense.Maximize)
                    md.Direction = -1;

                MOPSTermList objFuncTerms = visitor.Visit(model.Objectives.Single().Expression);

                foreach (var objTerms in objFuncTerms.TermList)
                {
                    // += merges repeated terms of one variable. For example, x + 2x gives
                    // coefficient 3.
                    md.ObjectiveCoefficients[(objTerms.VariableIndex - 1)] += objTerms.Factor;
                }

                // MOPS receives no constant. GetSolution adds it back to the reported objective.
                md.ObjFuncConst = objFuncTerms.Constant;
            }
        }

        /// <summary>
        /// read, convert and fill constraints date into model data structure
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="md">Model Data</param>
        private void ReadConstraints(Model model, MOPSModelData md)
        {
            md.constraintTermLists = new List<MOPSTermList>(model.ConstraintsCount);
            MOPSExprVisitor visitor = new MOPSExprVisitor(md.variablesInMOPS);

            md.NNZ = 0;
            int i = 0;
            foreach (var constraint in model.Constraints)
			{
                // The constant part is moved into the bounds. For example, 2x + 5 in [0, 10]
                // becomes row 2x with bounds [-5, 5]. Bounds beyond ±_xinf are clamped, as for
                // the variables.
                MOPSTermList cCoefs = visitor.Visit(constraint.Expression);
                md.constraintTermLists.Add(cCoefs);
                // Terms are counted as entries, so a variable repeated in one constraint counts
                // more than once.
                md.NNZ += cCoefs.TermList.Count;

                md.LowerBounds[md.NVar + i] = Math.Max(constraint.LowerBound - cCoefs.Constant, -(_xinf));
                md.UpperBounds[md.NVar + i] = Math.Min(constraint.UpperBound - cCoefs.Constant, _xinf);
                i++;
			}
        }

        /// <summary>
        /// put data to MOPS dynamic library
        /// </summary>
        private void PutModel(MOPSModelData md)
        {
            // Coordinate format: entry k sits at row RowIndices[k] and column ColumnIndices[k]
            // with value NonZeroValues[k].
            md.RowIndices = new int[md.NNZ];
            md.ColumnIndices = new int[md.NNZ];
            md.NonZeroValues = new double[md.NNZ];

            // get non-zero coefficients in sparse row format
            int ctr = 0;
            int row = 0;
            foreach (MOPSTermList exp in md.constraintTermLists)
            {
                // Rows are 1-based and follow the order of model.Constraints, matching the row
                // bounds stored after the NVar column bounds.
                row++;
                foreach (MOPSTerm term in exp.TermList)
                {
                    md.RowIndices[ctr] = row;
                    md.ColumnIndices[ctr] = term.VariableIndex;
                    md.NonZeroValues[ctr] = term.Factor;
                    ctr++;
                }
            }


            // put data to MOPS
            {
                // get handles to pin the arrays in memory
                GCHandle cHandle = GCHandle.Alloc(md.ObjectiveCoefficients, GCHandleType.Pinned);
                GCHandle typHandle = GCHandle.Alloc(md.VariableTypes, GCHandleType.Pinned);
                GCHandle lbHandle = GCHandle.Alloc(md.LowerBounds, GCHandleType.Pinned);
                GCHandle ubHandle = GCHandle.Alloc(md.UpperBounds, GCHandleType.Pinned);
                GCHandle iaHandle = GCHandle.Alloc(md.RowIndices, GCHandleType.Pinned);
                GCHandle jaHandle = GCHandle.Alloc(md.ColumnIndices, GCHandleType.Pinned);
                GCHandle aHandle = GCHandle.Alloc(md.NonZeroValues, GCHandleType.Pinned);

                try
                {
                    // Return values 1 and 2 are reported as errors. Any other value is accepted.
                    int ret = MOPSDLLFunctions.PutModel(0, _xinf,
                        md.NCon, md.NVar, md.NNZ,
                        iaHandle.AddrOfPinnedObject(),
                        jaHandle.AddrOfPinnedObject(),
                        aHandle.AddrOfPinnedObject(),
                        lbHandle.AddrOfPinnedObject(),
                        ubHandle.AddrOfPinnedObject(),
                        cHandle.AddrOfPinnedObject(),
                        typHandle.AddrOfPinnedObject());

                    if (ret == 1)
                        throw new ApplicationException("Size of model is too big. Error in MOPS function PutModel().");
                    if (ret == 2)
                        throw new ApplicationException("Error in model data in MOPS function PutModel().");
                }
                catch (Exception)
                {
                    // MOPS is shut down before the exception propagates, including the two errors
                    // thrown just above.
                    MOPSDLLFunctions.Finish();
                    throw;
                }
                finally
                {
                    // Pinning lasts only for the PutModel call, because every handle is freed
                    // here.
                    cHandle.Free();
                    typHandle.Free();
                    lbHandle.Free();
                    ubHandle.Free();
                    iaHandle.Free();
                    jaHandle.Free();
                    aHandle.Free();
                }
            }
        }


        /// <summary>
        /// invoke MOPS optimizer
        /// </summary>
        /// <param name="md">Model Data</param>
        /// <param name="modelStatus">Variable for ModelStatus</param>
        /// <param name="solutionStatus">Variable for SolutionStatus</param>
		private void OptimizeMOPS(MOPSModelData md, out ModelStatus modelStatus, out SolutionStatus solutionStatus)
        {
            int ret;
            try
            {
                // Only return values 0 and 1 reach the status check. Codes 2 to 4 and all other
                // values throw.
                ret = MOPSDLLFunctions.Optimize(md.Direction, out md.Solstatus, out md.Phase, out md.ObjFuncVal);
            }
            catch (Exception)
            {
                MOPSDLLFunctions.Finish();
                throw new ApplicationException("MOPS function Optimize() crashed. Check Logfile and contact MOPS development team.");
            }

            if (ret == 2)
                throw new ApplicationException("Input error while optimizing model (MOPS return code 2)");

            if (ret == 3)
                throw new ApplicationException("Output error while optimizing model (MOPS return code 3)");

            if (ret == 4)
                throw new ApplicationException("Numerical problem while optimizing model (MOPS return code 4)");

            if (ret > 1 || ret < 0)
                throw new ApplicationException("Unknown retun code from MOPS while optimizing model.");

			// check for sane model status from MOPS

			switch (md.Solstatus)
			{
				case 0: // optimal
					modelStatus = ModelStatus.Feasible;
                    solutionStatus = SolutionStatus.Optimal;
                    break;
				case 1: // infeasible
					modelStatus = ModelStatus.Infeasible;
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    break;
				case 2: // unbounded
					modelStatus = ModelStatus.Unbounded;
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    break;
                case 3: // locally optimal
                    modelStatus = ModelStatus.Feasible;
                    solutionStatus = SolutionStatus.ProbablyLocalOptimal;
                    break;
				case 4: // something unknown
					modelStatus = ModelStatus.Unknown;
                    solutionStatus = SolutionStatus.NoSolutionValues;
                    break;
				case 5:
					// Status 5 is accepted only with return 0. With return 1 it is treated as an
					// error.
					if (ret == 0) //no error in Optimize, but  resource limit reached
					{
						modelStatus = ModelStatus.Unknown;
                        solutionStatus = SolutionStatus.NoSolutionValues;
                    }
					else
						throw new ApplicationException("Unknown resource limit (maybe model is to big for MOPS trial version).");
					break;
				default:
					throw new ApplicationException("Unknown solution status from MOPS while optimizing model.");
			}
        }

        /// <summary>
        /// get solutions from MOPS API
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="md">Model Data</param>
        /// <param name="overallWallTime">Time used for solving</param>
        /// <param name="modelStatus">Status of the model</param>
        /// <param name="solutionStatus">Status of the solution</param>
		/// <returns>A solution for the model</returns>
        private Solution GetSolution(Model model, MOPSModelData md, TimeSpan overallWallTime, ModelStatus modelStatus, SolutionStatus solutionStatus)
        {
            md.status = new int[md.NVar + md.NCon];
            md.redcost = new double[md.NVar + md.NCon];
            md.activities = new double[md.NVar + md.NCon];

            //get solutions
            GCHandle redcostHandle = GCHandle.Alloc(md.redcost, GCHandleType.Pinned);
            GCHandle statusHandle = GCHandle.Alloc(md.status, GCHandleType.Pinned);
            GCHandle activitiesHandle = GCHandle.Alloc(md.activities, GCHandleType.Pinned);

            try
            {

                // Phase 0 reads an LP solution. Any other phase reads the integer solution.
                if (md.Phase == 0)
                {
                    Int32 errorCode;
                    Double mopsSimplexIterationCount;

                    //Getting LP Solution Data
                    errorCode = MOPSDLLFunctions.GetLPSolution(
                        out errorCode,
                        out mopsSimplexIterationCount,
                        activitiesHandle.AddrOfPinnedObject(),
                        redcostHandle.AddrOfPinnedObject(),
                        statusHandle.AddrOfPinnedObject());
                    if (errorCode != 0)
                        throw new ApplicationException();
                }
                else
                {
                    Int32 errorCode;
                    Int32 mopsBranchNBoundNodeCount;
                    Double finalMopsBranchNBoundBestBound;

                    //Getting IP Solution Data
                    errorCode = MOPSDLLFunctions.GetIPSolution(out mopsBranchNBoundNodeCount,
                        out finalMopsBranchNBoundBestBound, activitiesHandle.AddrOfPinnedObject(),
                        redcostHandle.AddrOfPinnedObject(),
                        statusHandle.AddrOfPinnedObject());
                    if (errorCode != 0)
                        throw new ApplicationException();
                }
            }
            catch (Exception)
            {
                // Any failure, including a nonzero error code, is rethrown with this single
                // message, and the original exception is dropped.
                throw new ApplicationException("Error while getting solution from MOPS");
            }
            finally
            {
                redcostHandle.Free();
                statusHandle.Free();
                activitiesHandle.Free();
                // MOPS is shut down here whether or not reading succeeded, so no native call may
                // follow.
                MOPSDLLFunctions.Finish();
            }

            //ISolution results
			Dictionary<String, Double> resultVariables = new Dictionary<string, double>(md.NVar);

            //extract results
            foreach (var item in md.variablesInMOPS)
            {
                // Columns are 1-based. activities[0..NVar-1] hold variable values and the rest
                // belong to rows.
                double x = md.activities[item.Value - 1];
                resultVariables.Add(item.Key, x);
            }

			Dictionary<string, double> objectiveValues = new Dictionary<string, double>();

            // With no objective, the value is stored under an empty name.
            string objName = model.ObjectivesCount > 0 ? model.Objectives.Single().Name : "";
            // Adds back the objective constant removed in ReadVariables.
            objectiveValues.Add(objName , md.ObjFuncVal + md.ObjFuncConst);

            Solution sol = new Solution(
                model.Name,
                overallWallTime, //TimeSpan
                modelStatus, //ModelStatus
                solutionStatus, //SolutionStatus
                resultVariables,    //PrimalValues
				null, //DualValues
				objectiveValues, //ObjectiveValues
                null, // expression values
				0             //IterationCount
				);
            return sol;
        }


        /// <summary>
        /// Update iterations
        /// </summary>
        private void CallbackFunction()
        {
            // Runs during Optimize through the registered callback and copies progress counters
            // into the properties. A parameter whose read fails keeps its previous value.
            StringBuilder param;
            param = new StringBuilder(256);

            // display number of iterations
            if (MOPSDLLFunctions.GetParameter("XITER", param) == 0)
                NumberOfIterations = Convert.ToInt32(param.ToString());

            // display number of infeasibilities in LP-solution
            if (MOPSDLLFunctions.GetParameter("XNIF", param) == 0)
                NumberOfInfeasiblities = Convert.ToInt32(param.ToString());

            // display number of nodes to be processed in BB-tree
            if (MOPSDLLFunctions.GetParameter("XNODES", param) == 0)
                NumberOfNodes = Convert.ToInt32(param.ToString());

            // display number of integer solutions found so far
            if (MOPSDLLFunctions.GetParameter("XNINTS", param) == 0)
                NumberOfIPSolutions = Convert.ToInt32(param.ToString());

            // display objective function value of LP-relaxation
            if (MOPSDLLFunctions.GetParameter("XLPFUN", param) == 0)
                LPObjectiveValue = Convert.ToDouble(param.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // display objective function value of best IP-solution
            if (MOPSDLLFunctions.GetParameter("XIPFUN", param) == 0)
                IPObjectiveValue = Convert.ToDouble(param.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // The stop is requested at the first callback after Abort was called.
            if (IsAbortRequested)
                MOPSDLLFunctions.SetParameter("XCBSTP = 1");
        }

        #endregion

        #region ISolver

        /// <summary>
        /// configuration of the solver
        /// </summary>
		private MOPSSolverConfiguration _configuration;
		public SolverConfiguration Configuration
		{
			get { return _configuration; }
			set
			{
				// The configuration cannot be replaced while a solve is running.
				if (IsBusy)
					throw new InvalidOperationException("solver is busy");

				// The cast throws InvalidCastException for a configuration of any other type.
				_configuration = (MOPSSolverConfiguration)value;
			}
		}
		
		/// <summary>
		/// Is Solver busy indicates if Solver is running or not
		/// </summary>
        public bool IsBusy { get; private set; }

		/// <summary>
		/// Flushs model data in objective, constraint and variable list in MOPS
		/// </summary>
		public void ClearLastModel()
		{
			// Exceptions from Finish are swallowed here.
			if (!IsBusy)
			{
				try
				{
					MOPSDLLFunctions.Finish();
				}
				catch (Exception)
				{ }
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

        #endregion

		#region ICanSolve<...> Members

		/// <summary>
		/// Solves a linear model with MOPS
		/// </summary>
		/// <param name="model">Model</param>
		/// <param name="variableValues">Start values, not used by MOPS</param>
		/// <returns>A solution for the model</returns>
		public Solution Solve(Model model, IDictionary<string, double> variableValues = null)
		{
			MOPSModelData md = new MOPSModelData();
			ModelStatus modelStatus = ModelStatus.Unknown;
			SolutionStatus solutionStatus = SolutionStatus.NoSolutionValues;
			// Measured wall time includes initialization, profile reading and model transfer.
			DateTime startTime = DateTime.Now;

			if (model == null)
				throw new ArgumentNullException("model");

			if (IsBusy)
				throw new InvalidOperationException("Solver is busy.");

			_model = model;
			// The finally block resets IsBusy even if a step throws.
			IsBusy = true;
			// An Abort of an earlier solve does not stop this one.
			IsAbortRequested = false;

			try
			{
				// These checks run before any native call, so rejected models never reach MOPS.
				if (!model.AreAllObjectivesLinear || !model.AreAllConstraintsLinear)
					throw new ApplicationException("MOPS can handle only linear models.");

				if (model.ObjectivesCount > 1)
					throw new ApplicationException("MOPS can only handle models with one objective.");

				// The order is fixed: ReadVariables builds the index map and bounds arrays that
				// ReadConstraints and PutModel rely on.
				InitMOPS();
				ReadProfile();
				ReadVariables(model, md);
				ReadConstraints(model, md);
				PutModel(md);
				OptimizeMOPS(md, out modelStatus, out solutionStatus);

				TimeSpan overallWallTime = DateTime.Now - startTime;

				Solution solution;
				if (solutionStatus == SolutionStatus.NoSolutionValues)
				{
					// There are no values to read, so MOPS is shut down here. GetSolution does
					// this in the other case.
					MOPSDLLFunctions.Finish();
					solution = new Solution(model.Name, overallWallTime, modelStatus, solutionStatus, null, null, null, null, 0);
				}
				else
				{
					solution = GetSolution(model, md, overallWallTime, modelStatus, solutionStatus);
				}
				return solution;
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion


		#region IAbortable + Events

		/// <summary>
		/// Sets a flag only. MOPS is asked to stop at its next callback during Optimize.
		/// </summary>
		public void Abort()
		{
			IsAbortRequested = true;
		}
	    #endregion
	}
}
