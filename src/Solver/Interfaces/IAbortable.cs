using System.ServiceModel;

namespace Optimization.Solver.Interfaces
{
    /// <summary>
    /// A plugable interface for stopping solvers.
    /// </summary>
    [ServiceContract]
    public interface IAbortable
    {
        /// <summary>
        /// A WCF operation, so a remote client can stop a running solve.
        /// </summary>
        [OperationContract]
        void Abort();
    }
}
