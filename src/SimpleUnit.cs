#region Using Directives

using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;

#endregion

namespace Optimization
{
    /// <summary>
    /// A basis raised to a power. Two units are equal only when both basis and power match.
    /// </summary>
    public class SimpleUnit : IEquatable<SimpleUnit>
    {
        #region 'Simple Unit' Properties

        public double Power { get; private set; }

        public IComparable Basis { get; private set; }

        public SimpleUnit(IComparable basis, double power = 1)
        {
            Power = power;
            Basis = basis;
        }

        #endregion Properties

        #region 'Simple Unit' Non-Static Operators

        public bool Equals(SimpleUnit other)
        {
            // Power is compared exactly, so 2 and 2.0000001 count as different units.
            if (object.Equals(other.Basis, Basis) && other.Power.Equals(Power))
                return true;

            return false;
        }

        public override string ToString()
        {
            string result;
            // A power of 1 is left unprinted, giving "m" rather than "m^1", while 2 prints as
            // "m^2".
            if (Power != 1)
                result = Basis + "^" + Power;
            else
                result = Basis.ToString();

            Contract.Ensures(result != null);
            return result;
        }

        #endregion Operators

        #region 'Simple Unit' Static Operators

        /// <summary>
        /// Addition is allowed only between equal units, and the result is the first operand
        /// unchanged.
        /// </summary>
        public static SimpleUnit operator +(SimpleUnit simpleUnit1, SimpleUnit simpleUnit2)
        {
            if (!simpleUnit1.Equals(simpleUnit2))
                throw new InvalidOperationException(string.Format("The types of the two provided units {0} and {1} are incompatible", simpleUnit1, simpleUnit2));

            return simpleUnit1;
        }
        #endregion
    }

    public class ComplexUnit
    {
        #region 'Complex Unit' Constructors

        //simplifies a complex unit
        public ComplexUnit(System.Collections.Generic.IEnumerable<SimpleUnit> numerator, System.Collections.Generic.IEnumerable<SimpleUnit> denominator)
        {
            // Both lists are merged and cancelled before being stored, so Numerator and
            // Denominator hold each basis at most once and never on both sides.
            var simplified = Simplify(numerator, denominator);
            Numerator = simplified.Item1;
            Denominator = simplified.Item2;
        }

        /// <summary>
        /// This overload stores the two units as given, with no merging or cancelling.
        /// </summary>
        public ComplexUnit(SimpleUnit numerator, SimpleUnit denominator)
        {
            Numerator = new System.Collections.Generic.List<SimpleUnit> { numerator };
            Denominator = new System.Collections.Generic.List<SimpleUnit> { denominator };
        }

        //takes in a list of units and returns a list of units
        //simplifies units by merging the powers of identical units
        private System.Collections.Generic.IEnumerable<SimpleUnit> Simplify(System.Collections.Generic.IEnumerable<SimpleUnit> inputList)
        {
            // Units are grouped by basis using the basis's own equality, and their powers are
            // summed. For example, m and m^2 become m^3. Order follows the first appearance of
            // each basis.
            var results =
                inputList.GroupBy(i => i.Basis)
                .Select(g => new SimpleUnit(g.Key, g.Sum(unit => unit.Power)));

            return results;
        }

        //takes in multiple lists of units (a numerator and a denominator) and returns two of the same lists (a new numerator and new denominator)
        //simplifies units by merging (for example) a numerator with Joules (just a basis) and denominator with Joules^2 to just Joules^1
        private System.Tuple<System.Collections.Generic.List<SimpleUnit>, System.Collections.Generic.List<SimpleUnit>> Simplify(System.Collections.Generic.IEnumerable<SimpleUnit> numerator, System.Collections.Generic.IEnumerable<SimpleUnit> denominator)
        {
            var newNumList = new System.Collections.Generic.List<SimpleUnit>();
            var newDenList = new System.Collections.Generic.List<SimpleUnit>();

            //get rid of duplicates
            var numeratorIntoBasisToPowerSum = Simplify(numerator);
            var denominatorIntoBasisToPowerSum = Simplify(denominator);

            //create the dictionary
            var denominatorList = (denominatorIntoBasisToPowerSum as System.Collections.Generic.IList<SimpleUnit> ?? denominatorIntoBasisToPowerSum.ToList());
            // Grouping has already made every basis unique, so ToDictionary cannot hit a duplicate
            // key here.
            var denominatorBasisToPower = denominatorList.ToDictionary(unit => unit.Basis, unit => unit.Power);

            var numeratorList = (numeratorIntoBasisToPowerSum as System.Collections.Generic.IList<SimpleUnit> ?? numeratorIntoBasisToPowerSum.ToList());
            var numeratorBasisToPower = numeratorList.ToDictionary(unit => unit.Basis, unit => unit.Power);

            foreach (var unit in numeratorList)
            {
                //same type and bigger {should be of equal powers -1, 0, 1; invariant}
                if (denominatorBasisToPower.ContainsKey(unit.Basis))
                {
                    // Bases in both lists are netted here. Numerator J^1 over denominator J^2
                    // gives nothing in the numerator and J^1 in the denominator. Equal powers fall
                    // through both branches, so the unit cancels out entirely.
                    if (unit.Power > denominatorBasisToPower[unit.Basis])
                        //merges the scalar
                        newNumList.Add(new SimpleUnit(unit.Basis, unit.Power - denominatorBasisToPower[unit.Basis]));
                    //merges the scalar and puts the identical item into the new unit with an updated magnitude
                    else if (unit.Power < denominatorBasisToPower[unit.Basis])
                        newDenList.Add(new SimpleUnit(unit.Basis, denominatorBasisToPower[unit.Basis] - unit.Power));
                }
                //stays in the numerator
                else if (unit.Power > 0)
                {
                    newNumList.Add(unit);
                }
                //flips the numerator
                else if (unit.Power < 0)
                {
                    // A negative power moves across the fraction bar as its positive counterpart,
                    // so m^-2 above becomes m^2 below.
                    newDenList.Add(new SimpleUnit(unit.Basis, unit.Power * -1));
                }
            }

            // Bases that also appear in the numerator were already netted in the loop above, so
            // only bases unique to the denominator are handled here.
            foreach (var unit in denominatorList)
            {
                //opposite type {should be 1/-1; invariant}
                if (!numeratorBasisToPower.ContainsKey(unit.Basis))
                {
                    //stays in the denominator
                    if (unit.Power > 0)
                    {
                        newDenList.Add(unit);
                    }
                    //flips the denominator
                    else if (unit.Power < 0)
                    {
                        // The same flip in the other direction, so s^-1 below becomes s^1 above.
                        newNumList.Add(new SimpleUnit(unit.Basis, unit.Power * -1));
                    }
                }
            }

            return new System.Tuple<System.Collections.Generic.List<SimpleUnit>, System.Collections.Generic.List<SimpleUnit>>(newNumList, newDenList);
        }
        #endregion Constructors

        #region 'Complex Unit' Properties

        public System.Collections.Generic.List<SimpleUnit> Numerator { get; private set; }

        public System.Collections.Generic.List<SimpleUnit> Denominator { get; private set; }

        #endregion Properties

        #region 'Complex Unit' Overridden Operators
        public override string ToString()
        {
            //(x + y) / (z)
            var stringBuilder = new StringBuilder();

            foreach (var unit in Numerator)
            {
                // Each unit is followed by " + ", and the three trailing characters are trimmed
                // after the loop. The output looks like "kg + m^2 / s^2".
                stringBuilder.Append(unit).Append(" + ");
            }
            //remove extraneous + sign
            if (Numerator.Count > 0) stringBuilder.Remove(stringBuilder.Length - 3, 3);

            stringBuilder.Append(" / ");

            foreach (var unit in Denominator)
            {
                stringBuilder.Append(unit).Append(" + ");
            }
            //remove extraneous + sign
            stringBuilder.Remove(stringBuilder.Length - 3, 3);

            var result = stringBuilder.ToString();

            Contract.Ensures(result != null);
            return result;
        }

        #endregion Overridden Operators
    }
}
