// Stand-in for the server-side WCF attribute ServiceBehavior and InstanceContextMode (not in the
// System.ServiceModel.Primitives package). It only marks a class; nothing here hosts a service.
namespace System.ServiceModel
{
    public enum InstanceContextMode
    {
        PerSession,
        PerCall,
        Single
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; }
    }
}
