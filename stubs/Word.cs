// Stand-in for Microsoft.Office.Interop.Word: Word does not run here, so these are the members
// that src/ calls, plain; opening a document says so.
using System;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone = 0
    }

    public enum WdSaveFormat
    {
        wdFormatPDF = 17
    }

    public class Options
    {
        public bool AlertIfNotDefault { get; set; }
    }

    public class ApplicationClass
    {
        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public Options Options { get; } = new Options();
        public Documents Documents { get; } = new Documents();

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }

    public class Documents
    {
        public Document Open(ref object fileName, ref object o1, ref object o2, ref object o3, ref object o4,
            ref object o5, ref object o6, ref object o7, ref object o8, ref object o9, ref object o10,
            ref object o11, ref object o12, ref object o13, ref object o14, ref object o15)
        {
            throw new NotSupportedException("Word does not run here");
        }
    }

    public class Document
    {
        /// <summary>
        /// Writes no file here, unlike Word, which saves the document in the given format.
        /// </summary>
        public void SaveAs2(ref object fileName, object fileFormat, params object[] options)
        {
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }

    public class Range
    {
        public void CopyAsPicture()
        {
        }
    }
}
