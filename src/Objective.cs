using System;
using System.Runtime.Serialization;

namespace Optimization
{
    /// <summary>
    ///     An objective function of a <see cref="Model" />: an expression to minimise or maximise.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Objective
    {
        public Objective(Expression expression, string name = null, ObjectiveSense sense = ObjectiveSense.Minimize)
        {
            Expression = expression;
            Name = name;
            Sense = sense;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Expression Expression { get; set; }

        [DataMember]
        public ObjectiveSense Sense { get; set; }
    }
}
