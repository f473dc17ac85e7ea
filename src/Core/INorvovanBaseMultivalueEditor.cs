/*
 * Declares a generic editor for a multivalued field, hidden from COM. Values are added, removed or
 * replaced singly, by INorvovanBaseList or by array. The editor also has a clear flag and a reset
 * of update information.
 */
using System.Runtime.InteropServices;
namespace BririTec.Core
{
	[ComVisible(false)]
	public interface INorvovanBaseMultivalueEditor<TKey, TValue>
	{
		bool FlagClear { get; }
		void ResetUpdateInfo();
		void RemoveAllValues();
		void RemoveValue(TValue value);
		void AddValue(TValue value);
		void ReplaceValue(TValue valueToRemove, TValue valueToAdd);
		void ReplaceAllWithValue(TValue value);
		void AddValues(INorvovanBaseList<TValue> valueList);
		void RemoveValues(INorvovanBaseList<TValue> valueList);
		void ReplaceValues(INorvovanBaseList<TValue> valueListToRemove, INorvovanBaseList<TValue> valueListToAdd);
		void ReplaceAllWithValues(INorvovanBaseList<TValue> valueList);
		/// <summary>
		/// The array overloads mirror the list overloads above, so each bulk operation accepts
		/// either form.
		/// </summary>
		void RemoveValues(TValue[] valueArray);
		void AddValues(TValue[] valueArray);
		void ReplaceValues(TValue[] valueArrayToRemove, TValue[] valueArrayToAdd);
		void ReplaceAllWithValues(TValue[] valueArray);
	}
}
