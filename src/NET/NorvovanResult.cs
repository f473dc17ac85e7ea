/*
 * Collects the errors and warnings of one operation as numbered entries in two lists that are
 * created on first use, so a result that nothing was written to reports zero counts and no
 * problems. Entries arrive through AddError and AddWarning, through AddReturnCode, which looks up
 * a localized label and files the code by its value, through AddException, which walks the
 * inner-exception chain, or by copying another result with Append; all of these end in AddEntry.
 * Readers cope with a missing list or a bad position by returning 0, false or null instead of
 * throwing, and ToString turns the entries into text, errors first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BririTec.NET
{
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanResult))]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("4C1F4F46-6F74-4438-BCE9-60B7F0BB690E")]
    public class NorvovanResult : COM.INorvovanResult
    {
        /// <summary>
        /// Stays null until AddError, Append or a call that files an error creates it; every reader
        /// checks for null first, so a null list is the normal state of a result without errors.
        /// </summary>
        protected List<COM.INorvovanResultEntry> ErrorList;
        /// <summary>
        /// Follows the same rule for warnings and is created by AddWarning or Append.
        /// </summary>
        protected List<COM.INorvovanResultEntry> WarningList;

        public NorvovanResult()
        {
            // nothing to do
        }

        //------------------------------------------------------------------------------
        // Exported interface
        //------------------------------------------------------------------------------
        public int PrimaryReturnCode
        {
            // An error always wins over warnings: with warning 10000 and then error 20005 filed,
            // the value is 20005; with only warnings it is the first warning's number, and with no
            // entries it is 0.
            get
            {
                if (HasErrors)
                {
                    return GetError(0).Number;
                }
                if (HasWarnings)
                {
                    return GetWarning(0).Number;
                }
                return 0;
            }
        }

        public bool HasErrors
        {
            get
            {
                return (ErrorCount > 0);
            }
        }
        /// <summary>
        /// Scans the errors in order and stops at the first entry with the given number, so
        /// duplicates make no difference; a result with no error list answers false.
        /// </summary>
        public bool HasError(int errorNumber)
        {
            if (ErrorList == null)
            {
                return false;
            }
            for (int pos = 0; pos < ErrorList.Count; pos++)
            {
                if (ErrorList[pos].Number == errorNumber)
                {
                    return true;
                }
            }
            return false;
        }


        public bool HasWarnings
        {
            get
            {
                return (WarningCount > 0);
            }
        }
        /// <summary>
        /// Works like HasError for warnings, with the same null and duplicate behaviour.
        /// </summary>
        public bool HasWarning(int warningNumber)
        {
            if (WarningList == null)
            {
                return false;
            }
            for (int pos = 0; pos < WarningList.Count; pos++)
            {
                if (WarningList[pos].Number == warningNumber)
                {
                    return true;
                }
            }
            return false;
        }


        public bool HasWarningsErrors
        {
            get
            {
                return (WarningCount > 0 || ErrorCount > 0);
            }
        }


        public bool NoErrors
        {
            get
            {
                return (ErrorCount == 0);
            }
        }


        public bool NoWarnings
        {
            get
            {
                return (WarningCount == 0);
            }
        }


        public bool NoWarningsErrors
        {
            get
            {
                return (WarningCount == 0 && ErrorCount == 0);
            }
        }


        /// <summary>
        /// A list that was never created counts as 0, so HasErrors, NoErrors and the combined flags
        /// also work on a fresh result.
        /// </summary>
        public int ErrorCount
        {
            get
            {
                try
                {
                    if (ErrorList != null)
                    {
                        return ErrorList.Count;
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }


        public int WarningCount
        {
            get
            {
                try
                {
                    if (WarningList != null)
                    {
                        return WarningList.Count;
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Returns the stored entry itself; a missing list or a position outside 0..ErrorCount-1
        /// gives null, because the indexer's exception is caught.
        /// </summary>
        public COM.INorvovanResultEntry GetError(int pos)
        {
            try
            {
                if (ErrorList != null)
                {
                    return ErrorList[pos];
                }
            }
            catch
            {
                // safeguard for errors
            }
            return null;
        }


        public COM.INorvovanResultEntry GetWarning(int pos)
        {
            try
            {
                if (WarningList != null)
                {
                    return WarningList[pos];
                }
            }
            catch
            {
                // safeguard for errors
            }
            return null;
        }


        /// <summary>
        /// The lists are emptied but stay allocated, so counts fall to 0 and later additions reuse
        /// them.
        /// </summary>
        public void ClearAll()
        {
            ClearError();
            ClearWarning();
        }


        public void ClearError()
        {
            if (ErrorList != null)
            {
                ErrorList.Clear();
            }
        }


        public void ClearWarning()
        {
            if (WarningList != null)
            {
                WarningList.Clear();
            }
        }
        /// <summary>
        /// A number of 0 or below, including the default, is stored as 20000; any other number is
        /// kept as given, even one below 20000, so the list an entry lands in depends on the method
        /// called, not on its number.
        /// </summary>
        public void AddError(string description, string source = null, int number = 0)
        {
            // Add problems as error
            if (ErrorList == null)
            {
                ErrorList = new List<COM.INorvovanResultEntry>();
            }
            // Error with return code 0 is an exception
            if (number <= 0)
            {
                number = 20000;
            }
            AddEntry(ErrorList, number, source, description);

        }

        /// <summary>
        /// Warnings default to 10000 in the same way: AddWarning("x") stores Number 10000, Source
        /// "" and Description "x".
        /// </summary>
        public void AddWarning(string description, string source = null, int number = 0)
        {
            // Add warning as warning
            if (WarningList == null)
            {
                WarningList = new List<COM.INorvovanResultEntry>();
            }
            if (number <= 0)
            {
                number = 10000;
            }
            AddEntry(WarningList, number, source, description);
        }


        /// <summary>
        /// Copies the other result's entries by reference, errors and then warnings, each in their
        /// original order, and creates both local lists even when there is nothing to copy. If
        /// subResult is null or its getters throw, copying stops at that point and an Exception
        /// return code plus the exception are filed.
        /// </summary>
        public void Append(COM.INorvovanResult subResult)
        {
            string source = "BririTec.NorvovanResult.Append()";
            // Create lists if needed
            if (ErrorList == null)
            {
                ErrorList = new List<COM.INorvovanResultEntry>();
            }
            if (WarningList == null)
            {
                WarningList = new List<COM.INorvovanResultEntry>();
            }
            try
            {
                for (int pos = 0; pos < subResult.ErrorCount; pos++)
                {
                    ErrorList.Add(subResult.GetError(pos));
                }
                for (int pos = 0; pos < subResult.WarningCount; pos++)
                {
                    WarningList.Add(subResult.GetWarning(pos));
                }
            }
            catch (Exception excpt)
            {
                this.AddReturnCode(COM.EnumNorvovanReturnCode.Exception, source);
                this.AddException(excpt);
            }
        }


        /// <summary>
        /// The numeric value of the code chooses the list: 20000 and above is an error, anything
        /// lower is a warning. The args fill the label text, such as the host and port string that
        /// SetCustomProxy passes; if the lookup throws, the enum name becomes the description and
        /// the lookup exception is filed after it.
        /// </summary>
        public void AddReturnCode(COM.EnumNorvovanReturnCode returnCode, string source, params object[] args)
        {
            try
            {
                int nret = (int)returnCode;
                string description = Library.Instance.language.Label(returnCode, args );
                if (nret >= 20000)
                {
                    this.AddError(description, source, nret );
                }
                else
                {
                    this.AddWarning(description, source, nret );
                }
            }
            catch (Exception excpt)
            {
                // The label could not be read: the code is filed under its name, with the
                // exception.
                if ((int)returnCode >= 20000)
                    this.AddError(returnCode.ToString(), source, (int)returnCode);
                else
                    this.AddWarning(returnCode.ToString(), source, (int)returnCode);
                this.AddException(excpt);
            }
        }


        /// <summary>
        /// Each exception becomes an error numbered 20000 that holds its Message and Source, and
        /// the method then recurses into InnerException, so an exception wrapping two nested ones
        /// yields three entries, outermost first.
        /// </summary>
        public void AddException(System.Exception exception)
        {
            try
            {
                this.AddError(exception.Message, exception.Source, 20000 );
                if (exception.InnerException != null)
                {
                    this.AddException(exception.InnerException);
                }
            }
            catch (Exception excpt)
            {
                this.AddReturnCode(COM.EnumNorvovanReturnCode.Exception, "BririTec.NorvovanResult.AddException()");
                this.AddException(excpt);
            }
        }


        /// <summary>
        /// Each entry becomes a header with the localized Error or Warning label, its number and
        /// its source, followed by the description and a blank line; entries whose description is
        /// empty or whitespace are left out of the text. With fullResult false the method returns
        /// after the first error, or after the first warning when there are no errors, even if that
        /// entry was left out, which gives an empty string.
        /// </summary>
        public string ToString(bool fullResult = true)
        {
            // Report all warnings and errors in a readable form
            string text = "";
            // Errors first
            if (this.ErrorCount > 0)
            {
                for (int pos = 0; pos < this.ErrorCount; pos++)
                {
                    COM.INorvovanResultEntry entry = this.GetError(pos);
                    string first = string.Format("*** {0} {1} *** {2}", Library.Instance.language.Label(COM.EnumNorvovanReturnCode.Error), entry.Number, string.IsNullOrWhiteSpace(entry.Source) ? "" : entry.Source);
                    if (!string.IsNullOrWhiteSpace(entry.Description))
                    {
                        text = text + first + "\n" + entry.Description + "\n\n";
                    }
                    if (!fullResult)
                    {
                        return text; // only first error
                    }
                }
            }
            // Then warnings
            if (this.WarningCount > 0)
            {
                for (int pos = 0; pos < this.WarningCount; pos++)
                {
                    COM.INorvovanResultEntry entry = this.GetWarning(pos);
                    string first = string.Format("--- {0} {1} --- {2}", Library.Instance.language.Label(COM.EnumNorvovanReturnCode.Warning), entry.Number, string.IsNullOrWhiteSpace(entry.Source) ? "" : entry.Source);
                    if (!string.IsNullOrWhiteSpace(entry.Description))
                    {
                        text = text + first + "\n" + entry.Description + "\n\n";
                    }
                    if (!fullResult)
                    {
                        return text; // only first warning
                    }
                }
            }
            // Result
            return text;
        }


        /// <summary>
        /// A null or empty source or description is stored as an empty string, so readers never
        /// meet null there; Position is not set here and keeps the entry's own default. If building
        /// or adding the entry fails, a substitute numbered 30000 with that exception's source and
        /// message goes to the error list, whichever list was passed, and any failure at that point
        /// is swallowed.
        /// </summary>
        protected void AddEntry(List<COM.INorvovanResultEntry> list, int number, string source, string description)
        {
            try
            {
                if (string.IsNullOrEmpty(source))
                {
                    source = "";
                }
                if (string.IsNullOrEmpty(description))
                {
                    description = "";
                }
                // Create a new entry
                COM.INorvovanResultEntry info = new NorvovanResultEntry();
                info.Number = number;
                info.Source = source;
                info.Description = description;
                list.Add(info);
            }
            catch (Exception excpt)
            {
                try
                {
                    // Create a new entry
                    COM.INorvovanResultEntry info = new NorvovanResultEntry();
                    info.Number = 30000;
                    info.Source = excpt.Source;
                    info.Description = excpt.Message;
                    this.ErrorList.Add(info);
                }
                catch
                {
                    // nothing to do in this tricky situation
                }
            }
        }
    }
}
