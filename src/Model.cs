using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Optimization.Common;
using Optimization.Configuration;
using Optimization.Exporter;
using Optimization.Interfaces;
using Optimization.Operators;
using Optimization.Solver;
using Optimization.Solver.Interfaces;

namespace Optimization
{
    /// <summary>
    /// A model keeps attached solvers in step with it: each add, remove or bound and type change is
    /// forwarded to every registered solver while NotifySolversIfModelChanges is true.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Model : ICanRegisterSolvers, ICanTrackPropertyChangesInVariables,ICanTrackPropertyChangesInConstraints
    {
        internal HashSet<ICanManipulateANativeSolver> RegisteredSolvers { get; set; }
        /// <summary>
        /// Allows access to the Constraints collection.
        /// </summary>
        private Dictionary<string, Constraint> _constraints;

        private List<OperatorConstraint> _operatorConstraints; 
        private ModelBehavior _modelBehavior;
        private Dictionary<string, Objective> _objectives;
        private Dictionary<Dictionary<Variable, double>, SOSType> _sosvariables;
        private Dictionary<string, IVariable> _variables;
        private readonly LPReader _lpReader;
        private readonly List<IEnumerable<IEnumerable<Constraint>>> _orConstraints = new List<IEnumerable<IEnumerable<Constraint>>>(); 
        private static readonly ExpressionNormalizer Normalizer = new ExpressionNormalizer();
        public Model()
        {
            //Read app.config values
            var configSection = OptimizationConfigSection.Instance;

            // With no configuration section the model falls back to Auto. A section without a
            // model element throws. A behavior value other than "auto" or "manual"
            // (case-insensitive) leaves _modelBehavior unchanged.
            if (configSection != null)
            {
                if (configSection.ModelElement != null)
                {
                    if (configSection.ModelElement.Behavior.ToLower() == "auto")
                    {
                        _modelBehavior = ModelBehavior.Auto;
                    } else if (configSection.ModelElement.Behavior.ToLower() == "manual")
                    {
                        _modelBehavior = ModelBehavior.Manual;
                    }
                }
                else
                {
                    throw
                        new ArgumentException(
                            "If you configure the ModelBehavior in app.config, you need to provide a valid value: 'auto' or 'manual'");
                }
            }
            else
            {
                _modelBehavior = ModelBehavior.Auto;
            }
            
            _constraints = new Dictionary<string, Constraint>();
            _operatorConstraints = new List<OperatorConstraint>();
            _variables = new Dictionary<string, IVariable>();
            _sosvariables = new Dictionary<Dictionary<Variable, double>, SOSType>();
            _objectives = new Dictionary<string, Objective>();
            RegisteredSolvers = new HashSet<ICanManipulateANativeSolver>();
            // Notification is on by default, so solvers registered later receive every change
            // unless a caller turns it off.
            NotifySolversIfModelChanges = true;
            _lpReader = new LPReader(this);
        }

        
        [DataMember]
        public string Name { get; set; }
        public ModelBehavior ModelBehavior
        {
            get { return _modelBehavior; }
            set { _modelBehavior = value; }
        }

        public bool NotifySolversIfModelChanges { get; set; } 
        /// <summary>
        /// A read-only collection of all the variables in the model.
        /// </summary>
        public IEnumerable<IVariable> Variables
        {
            get
            {
                return _variables.Values;
            }
        }

        public IEnumerable<Dictionary<Variable, double>> SOS1Sets
        {
            get
            {
                return _sosvariables.Where(x => x.Value == SOSType.S1).Select(x => x.Key);
            }
        }

        public IEnumerable<Dictionary<Variable, double>> SOS2Sets
        {
            get
            {
                return _sosvariables.Where(x => x.Value == SOSType.S2).Select(x => x.Key);
            }
        }

        public IEnumerable<Dictionary<Variable, double>> SOS3Sets
        {
            get
            {
                return _sosvariables.Where(x => x.Value == SOSType.S3).Select(x => x.Key);
            }
        }

        /// <summary>
        ///  A read-only collection of all the constraints in the model.
        /// </summary>
        public IEnumerable<Constraint> Constraints
        {
            get
            {
                return _constraints.Values;
            }
        }

        /// <summary>
        /// A read-only collection of all the objective functions in the model.
        /// </summary>
        public IEnumerable<Objective> Objectives
        {
            get
            {
                return _objectives.Values;
            }
        }

        /// <summary>
        /// Count of the number of variables in the mode
        /// </summary>
        public int VariablesCount
        {
            get
            {
                return _variables.Count;
            }
        }
        /// <summary>
        /// Count of the number of constraints in the model
        /// </summary>
        public int ConstraintsCount
        {
            get
            {
                return _constraints.Count;
            }
        }

        /// <summary>
        /// Count of the number of objectives in the model
        /// </summary>
        public int ObjectivesCount
        {
            get
            {
                return _objectives.Count;
            }
        }

        /// <summary>
        /// Is <c>true</c> if all variables are binary. If not, <c>false</c> .
        /// </summary>
        public bool AreAllVariablesBinary {
            get {
                // Binary type alone is not enough: the bounds must also be exactly 0 and 1. An
                // empty model counts as all binary.
                return VariablesCount == _variables.Values.Where(x => x.Type == VariableType.Binary && x.LowerBound == 0 && x.UpperBound == 1).Count();
            }
        }

        /// <summary>
        /// Is <c>true</c> if all variables are integer. If not, <c>false</c> .
        /// </summary>
        public bool AreAllVariablesInteger {
            get {
                // Only continuous variables break this, so binary variables count as integer. An
                // empty model returns true.
                return 0 == _variables.Values.Where(x => x.Type == VariableType.Continuous).Count();
            }
        }

        /// <summary>
        /// Is <c>true</c> if all variables are continuous. If not, <c>false</c> .
        /// </summary>
        public bool AreAllVariablesContinuous
        {
            get
            {
                // Integer variables break this, binary ones too (Binary is Integer). An empty
                // model returns true.
                return 0 == _variables.Values.Where(x => x.Type == VariableType.Integer).Count();
            }
        }

        /// <summary>
        /// Is <c>true</c> if all Constraints are linear. If not, <c>false</c> .
        /// </summary>
        public bool AreAllConstraintsLinear {
            get { 
                return 0 == _constraints.Values.Where(x => x.Expression.isLinear == false).Count();
            }
        }

        /// <summary>
        /// Is <c>true</c> if all Objectives are linear. If not, <c>false</c> .
        /// </summary>
        public bool AreAllObjectivesLinear {
            get { 
                return 0 == _objectives.Values.Where(x => x.Expression.isLinear == false ).Count();
            }
        }

        public IEnumerable<IEnumerable<IEnumerable<Constraint>>> OrConstraints
        {
            get { return _orConstraints; }
        }

        /// <summary>
        /// Adds a variable to the model.
        /// </summary>
        /// <param name="variable"></param>
        public void AddVariable(IVariable variable)
        {
            // Names are the key, so a duplicate name throws here, before any solver is told or the
            // variable registers this model.
            _variables.Add(variable.Name, variable);

            if (NotifySolversIfModelChanges) {
                foreach (var registeredSolver in RegisteredSolvers) {
                    registeredSolver.AddVariable(variable);
                }
            }
            // The variable registers this model only while notification is on. Bound and type
            // changes on a variable added with notification off are therefore not forwarded.
            if (NotifySolversIfModelChanges && variable is ICanAsAVariableRegisterAModel)
            {
                (variable as ICanAsAVariableRegisterAModel).Register(this);
            }
        }

        public void AddVariable(string name, double lowerBound, double upperBound, VariableType type)
        {
            this.AddVariable(new Variable(name,lowerBound,upperBound,type));
        } 

        /// <summary>
        /// Adds a <c>Constraint</c> to the model.
        /// </summary>
        /// <param name="constraint"></param>
        public void AddConstraint(Constraint constraint,string name = null)
        {
            //Name the constraint to be added
            if (!string.IsNullOrEmpty(name))
            {
                // The name is applied before storing because the dictionary is keyed by
                // constraint.Name. A duplicate name throws before solvers are notified.
                constraint.Name = name;
            }

            //Save the constraint to the model
            _constraints.Add(constraint.Name, constraint);

            // Variables are added before the solvers are told of the constraint. In Auto mode, any
            // variable not yet known by name is added and forwarded to solvers as well.
            if (!(constraint.Expression is ConstantExpression))
            {
                automaticAddingOfVariables(constraint.Expression);
            }

            if (NotifySolversIfModelChanges) {
                foreach (var registeredSolver in RegisteredSolvers) {
                    registeredSolver.AddConstraint(constraint);
                }
            }
            if (NotifySolversIfModelChanges && constraint != null)
            {
                ((ICanAsAConstraintRegisterAModel)constraint).Register(this);
            }
        }

        public void AddConstraint(OperatorConstraint operatorConstraint)
        {
            // Operator constraints are only stored. They are not keyed by name, not forwarded to
            // solvers, and not scanned for variables.
            _operatorConstraints.Add(operatorConstraint);
        }

        public void AddConstraint(string name, double lowerBound, double upperBound, Expression expression)
        {
            this.AddConstraint(new Constraint(expression,name,lowerBound,upperBound,0),null);
        } 

        /// <summary>
        /// Adds a objective to the model.
        /// </summary>
        /// <param name="objective">The objective to be added to the model.</param>
        public void AddObjective(Objective objective)
        {
            _objectives.Add(objective.Name, objective);

            // A null or constant objective expression adds no variables. Unlike AddConstraint,
            // objectives are never forwarded to registered solvers.
            if(!object.Equals(objective.Expression, null) && !(objective.Expression is ConstantExpression))
            {
                automaticAddingOfVariables(objective.Expression);
            }
        }

        public void AddObjective(Expression expression, string name = null, ObjectiveSense sense = ObjectiveSense.Minimize) {
            if (name == null) {
                // The bracketed GUID gives each unnamed objective a distinct key, so repeated
                // calls do not collide in _objectives.
                name = "[" + Guid.NewGuid().ToString() + "]";
            }
            AddObjective(new Objective(expression, name, sense));
        }
        /// <summary>
        /// Addes an <code>IEnumerable</code> of variables the model. Indendet to be used with a HashSet.
        /// </summary>
        /// <param name="variables"></param>
        public void AddVariables(IEnumerable<IVariable> variables)
        {
            foreach (var variable in variables)
            {
                this.AddVariable(variable);
            }
        }

        /// <summary>
        /// Addes an <code>IEnumerable</code> of constraints the model. Indendet to be used with a HashSet.
        /// </summary>
        /// <param name="constraints"></param>
        public void AddConstraints(IEnumerable<Constraint> constraints)
        {
            foreach (var constraint in constraints)
            {
                this.AddConstraint(constraint);
            }
        }

        /// <summary>
        /// Adds the constraints of one group as alternatives to a set of constraints of another group.
        /// </summary>
        /// <param name="group1">All constraints of this group that will be added as alternatives to one of the constraints of the other group.</param>
        /// <param name="group2">All constraints of this group that will be added as alternatives to one of the constraints of the other group.</param>
        /// <param name="bigM">Big M</param>
        public void AddAlternativeConstraintGroups(IEnumerable<Constraint> group1, IEnumerable<Constraint> group2, double bigM) {
            // z1 and z2 are 0/1 switches. When z is 1 the bigM term vanishes and the original
            // bounds hold. When z is 0 the bound is loosened by bigM. Example with upper bound 5
            // and bigM 100: e - 100(1-z) <= 5, which gives e <= 105 when z = 0.
            Variable z1 = new Variable(null, 0, 1, VariableType.Integer);
            Variable z2 = new Variable(null, 0, 1, VariableType.Integer);

            // The lower bound is written as an upper bound on the negated expression, -e - M(1-z)
            // <= -L, so every generated row has only a finite upper bound.
            AddConstraints(group1.SelectMany(constraint => new List<Constraint>{
                new Constraint(-1 * constraint.Expression - bigM * (1-z1), null, Double.NegativeInfinity, constraint.LowerBound * -1, 0),
                new Constraint(constraint.Expression - bigM * (1-z1), null, Double.NegativeInfinity, constraint.UpperBound, 0)
            }));
            AddConstraints(group2.SelectMany(constraint => new List<Constraint>{
                new Constraint(-1 * constraint.Expression - bigM * (1-z2), null, Double.NegativeInfinity, constraint.LowerBound * -1, 0),
                new Constraint(constraint.Expression - bigM * (1-z2), null, Double.NegativeInfinity, constraint.UpperBound, 0)
            }));
            // At least one of the two groups must be enforced. Both may be enforced.
            AddConstraint(z1+z2 >= 1);
        }

        /// <summary>
        /// Adds a set of constraints as one alternative.
        /// </summary>
        /// <param name="constraints"> Set of constraints</param>
        public void AddAlternativeConstraints(IEnumerable<Constraint> constraints)
        {
            // Finite bounds on the variables are what allow a finite bigM to be derived from the
            // expression. Each variable needs the bound that its coefficient sign makes relevant.
            Contract.Requires(constraints.All(constraint => constraint.Expression.Terms.All(term => term.Factor > 0 ? term.Variable.UpperBound < Double.PositiveInfinity : term.Variable.LowerBound > Double.NegativeInfinity)), "The variables used in your constraints have to have finite bounds.");
            // A constraint must have at least one finite side; otherwise there is nothing to
            // switch.
            Contract.Requires(constraints.All(constraint => constraint.LowerBound == Double.NegativeInfinity ? constraint.UpperBound != Double.PositiveInfinity : true));

            List<Variable> variableList = new List<Variable>();
            foreach (var constraint in constraints)
            {
                AddAlternativeConstraints(constraint, variableList);
            }
            // All z switches collected in variableList are summed, so at least one alternative
            // constraint must hold.
            AddConstraint(Expression.Sum(variableList)>=1);
        }
        /// <summary>
        /// Adds multiple constraints that can be modelled as an or-constraint.
        /// </summary>
        /// <param name="constraints">A IEnuerable of constraints, where the inner IEnumerable contains the constraints and the outer Enumerable defines the or structure</param>
        public void AddOrConstraints(IEnumerable<IEnumerable<Constraint>> constraints) {
            // Or-constraints are only stored for later use. No variables, switches or solver rows
            // are created here.
            _orConstraints.Add(constraints);
        }

        /// <summary>
        /// Adds a set of constraints as one alternative.
        /// </summary>
        /// <param name="constraintBigMPairs">Dictionary where a constraint is the key and the corresponding value is the Big M that should be used with that constraint.</param>
        public void AddAlternativeConstraints(Dictionary<Constraint, double> constraintBigMPairs)
        {
            List<Variable> variableList = new List<Variable>();
            foreach (var constraintBigMPair in constraintBigMPairs)
            {
                AddAlternativeConstraints(constraintBigMPair.Key, variableList, constraintBigMPair.Value);
            }
            AddConstraint(Expression.Sum(variableList) >= 1);
        }

        /// <summary>
        /// Each call adds one new 0/1 switch to the shared list and one or two rows, one per finite
        /// side. A NaN bigM means the expression's own BigM is used.
        /// </summary>
        private void AddAlternativeConstraints(Constraint constraint, List<Variable> variableList, double bigM = double.NaN)
        {
            Variable z = new Variable(null, 0, 1, VariableType.Integer);
            variableList.Add(z);

            if (constraint.LowerBound != Double.NegativeInfinity)
            {
                var negatedExpression = ExpressionNormalizer.Visit(-1 * constraint.Expression);
                // The loosening is bigM + L (bigM defaults to the BigM of -e), so the relaxed row
                // becomes -e <= bigM, that is e >= -bigM. Example with L = -3 and bigM = 100:
                // -e - 97(1-z) <= 3, which gives -e <= 100 when z = 0.
                AddConstraint(new Constraint(ExpressionNormalizer.Visit(negatedExpression - ((Double.IsNaN(bigM) ? negatedExpression.BigM : bigM) + constraint.LowerBound) * (1 - z)), null, Double.NegativeInfinity, constraint.LowerBound * -1, 0));

            }
            if (constraint.UpperBound != Double.PositiveInfinity)
            {
                // The loosening is bigM - U (bigM defaults to the BigM of e), so the relaxed row
                // becomes e <= bigM. Example with U = 5 and bigM = 100: e - 95(1-z) <= 5, which
                // gives e <= 100 when z = 0.
                AddConstraint(new Constraint(ExpressionNormalizer.Visit(constraint.Expression - ((Double.IsNaN(bigM) ? constraint.Expression.BigM : bigM) - constraint.UpperBound) * (1 - z)), null, Double.NegativeInfinity, constraint.UpperBound, 0));
            }
        }

        /// <summary>
        /// Adds a objective to the model.
        /// </summary>
        /// <param name="objectives">The objective to be added to the model.</param>
        public void AddObjectives(IEnumerable<Objective> objectives)
        {
            foreach (var objective in objectives)
            {
                this.AddObjective(objective);
            }
        }

        /// <summary>
        /// Remove all variable, constraints and objective.
        /// </summary>
        public void Clear()
        {
            // Only the three named collections are emptied. SOS sets, or-constraints, operator
            // constraints and registered solvers are kept, and solvers are not told of the
            // clearing.
            _variables.Clear();
            _constraints.Clear();
            _objectives.Clear();
        }

        /// <summary>
        /// Checks if variable exist.
        /// </summary>
        /// <param name="name"></param>
        public bool ContainsVariable(string name)
        {
            return _variables.ContainsKey(name);
        }

        /// <summary>
        /// Checks if constraint exist.
        /// </summary>
        /// <param name="name"></param>
        public bool ContainsConstraint(string name)
        {
            return _constraints.ContainsKey(name);
        }

        /// <summary>
        ///  Checks if objective exist.
        /// </summary>
        /// <param name="name"></param>
        public bool ContainsObjective(string name)
        {
            return _objectives.ContainsKey(name);
        }

        /// <summary>
        /// Get the variable
        /// </summary>
        /// <param name="name"></param>
        public IVariable GetVariable(string name)
        {
            try
            {
                // A missing name returns null instead of throwing.
                return _variables[name];
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the constraint
        /// </summary>
        /// <param name="name"></param>
        public Constraint GetConstraint(string name)
        {
            try
            {
                return _constraints[name];
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the objective function.
        /// </summary>
        /// <param name="name"></param>
        public Objective GetObjective(string name)
        {
            try
            {
                return _objectives[name];
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Remove variables
        /// </summary>
        /// <param name="name"></param>
        public void RemoveVariable(string name)
        {
            try
            {
                // Solvers are told, and the variable unregisters this model, before it leaves the
                // dictionary, while _variables[name] can still be read.
                if (NotifySolversIfModelChanges) {
                    // A copy is walked, since a solver may unregister when told.
                    foreach (var registeredSolver in RegisteredSolvers.ToList()) {
                        registeredSolver.RemoveVariable(name);
                    }
                }
                if (_variables[name] is ICanAsAVariableRegisterAModel) {
                    ((ICanAsAVariableRegisterAModel)_variables[name]).Unregister(this);
                }

                _variables.Remove(name);
                
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
            }
        }
        /// <summary>
        /// Remove constraint
        /// </summary>
        public void RemoveConstraint(string name)
        {
            try
            {
                var constraint = _constraints[name];
                // A constraint with a constant expression is dropped from the model, but solvers
                // are not told and it does not unregister.
                if (_constraints.Remove(name) && !(constraint.Expression is ConstantExpression)) {
                    if (NotifySolversIfModelChanges) {
                        foreach (var registeredSolver in RegisteredSolvers) {
                            registeredSolver.RemoveConstraint(name);
                        }
                    }   
                    if (constraint != null) {
                        ((ICanAsAConstraintRegisterAModel)constraint).Unregister(this);
                    }
                    if (!object.Equals(constraint.Expression, null)) {
                        // In Auto mode the variables of the expression that no other
                        // constraint or objective still uses are removed by name.
                        automaticRemovingOfVariables(constraint.Expression);
                    }
                    
                }

            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Remove objective function.
        /// </summary>
        public void RemoveObjective(string name)
        {
            try
            {
                var objective = _objectives[name];
                // Objective removal is never forwarded to solvers. Only the variables of a
                // non-constant expression are removed, and only in Auto mode.
                if(_objectives.Remove(name) && !object.Equals(objective.Expression, null) && !(objective.Expression is ConstantExpression)) 
                {
                    automaticRemovingOfVariables(objective.Expression);
                }

            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Removes a list of variables.
        /// </summary>
        /// <param name="names"></param>
        public void RemoveVariables(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                this.RemoveVariable(name);
            }
        }

        /// <summary>
        /// Removes a list of constraints.
        /// </summary>
        /// <param name="names"></param>
        public void RemoveConstraints(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                this.RemoveConstraint(name);
            }
        }

        /// <summary>
        /// Removes a list of objectives.
        /// </summary>
        /// <param name="names"></param>
        public void RemoveObjectives(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                this.RemoveObjective(name);
            }
        }

        public void Load(Stream filestream, FileType fileType = FileType.MPS)
        {
            // File types other than LP and MPS are ignored, and the model stays unchanged.
            switch (fileType)
            {
                case FileType.LP:
                    new LPReader(this).LoadLP(filestream);
                    break;
                case FileType.MPS:
                    new MpsReader(this).LoadMps(filestream);
                    break;
            }
        }
        public void Write(Stream filestream, FileType fileType)
        {
            switch (fileType)
            {
                // LP is also the fallback for any file type not listed.
                case FileType.LP:
                default:
                    new LPExporter(filestream).Write(this);
                    break;
                case FileType.MPS:
                    new MPSExporter(filestream).Write(this);
                    break;
                case FileType.OSiL:
                    throw new NotSupportedException();
            }
        }

        public void AddSOS1(Dictionary<Variable, double> variables)
        {
            AddSOS(variables, SOSType.S1);
        }

        public void AddSOS2(Dictionary<Variable, double> variables)
        {
            AddSOS(variables, SOSType.S2);
        }

        public void AddSOS3(Dictionary<Variable, double> variables)
        {
            AddSOS(variables, SOSType.S3);
        }

        public IEnumerable<OperatorConstraint> OperatorConstraints { get { return _operatorConstraints; } }

        private void automaticAddingOfVariables(Expression expression)
        {
            if (_modelBehavior == ModelBehavior.Auto && !(expression is ConstantExpression))
            {
                IVariable foundVariable;
                foreach (var variable in expression.Variables)
                {
                    // Presence is decided by name only. A different variable object with an
                    // already used name is not added.
                    if (!_variables.TryGetValue(variable.Name, out foundVariable))
                    {
                        this.AddVariable(variable);
                    }
                }
            }
        }

        private void automaticRemovingOfVariables(Expression expression)
        {
            if (_modelBehavior == ModelBehavior.Auto && !(expression is ConstantExpression))
            {
                var used = new HashSet<string>(_constraints.Values.Select(c => c.Expression).Concat(_objectives.Values.Select(o => o.Expression))
                    .Where(e => !object.Equals(e, null)).SelectMany(e => e.Variables).Select(v => v.Name));
                this.RemoveVariables(expression.Variables.Select(x => x.Name).Where(name => !used.Contains(name)));
            }
        }

        public void AddSOS(Dictionary<Variable, double> variables, SOSType type)
        {
            // The set is copied, so later edits to the caller's dictionary do not change the
            // model. Keys compare by reference, so two sets with equal contents are both kept.
            _sosvariables.Add(variables.ToDictionary(x => x.Key, y => y.Value), type);
        }

        public static Expression Ceil(Expression expression) { return new Operators.Ceil(expression);}

        public static Expression Floor(Expression expression) { return new Operators.Floor(expression);}

        /// <summary>
        /// The default bigM of Double.MaxValue applies when the caller gives none.
        /// </summary>
        public static Expression Abs(Expression expression,double bigM = Double.MaxValue) { return new Operators.Abs(expression,bigM);}

        public static Expression Abs(Term expression, double bigM = Double.MaxValue) { return new Operators.Abs(expression, bigM); }

        public static Expression Min(IEnumerable<Expression> expressions, double bigM) { return new Operators.Min(expressions, bigM); }

        public static Expression Max(IEnumerable<Expression> expressions, double bigM) { return new Max(expressions, bigM); }


        void ICanRegisterSolvers.Unregister(ICanManipulateANativeSolver solver) {
            RegisteredSolvers.Remove(solver);
        }

        void ICanRegisterSolvers.Register(ICanManipulateANativeSolver solver) {
            RegisteredSolvers.Add(solver);
        }


        /// <summary>
        /// Always returns true; the value does not reflect what the solvers did.
        /// </summary>
        bool ICanTrackPropertyChangesInVariables.ChangeVariableLowerBound(string name, double lowerbound) {
            if (NotifySolversIfModelChanges) {
                foreach (var registeredSolver in RegisteredSolvers) {
                    registeredSolver.ChangeVariableLowerBound(name, lowerbound);
                }
            }
            return true;
        }

        bool ICanTrackPropertyChangesInVariables.ChangeVariableUpperBound(string name, double upperbound) {
            if (NotifySolversIfModelChanges) {
                foreach (var registeredSolver in RegisteredSolvers) {
                    registeredSolver.ChangeVariableUpperBound(name, upperbound);
                }
            }
            return true;
        }

        bool ICanTrackPropertyChangesInConstraints.ChangeConstraintLowerBound(string name, double lowerbound)
        {
            if (NotifySolversIfModelChanges)
            {
                foreach (var registeredSolver in RegisteredSolvers)
                {
                    registeredSolver.ChangeConstraintLowerBound(name, lowerbound);
                }
            }
            return true;
        }

        bool ICanTrackPropertyChangesInConstraints.ChangeConstraintUpperBound(string name, double upperbound)
        {
            if (NotifySolversIfModelChanges)
            {
                foreach (var registeredSolver in RegisteredSolvers)
                {
                    registeredSolver.ChangeConstraintUpperBound(name, upperbound);
                }
            }
            return true;
        }

        bool ICanTrackPropertyChangesInVariables.ChangeVariableType(string name, VariableType type) {
            if (NotifySolversIfModelChanges) {
                foreach (var registeredSolver in RegisteredSolvers) {
                    registeredSolver.ChangeVariableType(name, type);
                }
            }
            return true;
        }

        public Model DeepClone() {
            // The copy must not drive the original's solvers or be notified through the original's
            // variables, so both registrations are cleared on the copy.
            var clone = this.Clone();
            clone.RegisteredSolvers.Clear();
            foreach (var variable in clone.Variables.Where(variable => variable is Variable)) {
                ((Variable) variable).RegisteredModels.Clear();
            }
            return clone;
        }
    }
}
