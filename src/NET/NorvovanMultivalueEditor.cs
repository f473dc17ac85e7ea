/*
 * Tracks integer ids to add and remove for a multivalue field, using each id as its own key, and
 * writes the pending change as text. GetUpdateInfoString writes additions and removals as comma
 * lists joined by "|", with "0" standing for an empty list. When flagClear is set, only the
 * additions part is returned, as the complete new list.
 */
namespace BririTec.NET
{
    using BririTec.COM;
    using BririTec.Core;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComDefaultInterface(typeof(COM.INorvovanMultivalueEditor)), ClassInterface(ClassInterfaceType.None), Guid("4CF2B68B-84EE-460F-BE30-884B532DB11C"), ComVisible(true)]
    public class NorvovanMultivalueEditor : NorvovanBaseMultivalueEditor<int, int>, COM.INorvovanMultivalueEditor
    {
        internal override int GetValueKey(int idValue)
        {
            return idValue;
        }

        internal string GetUpdateInfoString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("");
            int num;
            // Example: additions 3 and 5 with no removals give "3,5|0"; with flagClear set and no
            // additions the result is "0".
            if (this.addDictionary.Count > 0)
            {
                for (num = 0; num < this.addDictionary.Count; num++)
                {
                    if (num > 0)
                    {
                        builder.Append(",");
                    }
                    builder.Append(this.addDictionary[this.addDictionary.Keys.ElementAt<int>(num)].ToString());
                }
            }
            else
            {
                builder.Append("0");
            }
            if (this.flagClear)
            {
                return builder.ToString();
            }
            StringBuilder builder2 = new StringBuilder();
            builder2.Append("");
            if (this.removeDictionary.Count > 0)
            {
                for (num = 0; num < this.removeDictionary.Count; num++)
                {
                    if (num > 0)
                    {
                        builder2.Append(",");
                    }
                    builder2.Append(this.removeDictionary[this.removeDictionary.Keys.ElementAt<int>(num)].ToString());
                }
            }
            else
            {
                builder2.Append("0");
            }
            return (builder.ToString() + "|" + builder2.ToString());
        }
    }
}
