/*
 * Materializes LINQ queries into a list, the first row or the last row while holding
 * IxnovikDatabase.Lock, so reading a query built from Table<T>() does not use the shared
 * connection alongside other locked calls.
 */
using System.Linq;
using System.Collections.Generic;

using SQLite;

namespace Ixnovik.Core.DataModel {
	public static class ITableQueryProxyExtensions {

		public static List<T> Evaluate<T> (this TableQuery<T> query) where T : new () {
			lock ( IxnovikDatabase.Lock ) {
				return query.ToList ();
			}
		}

		public static List<T> Evaluate<T> (this IEnumerable<T> query) where T : new () {
			lock ( IxnovikDatabase.Lock ) {
				return query.ToList ();
			}
		}

		public static List<T> Evaluate<T> (this IOrderedEnumerable<T> query) where T : new () {
			lock ( IxnovikDatabase.Lock ) {
				return query.ToList ();
			}
		}

		/// <summary>
		/// Returns default(T) when no row matches.
		/// </summary>
		public static T EvaluateOne<T> (this TableQuery<T> query) where T : new () {
			lock ( IxnovikDatabase.Lock ) {
				return query.FirstOrDefault<T> ();
			}
		}

		public static T EvaluateLastOne<T> (this TableQuery<T> query) where T : new () {
			lock ( IxnovikDatabase.Lock ) {
				return query.LastOrDefault<T> ();
            }
		}
	}
}
