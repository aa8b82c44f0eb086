using System.ServiceModel;
using Optimization.Solver.Interfaces;

namespace Optimization.Interfaces
{
    /// <summary>
    /// Optimization solver interface.
    /// </summary>
    [ServiceContract(Namespace = "")]
    public interface ISolver : ICanSolve<Model, Solution>, IAbortable
    {
        /// <summary>
        /// Gets or sets a solver configuration object.
        /// </summary>
        /// <value>The configuration.</value>
        SolverConfiguration Configuration { [OperationContract] get; [OperationContract] set; }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        bool IsBusy { [OperationContract] get; }

        /// <summary>
        /// Clears the last solved model.
        /// </summary>
        [OperationContract]
        void ClearLastModel();
    }
}
