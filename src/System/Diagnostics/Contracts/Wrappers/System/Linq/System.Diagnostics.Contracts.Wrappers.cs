/*
 * Static wrapper classes placed in namespaces that mirror System, System.Linq,
 * System.Collections.Generic, System.IO, System.Text and a few project types. Each method checks
 * its arguments with Contract.Requires and then makes exactly one forwarded call to the real
 * member. Instance members take their receiver as the first parameter, named a. Property setters
 * and indexers appear as ordinary methods such as GetItem, SetItem and SetCurrentCulture. No state
 * is kept between calls. The only cross-calls are preconditions in the Enumerable wrapper, which
 * reuse its own Count and Any wrappers.
 */
namespace System.Diagnostics.Contracts.Wrappers.System.Linq
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Inside this namespace the bare name Enumerable binds to this class, not to
	/// System.Linq.Enumerable, so preconditions such as Enumerable.Count call these wrappers and
	/// get their null check first. Deferred operators such as Where, Select, Take, Skip, Concat,
	/// GroupBy and Union return the LINQ query unevaluated. Their predicates and selectors
	/// therefore run only when the caller enumerates the result.
	/// </summary>
	internal static class Enumerable
	{
		internal static global::System.Collections.Generic.IEnumerable<TSource> Distinct<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			// Contract.Requires is conditional on the CONTRACTS_FULL symbol, so this check and its
			// argument expression vanish from builds that do not define it. A null source then
			// reaches LINQ, which throws ArgumentNullException on its own.
			Contract.Requires((object)source!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Distinct<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		/// <summary>
		/// Builds the dictionary eagerly by running both selectors once per element. If two
		/// elements yield the same key, the LINQ call throws ArgumentException; that case is not
		/// checked here.
		/// </summary>
		internal static global::System.Collections.Generic.Dictionary<TKey, TElement> ToDictionary<TSource, TKey, TElement>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)keySelector!=null);
			Contract.Requires((object)elementSelector!=null);

			global::System.Collections.Generic.Dictionary<TKey, TElement> returnValue=(global::System.Linq.Enumerable.ToDictionary<TSource, TKey, TElement>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, TKey>)keySelector, (Func<TSource, TElement>)elementSelector));

			return returnValue;
		}

		/// <summary>
		/// Walks the whole sequence unless it is an ICollection. Single, Last and ElementAt call
		/// this wrapper in their preconditions, so those methods may enumerate the source one extra
		/// time.
		/// </summary>
		internal static int Count<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);

			int returnValue=(global::System.Linq.Enumerable.Count<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<TSource> Where<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)predicate!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Where<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, bool>)predicate));

			return returnValue;
		}

		/// <summary>
		/// There is no precondition on count, because LINQ accepts any value: zero or a negative
		/// count yields an empty sequence.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<TSource> Take<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, int count)
		{
			Contract.Requires((object)source!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Take<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (int)count));

			return returnValue;
		}

		internal static TSource Single<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);
			// The Count check runs before Single, so a lazy source is enumerated twice when
			// contracts are on. For example, a two-element list fails here instead of reaching the
			// InvalidOperationException that Single would throw.
			Contract.Requires(Enumerable.Count<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source)==1);

			TSource returnValue=(global::System.Linq.Enumerable.Single<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		internal static double Sum(global::System.Collections.Generic.IEnumerable<double> source)
		{
			Contract.Requires((object)source!=null);

			double returnValue=(global::System.Linq.Enumerable.Sum((global::System.Collections.Generic.IEnumerable<double>)source));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<TResult> Select<TSource, TResult>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, TResult> selector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)selector!=null);

			global::System.Collections.Generic.IEnumerable<TResult> returnValue=(global::System.Linq.Enumerable.Select<TSource, TResult>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, TResult>)selector));

			return returnValue;
		}

		/// <summary>
		/// Range yields count consecutive ints starting at start. For example, Range(5, 3) gives 5,
		/// 6, 7.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<int> Range(int start, int count)
		{
			Contract.Requires(count>=0);
			// The cast to long keeps the sum from overflowing. For start = int.MaxValue and count
			// = 1, the last value is int.MaxValue, which passes. With count = 2 the last value
			// would be int.MaxValue + 1, so the check fails.
			Contract.Requires(((long)start+count-1)<=int.MaxValue);

			global::System.Collections.Generic.IEnumerable<int> returnValue=(global::System.Linq.Enumerable.Range((int)start,(int)count));

			return returnValue;
		}

		internal static bool Any<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)predicate!=null);

			bool returnValue=(global::System.Linq.Enumerable.Any<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, bool>)predicate));

			return returnValue;
		}

		internal static TSource First<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);
			// Any with an always-true predicate stops after the first element. The precondition
			// therefore consumes at most one item, unlike the Count checks used elsewhere.
			Contract.Requires(Enumerable.Any<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, bool>)((x)=>{
				return true;
			}
			))==true);

			TSource returnValue=(global::System.Linq.Enumerable.First<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		internal static TSource Last<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);
			// Count > 0 walks the entire source just to prove it is non-empty, and Last then walks
			// it again.
			Contract.Requires(Enumerable.Count<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source)>0);

			TSource returnValue=(global::System.Linq.Enumerable.Last<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		/// <summary>
		/// As with Take, count is not checked: zero or a negative count skips nothing and returns
		/// every element.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<TSource> Skip<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, int count)
		{
			Contract.Requires((object)source!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Skip<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (int)count));

			return returnValue;
		}

		internal static TSource[] ToArray<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);

			TSource[] returnValue=(global::System.Linq.Enumerable.ToArray<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		internal static bool All<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)predicate!=null);

			bool returnValue=(global::System.Linq.Enumerable.All<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, bool>)predicate));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<TResult> SelectMany<TSource, TResult>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, global::System.Collections.Generic.IEnumerable<TResult>> selector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)selector!=null);

			global::System.Collections.Generic.IEnumerable<TResult> returnValue=(global::System.Linq.Enumerable.SelectMany<TSource, TResult>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, global::System.Collections.Generic.IEnumerable<TResult>>)selector));

			return returnValue;
		}

		internal static TSource ElementAt<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, int index)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires(0<=index);
			// The index must lie in [0, Count). For example, a three-element source accepts 0, 1
			// and 2, and rejects 3.
			Contract.Requires(index<Enumerable.Count<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			TSource returnValue=(global::System.Linq.Enumerable.ElementAt<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (int)index));

			return returnValue;
		}

		/// <summary>
		/// Compares elements with the default equality comparer for TSource. The value itself may
		/// be null.
		/// </summary>
		internal static bool Contains<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, TSource value)
		{
			Contract.Requires((object)source!=null);

			bool returnValue=(global::System.Linq.Enumerable.Contains<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (TSource)value));

			return returnValue;
		}

		internal static global::System.Collections.Generic.List<TSource> ToList<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);

			global::System.Collections.Generic.List<TSource> returnValue=(global::System.Linq.Enumerable.ToList<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		/// <summary>
		/// This overload passes each element's zero-based position to the selector as its second
		/// argument.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<TResult> Select<TSource, TResult>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, int, TResult> selector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)selector!=null);

			global::System.Collections.Generic.IEnumerable<TResult> returnValue=(global::System.Linq.Enumerable.Select<TSource, TResult>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, int, TResult>)selector));

			return returnValue;
		}

		internal static double Sum<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, double> selector)
		{
			Contract.Requires((object)source!=null);

			double returnValue=(global::System.Linq.Enumerable.Sum<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, double>)selector));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<TSource> Concat<TSource>(global::System.Collections.Generic.IEnumerable<TSource> first, global::System.Collections.Generic.IEnumerable<TSource> second)
		{
			Contract.Requires((object)first!=null);
			Contract.Requires((object)second!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Concat<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)first, (global::System.Collections.Generic.IEnumerable<TSource>)second));

			return returnValue;
		}

		/// <summary>
		/// Returns default(TSource) when no element matches, which is null for reference types and
		/// zero or false for value types.
		/// </summary>
		internal static TSource FirstOrDefault<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)predicate!=null);

			TSource returnValue=(global::System.Linq.Enumerable.FirstOrDefault<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, bool>)predicate));

			return returnValue;
		}

		/// <summary>
		/// Returns default(TSource) for an empty source instead of throwing, unlike First.
		/// </summary>
		internal static TSource FirstOrDefault<TSource>(global::System.Collections.Generic.IEnumerable<TSource> source)
		{
			Contract.Requires((object)source!=null);

			TSource returnValue=(global::System.Linq.Enumerable.FirstOrDefault<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)source));

			return returnValue;
		}

		/// <summary>
		/// Takes a non-generic IEnumerable. Each element is cast only as the result is enumerated,
		/// so an element of the wrong type throws InvalidCastException at that point, not here.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<TResult> Cast<TResult>(global::System.Collections.IEnumerable source)
		{
			Contract.Requires((object)source!=null);

			global::System.Collections.Generic.IEnumerable<TResult> returnValue=(global::System.Linq.Enumerable.Cast<TResult>((global::System.Collections.IEnumerable)source));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<global::System.Linq.IGrouping<TKey, TElement>> GroupBy<TSource, TKey, TElement>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)keySelector!=null);
			Contract.Requires((object)elementSelector!=null);

			global::System.Collections.Generic.IEnumerable<global::System.Linq.IGrouping<TKey, TElement>> returnValue=(global::System.Linq.Enumerable.GroupBy<TSource, TKey, TElement>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, TKey>)keySelector, (Func<TSource, TElement>)elementSelector));

			return returnValue;
		}

		internal static global::System.Collections.Generic.IEnumerable<global::System.Linq.IGrouping<TKey, TSource>> GroupBy<TSource, TKey>(global::System.Collections.Generic.IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			Contract.Requires((object)source!=null);
			Contract.Requires((object)keySelector!=null);

			global::System.Collections.Generic.IEnumerable<global::System.Linq.IGrouping<TKey, TSource>> returnValue=(global::System.Linq.Enumerable.GroupBy<TSource, TKey>((global::System.Collections.Generic.IEnumerable<TSource>)source, (Func<TSource, TKey>)keySelector));

			return returnValue;
		}


		/// <summary>
		/// Yields the distinct elements of first followed by those of second that were not already
		/// seen, using the default comparer.
		/// </summary>
		internal static global::System.Collections.Generic.IEnumerable<TSource> Union<TSource>(global::System.Collections.Generic.IEnumerable<TSource> first, global::System.Collections.Generic.IEnumerable<TSource> second)
		{
			Contract.Requires((object)first!=null);
			Contract.Requires((object)second!=null);

			global::System.Collections.Generic.IEnumerable<TSource> returnValue=(global::System.Linq.Enumerable.Union<TSource>((global::System.Collections.Generic.IEnumerable<TSource>)first, (global::System.Collections.Generic.IEnumerable<TSource>)second));

			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.Collections.Generic
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Wraps instance members of System.Collections.Generic.Dictionary. The indexer's getter and
	/// setter become GetItem and SetItem. The dictionary a itself has no precondition.
	/// </summary>
	[global::System.Serializable()]
	internal static class Dictionary<TKey, TValue>
	{
		internal static TValue GetItem(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key)
		{
			// Boxes the key before the reference test. A value-type TKey boxes to a non-null
			// object, so this check always passes for those keys.
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			// The indexer throws KeyNotFoundException for a missing key. Callers that cannot
			// guarantee presence use ContainsKey or TryGetValue instead.
			TValue returnValue=(a[(TKey)key]);

			return returnValue;
		}

		internal static void Add(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key, TValue value)
		{
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			// Add throws ArgumentException when the key already exists, whereas SetItem overwrites
			// the existing value.
			a.Add((TKey)key, (TValue)value);
		}

		internal static bool ContainsKey(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key)
		{
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			bool returnValue=(a.ContainsKey((TKey)key));

			return returnValue;
		}

		internal static void SetItem(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key, TValue value)
		{
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			a[(TKey)key]=(TValue)value;
		}

		internal static bool Remove(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key)
		{
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			// Returns false, without throwing, when the key is absent.
			bool returnValue=(a.Remove((TKey)key));

			return returnValue;
		}

		internal static bool TryGetValue(global::System.Collections.Generic.Dictionary<TKey, TValue> a, TKey key, out TValue value)
		{
			Contract.Requires(!object.ReferenceEquals((object)key, (object)null));

			// When the key is missing, the method returns false and value is set to
			// default(TValue).
			bool returnValue=(a.TryGetValue((TKey)key, out value));
			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.Threading
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Exposes the CurrentCulture and CurrentUICulture setters of a given Thread as methods, with a
	/// non-null culture required.
	/// </summary>
	internal static class Thread
	{
		internal static void SetCurrentCulture(global::System.Threading.Thread a, global::System.Globalization.CultureInfo value)
		{
			Contract.Requires((object)value!=null);

			a.CurrentCulture=(global::System.Globalization.CultureInfo)value;
		}


		internal static void SetCurrentUICulture(global::System.Threading.Thread a, global::System.Globalization.CultureInfo value)
		{
			Contract.Requires((object)value!=null);

			a.CurrentUICulture=(global::System.Globalization.CultureInfo)value;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Wraps string members. For instance methods the string a carries no null precondition, so a
	/// null a fails inside the forwarded call or inside a precondition that reads a.Length.
	/// </summary>
	[global::System.Serializable()]
	internal static class String
	{
		internal static bool StartsWith(string a, string value)
		{
			Contract.Requires((object)value!=null);

			// string.StartsWith(string) compares using the current culture, so its result can
			// change with the culture set on the thread.
			bool returnValue=(a.StartsWith((string)value));
			return returnValue;
		}

		internal static string Replace(string a, string oldValue, string newValue)
		{
			Contract.Requires((object)oldValue!=null);
			// string.Replace throws on an empty oldValue, hence the Length > 0 check. A null
			// newValue is allowed and removes every occurrence.
			Contract.Requires((oldValue.Length>0));

			string returnValue=(a.Replace((string)oldValue, (string)newValue));        
			return returnValue;
		}

		internal static string Substring(string a, int startIndex)
		{
			Contract.Requires((0<=startIndex));
			// startIndex may equal a.Length, which returns an empty string. For example, "abc"
			// with startIndex 3 gives "".
			Contract.Requires((startIndex<=a.Length));

			string returnValue=(a.Substring((int)startIndex));
			return returnValue;
		}

		internal static bool Contains(string a, string value)
		{
			Contract.Requires((object)value!=null);

			// string.Contains(string) performs an ordinal, case-sensitive search.
			bool returnValue=(a.Contains((string)value));
			return returnValue;
		}

		internal static int IndexOf(string a, string value, StringComparison comparisonType)
		{
			Contract.Requires((object)value!=null);
			// Enum.IsDefined rejects integers cast to StringComparison that have no named member,
			// such as (StringComparison)99.
			Contract.Requires(Enum.IsDefined(typeof(StringComparison), (object)comparisonType));

			int returnValue=(a.IndexOf((string)value, (StringComparison)comparisonType));
			return returnValue;
		}

		/// <summary>
		/// Null entries in args are treated as empty strings by string.Concat.
		/// </summary>
		internal static string Concat(params object[] args)
		{
			Contract.Requires((object)args!=null);

			string returnValue=(string.Concat((object[])args));
			return returnValue;
		}

		/// <summary>
		/// The format may reference only {0} and {1}. A placeholder such as {2} makes string.Format
		/// throw FormatException.
		/// </summary>
		internal static string Format(string format, object arg0, object arg1)
		{
			Contract.Requires((object)format!=null);

			string returnValue=(string.Format((string)format, (object)arg0, (object)arg1));
			return returnValue;
		}

		internal static string Substring(string a, int startIndex, int length)
		{
			Contract.Requires((0<=startIndex));
			Contract.Requires((0<=length));
			Contract.Requires((startIndex<=a.Length));
			// Together these keep the range inside the string. For a five-character string,
			// startIndex 3 with length 2 passes (3 <= 5 - 2), while length 3 fails (3 > 2).
			Contract.Requires((startIndex<=(a.Length-length)));

			string returnValue=(a.Substring((int)startIndex, (int)length));
			return returnValue;
		}

		/// <summary>
		/// When totalWidth is not greater than a.Length, the original string comes back unchanged.
		/// For example, "ab" padded to width 5 with '.' gives "ab...".
		/// </summary>
		internal static string PadRight(string a, int totalWidth, char paddingChar)
		{
			Contract.Requires((totalWidth>=0));

			string returnValue=(a.PadRight((int)totalWidth, (char)paddingChar));
			return returnValue;
		}

		/// <summary>
		/// Pads on the left instead: "ab" padded to width 5 with '.' gives "...ab".
		/// </summary>
		internal static string PadLeft(string a, int totalWidth, char paddingChar)
		{
			Contract.Requires((totalWidth>=0));

			string returnValue=(a.PadLeft((int)totalWidth, (char)paddingChar));
			return returnValue;
		}

		internal static string Remove(string a, int startIndex, int count)
		{
			Contract.Requires((startIndex>=0));
			Contract.Requires((count>=0));
			// The removed span must end within the string. For example, "hello" with startIndex 1
			// and count 3 removes "ell" and returns "ho".
			Contract.Requires(((startIndex+count)<=a.Length));

			string returnValue=(a.Remove((int)startIndex, (int)count));
			return returnValue;
		}

		/// <summary>
		/// Forwards to the same string.PadRight call as PadRight, under the same precondition.
		/// </summary>
		internal static string PadRightWith(string a, int totalWidth, char paddingChar)
		{
			Contract.Requires((totalWidth>=0));

			string returnValue=(a.PadRight((int)totalWidth, (char)paddingChar));
			return returnValue;
		}

		/// <summary>
		/// Forwards to the same string.PadLeft call as PadLeft, under the same precondition.
		/// </summary>
		internal static string PadLeftWith(string a, int totalWidth, char paddingChar)
		{
			Contract.Requires((totalWidth>=0));

			string returnValue=(a.PadLeft((int)totalWidth, (char)paddingChar));
			return returnValue;
		}

		internal static string Concat(params string[] values)
		{
			Contract.Requires((object)values!=null);

			// Array covariance lets string[] convert to object[], which selects
			// string.Concat(params object[]). Null entries again become empty strings.
			string returnValue=(string.Concat((object[])values));
			return returnValue;
		}
	}

	[global::System.Serializable()]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal static class Double
	{
		internal static double Parse(string s)
		{
			Contract.Requires((object)s!=null);

			// double.Parse reads s with the current culture's number format, so a string such as
			// "1.5" may or may not parse depending on that culture. Non-numeric text throws
			// FormatException.
			double returnValue=(double.Parse((string)s));
			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.Collections.Generic
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Wraps List instance members. The indexer getter becomes GetItem.
	/// </summary>
	[global::System.Serializable()]
	internal static class List<T>
	{
		internal static void AddRange(global::System.Collections.Generic.List<T> a, global::System.Collections.Generic.IEnumerable<T> collection)
		{
			Contract.Requires((object)collection!=null);

			// Appends the items in the enumeration order of collection.
			a.AddRange((global::System.Collections.Generic.IEnumerable<T>)collection);
		}


		internal static T GetItem(global::System.Collections.Generic.List<T> a, int index)
		{
			Contract.Requires((index>=0));
			// Casting to ICollection<T> reads the same Count as the list. For three items, the
			// valid indexes are 0 to 2.
			Contract.Requires((index<((global::System.Collections.Generic.ICollection<T>)a).Count));

			T returnValue=(a[(int)index]);
			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.Common
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	/// <summary>
	/// Forwards to the project's Common.ExtensionMethods after checking only that the arguments are
	/// non-null.
	/// </summary>
	internal static class ExtensionMethods
	{
		internal static void ForEach<T>(global::System.Collections.Generic.IEnumerable<T> source, Action<T> action)
		{
			Contract.Requires((object)action!=null);
			Contract.Requires((object)source!=null);

			global::Common.ExtensionMethods.ForEach<T>((global::System.Collections.Generic.IEnumerable<T>)source, (Action<T>)action);
		}


		internal static double MultiplyElements(global::System.Collections.Generic.IEnumerable<double> source)
		{
			Contract.Requires((object)source!=null);

			double returnValue=(global::Common.ExtensionMethods.MultiplyElements((global::System.Collections.Generic.IEnumerable<double>)source));
			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.Text
{
	using Contract = global::System.Diagnostics.Contracts.Contract;


	[global::System.Serializable()]
	internal static class StringBuilder
	{
		/// <summary>
		/// StringBuilder.Remove changes a in place and returns that same builder, so the caller can
		/// chain further calls on the result.
		/// </summary>
		internal static global::System.Text.StringBuilder Remove(global::System.Text.StringBuilder a, int startIndex, int length)
		{
			Contract.Requires((0<=startIndex));
			Contract.Requires((0<=length));
			// For a builder of length 10, startIndex 7 with length 3 passes, while length 4 would
			// run past the end and fails.
			Contract.Requires((startIndex+length<=a.Length));

			global::System.Text.StringBuilder returnValue=(a.Remove((int)startIndex, (int)length));

			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	[global::System.Serializable()]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal static class Nullable<T> where T : struct
	{
		/// <summary>
		/// Reading Value on a Nullable without a value throws InvalidOperationException, so the
		/// precondition requires HasValue first.
		/// </summary>
		internal static T GetValue(ref global::System.Nullable<T> a)
		{
			Contract.Requires(a.HasValue);

			T returnValue=(a.Value);
			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.IO
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	internal static class Path
	{
		internal static string GetFullPath(string path)
		{
			Contract.Requires((object)path!=null);

			// A relative path is resolved against the process's current directory.
			string returnValue=(global::System.IO.Path.GetFullPath((string)path));

			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	internal static class Environment
	{
		internal static string GetEnvironmentVariable(string variable)
		{
			Contract.Requires((object)variable!=null);

			// Returns null when the variable is not set in the environment.
			string returnValue=(global::System.Environment.GetEnvironmentVariable((string)variable));

			return returnValue;
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.Text
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	[global::System.Serializable()]
	internal static class Encoding
	{
		internal static byte[] GetBytes(global::System.Text.Encoding a, string s)
		{
			Contract.Requires((object)s!=null);

			// The encoding a decides the byte count. For example, a non-ASCII character can occupy
			// one or several bytes depending on the encoding.
			return a.GetBytes((string)s);
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.System.IO
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	[global::System.Serializable()]
	internal static class Stream
	{
		internal static void Write(global::System.IO.Stream a, byte[] buffer, int offset, int count)
		{
			Contract.Requires((object)buffer!=null);
			Contract.Requires((offset>=0));
			Contract.Requires((count>=0));
			// Since count is at least 0, this check also bounds offset to at most buffer.Length.
			// For example, a 10-byte buffer with offset 4 allows count up to 6, and count 7 fails.
			Contract.Requires((count<=(buffer.Length-offset)));
			
			a.Write((byte[])buffer, (int)offset, (int)count);
		}
	}
}

namespace System.Diagnostics.Contracts.Wrappers.Optimization.Interfaces
{
	using Contract = global::System.Diagnostics.Contracts.Contract;

	static internal class IExpressionVisitor<T>
	{
		/// <summary>
		/// Forwards a non-null expression to the visitor a and returns whatever that visitor
		/// produces.
		/// </summary>
		internal static T Visit(global::Optimization.Interfaces.IExpressionVisitor<T> a, global::Optimization.Expression exp)
		{
			Contract.Requires((object)exp!=null);

			return a.Visit((global::Optimization.Expression)exp);
		}
	}
}
