using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Optimization.Interfaces;

namespace Optimization
{
    /// <summary>
    /// A VariableCollection is a template that allows for easy construction of <see cref="Variable"/>s representing
    /// different entities. Consider for example the decision of ordering a certain amount for each period, product and
    /// vendor. It is then natural to define a <see cref="Optimization.Variable">Variable</see> Order[p][t][v] which decodes
    /// the amount to order for product p in period t from vendor v. Using a VariableCollection with the appropriate sets, one
    /// can then get instances for a specific combination through indexation.
    /// </summary>
    /// <example>
    /// Below is shown two examples. The first creates a <see cref="Optimization.VariableCollection">VariableCollection</see>
    /// with a unique naming scheme for the variables in the collection. The second example shows how to create one that automatically
    /// keeps track of enumerations.
    /// <code>
    /// IEnumerable&lt;String&gt; periods = {"t0", "t1", "t2", "t3"};
    /// IEnumerable&lt;String&gt; products = {"Apples", "Bananas"};
    /// IEnumerable&lt;String&gt; vendors = {"SuperCompany", "MiniCompany"};
    /// 
    /// var n = NameGenerator("Order", ParamIndexers.Arg0, ParamIndexers.Arg1, ParamIndexers.Arg2);
    /// 
    /// var order = new VariableCollection(n, periods, products, vendors);
    /// </code>
    /// The above code creates a <see cref="Optimization.Variable">Variable</see> called &quot;Order_t0_Apples_SuperCompany&quot; for example.
    /// <code>
    /// IEnumerable&lt;String&gt; periods = {"t0", "t1", "t2", "t3"};
    /// IEnumerable&lt;String&gt; products = {"Apples", "Bananas"};
    /// IEnumerable&lt;String&gt; vendors = {"SuperCompany", "MiniCompany"};
    /// 
    /// var order = new VariableCollection(null, periods, products, vendors);
    /// </code>
    /// </example>
    public class UnitVariableCollection
    {

        /// <summary>
        /// Delegate describing functions that generates a unique name
        /// based on the parameters given. Do not use &#39;,&#39;!
        /// </summary>
        /// <param name="index">The parameter index.</param>
        /// <returns></returns>
        public delegate StringBuilder UniqueNameGenerator(params object[] index);

        /// <summary>
        /// Delegate describing functions that generates the lower bound
        /// based on the parameters
        /// </summary>
        /// <param name="index">The parameter index.</param>
        /// <returns></returns>
        public delegate double BoundGenerator(params object[] index);

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitVariableCollection" /> class with a unique
        /// naming scheme and the given lower and upper bounds, the given type, unit and based
        /// on the given sets.
        /// </summary>
        /// <param name="name">A unique name for the collection. This name will be used <remarks>in</remarks> the index of this collection.</param>
        /// <param name="lowerBound">The lower bound.</param>
        /// <param name="upperBound">The upper bound.</param>
        /// <param name="type">The variable type.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="sets">The sets.</param>
        public UnitVariableCollection(String name = null, double lowerBound = 0 , double upperBound = double.PositiveInfinity, VariableType  type = VariableType.Continuous, ComplexUnit unit = null, params IEnumerable[] sets)
        {
            // A params call with no sets passes an empty array, not null. A collection over zero
            // sets is therefore accepted; it has no combinations and takes only empty indices.
            if (sets == null)
            {
                throw new ArgumentNullException("You need to provide at least one set.");
            }

            // A fresh GUID keeps automatic variable names distinct between collections built
            // without a name.
            if (name == null)
            {
                name = Guid.NewGuid().ToString();
            }

            _name = name;
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _type = type;
            _sets = sets;
            // Keys are index arrays. Every params call builds a new array, so comparing by
            // reference would never hit the cache; the comparer given here decides when two
            // indices mean the same variable.
            _variables = new Dictionary<object[], UnitVariable>(new Common.ArrayEqualityComparer());
            _unit = unit;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitVariableCollection" /> class with a unique
        /// naming scheme, the given type, unit and based on the given sets. 
        /// </summary>
        /// <param name="uniqueNamegenerator">A function that generates 
        /// a unique name for each index based on its arguments. Do not
        /// use &#39;,&#39; in the name</param>
        /// <param name="lowerBoundGenerator">A function that generates 
        /// the lower bound for each amount based on its arguments.</param>
        /// <param name="upperBoundGenerator">A function that generates 
        /// the upper bound for each amount based on its arguments.</param>
        /// <param name="type">The variable type.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="sets">The sets.</param>
        public UnitVariableCollection(UniqueNameGenerator uniqueNamegenerator = null, BoundGenerator lowerBoundGenerator = null , BoundGenerator  upperBoundGenerator  = null, VariableType  type = VariableType.Continuous, ComplexUnit unit = null, params IEnumerable[] sets)
        {
            if (sets == null)
            {
                throw new ArgumentNullException("You need to provide at least one set.");
            }


            // Only one of _name and _uniqueNameGenerator is set; the indexer names each variable
            // from whichever is non-null.
            if (uniqueNamegenerator == null)
            {
                _name = Guid.NewGuid().ToString();
            }
            else
            {
                _uniqueNameGenerator = uniqueNamegenerator;
            }
            _lowerBoundGenerator = lowerBoundGenerator;
            _upperBoundGenerator = upperBoundGenerator;
            _type = type;
            _sets = sets;
            _variables = new Dictionary<object[], UnitVariable>(new Common.ArrayEqualityComparer());
            _unit = unit;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UnitVariableCollection" /> class with a unique
        /// naming scheme and the given lower and upper bounds, the given type unit and based
        /// on the given sets.
        /// </summary>
        /// <param name="uniqueNamegenerator">A function that generates 
        /// a unique name for each index based on its arguments. Do not
        /// use &#39;,&#39; in the name</param>
        /// <param name="lowerBound">The lower bound.</param>
        /// <param name="upperBound">The upper bound.</param>
        /// <param name="type">The variable type.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="sets">The sets.</param>
        public UnitVariableCollection(UniqueNameGenerator uniqueNamegenerator = null, double lowerBound = 0, double upperBound = double.PositiveInfinity, VariableType type = VariableType.Continuous, ComplexUnit unit = null, params IEnumerable[] sets)
        {
            if (sets == null)
            {
                throw new ArgumentNullException("You need to provide at least one set.");
            }


            if (uniqueNamegenerator == null)
            {
                _name = Guid.NewGuid().ToString();
            }
            else
            {
                _uniqueNameGenerator = uniqueNamegenerator;
            }
            _lowerBound = lowerBound;
            _upperBound = upperBound;
            _type = type;
            _sets = sets;
            _variables = new Dictionary<object[], UnitVariable>(new Common.ArrayEqualityComparer());
            _unit = unit;
        }



        /// <summary>
        /// Toggles whether or not to check whether indices provided are valid.
        /// </summary> 
        public Boolean IndexValidation
        {
            get { return _indexValidation; }
            set { _indexValidation = value; }
        }
        /// <summary>
        /// Validation is on by default.
        /// </summary>
        private Boolean _indexValidation = true;

        private readonly IEnumerable[] _sets;
        private readonly Dictionary<object[], UnitVariable> _variables;
        private readonly String _name;
        private double _lowerBound;
        private double _upperBound = double.PositiveInfinity;
        private readonly BoundGenerator _lowerBoundGenerator;
        private readonly BoundGenerator _upperBoundGenerator;
        private readonly VariableType _type;
        private readonly ComplexUnit _unit;
        private StringBuilder _nameStringBuilder;
        private readonly UniqueNameGenerator _uniqueNameGenerator; 
        #region *** Folds (for the back shifter operator) ***

        /// <summary>
        /// This is an iterator method, so the argument check runs on first enumeration, not at the
        /// call. Drop({a, b, c}, 1) yields b, c; dropping more than the length yields nothing.
        /// </summary>
        private static IEnumerable<T> Drop<T>(IEnumerable<T> list, long numToDrop)
        {
            if (numToDrop < 0)
            {
                throw new ArgumentException("Number to drop must be non-negative");
            }

            var iterator = list.GetEnumerator();
            var count = 0L;
            while (count < numToDrop && iterator.MoveNext()) count += 1;

            while (iterator.MoveNext()) yield return iterator.Current;
        }


        /// <summary>
        /// Lazily yields head followed by list: x prepended to (y, z) gives x, y, z.
        /// </summary>
        private static IEnumerable Concat(object head, IEnumerable list)
        {
            yield return head;
            foreach (var value in list)
            {
                yield return value;
            }
        }

        /// <summary>
        /// Combinations come out with the first set varying slowest: {t0, t1} by {A, B} gives t0 A,
        /// t0 B, t1 A, t1 B. The example sets of 4 periods, 2 products and 2 vendors give 16
        /// combinations.
        /// </summary>
        private static IEnumerable<IEnumerable> CrossProduct(IEnumerable<IEnumerable> lists)
        {
            // An empty list of sets, or a null first set, yields no combinations and ends the
            // recursion.
            if (lists == null || lists.FirstOrDefault() == null)
            {
                yield break;
            }

            var first = lists.First();

            // subProduct is lazy and is enumerated again for every element of first, so the rest
            // of the product is recomputed each time rather than stored.
            var subProduct = CrossProduct(Drop(lists, 1));

            // At the last set, with no sets remaining, each element of first forms a combination
            // on its own; this ends the recursion. An empty later set leaves no combinations.
            if (!Drop(lists, 1).Any())
            {
                // Assumes first.FirstOrDefault() != null)
                foreach (var cur in first)
                {
                    yield return new[] { cur };
                }
            }
            else
            {
                foreach (var cur in first)
                {
                    foreach (var product in subProduct)
                    {
                        yield return Concat(cur, product);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the values of the variables in this collection based on a string-double
        /// dictionary. The dictionary is indexed by the name of the variable and the
        /// value is the value to set each variable to.
        /// </summary>
        /// <param name="values">The values.</param>
        public void SetVariableValues(IDictionary<String, double> values)
        {
            // Only variables already created through the indexer or CreateAllVariables receive
            // values. A variable whose name is missing from values throws KeyNotFoundException;
            // extra keys are ignored.
            foreach (var v in this._variables.Values)
            {
                v.Value = values[v.Name];
            }
        }
        /// <summary>
        /// Creates all variables in this VariableCollection, which
        /// corresponds to the size of the cartesian product of the sets that were supplied at construction.
        /// </summary>
        /// <returns>IEnumerable of IVariable.</returns>
        public IEnumerable<IVariable> CreateAllVariables()
        {
            // Select is lazy, so variables are created only when the result is enumerated.
            // Enumerating again returns the cached variables, not new ones. Each combination
            // becomes an object array to match the indexer key.
            return CrossProduct(_sets).Select(indexCombination =>this[indexCombination.Cast<Object>().ToArray()]);
        }

        #region indexerproperty

        /// <summary>
        /// Gets the variables corresponding to the inputs.
        /// The length of the index is |_sets|, which each element being an index
        /// to the corresponding set.
        /// </summary>
        /// <param name="index">The parameter index.</param>
        public UnitVariable this[params object[] index]
        {
            get
            {
               
                UnitVariable v;
                // A cached variable is returned without validation, so indices are checked only
                // when a variable is first created.
                if (_variables.TryGetValue(index, out v))
                {
                    return v;
                }
                else
                {
                    // With validation off, an index of any length and any values is accepted and
                    // gets its own variable.
                    if (IndexValidation)
                    {
                        if (index.Length != _sets.Count())
                        {
                            throw new ArgumentOutOfRangeException(
                                "You need to provide as many indices as there are sets in this VariableCollection");
                        }

                        // Each index value is found by a linear scan with Equals, so validating
                        // one new variable costs up to the total size of the sets.
                        for (int i = 0; i < index.Length; i++)
                        {
                            var found = false;
                            foreach (var element in _sets[i])
                            {
                                if (element.Equals(index[i]))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new ArgumentException("The " + i + ". index with the value " + index[i] + " you provided is not in the corresponding set");
                            }
                        }
                    }

                    UnitVariable var = null;
                    // A generated name is used as given. Uniqueness is up to the generator, and
                    // SetVariableValues assigns the same value to variables that share a name.
                    if (_uniqueNameGenerator != null)
                    {
                        // User provided a names generator
                        if (_lowerBoundGenerator != null) // then lowerBoundGenerator
                        {
                            var = _upperBoundGenerator != null ? 
                                new UnitVariable(_uniqueNameGenerator(index).ToString(), _lowerBoundGenerator(index), _upperBoundGenerator(index), _type, _unit) 
                                : 
                                new UnitVariable(_uniqueNameGenerator(index).ToString(), _lowerBoundGenerator(index), _upperBound, _type, _unit);
                        }
                        else
                        {
                            var = _upperBoundGenerator != null ? 
                                new UnitVariable(_uniqueNameGenerator(index).ToString(), _lowerBound, _upperBoundGenerator(index), _type, _unit) 
                                : 
                                new UnitVariable(_uniqueNameGenerator(index).ToString(), _lowerBound, _upperBound, _type, _unit);
                        }
                    }
                    else
                    {
                        // Automatic names follow creation order, not the index. In a collection
                        // named Order, the first variable created is Order0 and the next Order1,
                        // whatever indices they have.
                        var = new UnitVariable(_name + _variables.Count, _lowerBoundGenerator != null ? _lowerBoundGenerator(index) : _lowerBound, _upperBoundGenerator != null ? _upperBoundGenerator(index) : _upperBound, _type, _unit);
                    }
                    // The caller's index array itself becomes the key, so an array passed
                    // explicitly must not be changed afterwards.
                    _variables.Add(index, var);                    
                    return var;
                }
            }
            
        }
        #endregion
    }
}
