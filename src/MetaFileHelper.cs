/*
 * Wraps the Win32 clipboard and GDI enhanced-metafile calls through P/Invoke, all working on
 * clipboard format 14, the enhanced metafile format. One pair of methods moves a Metafile onto and
 * off the clipboard, another checks whether that format is present, and SaveMetaFile writes a
 * Metafile to disk. Every method that succeeds in opening the clipboard closes it again before
 * returning. Handles are copied wherever ownership passes to the clipboard or to a new Metafile,
 * so each side can delete its own.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Fenriro.Infrastructure.MSOffice
{
    internal class MetaFileHelper
    {
        [DllImport("user32.dll")]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll")]
        static extern bool EmptyClipboard();
        [DllImport("user32.dll")]
        static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
        [DllImport("user32.dll")]
        static extern IntPtr GetClipboardData(uint uFormat);
        [DllImport("user32.dll")]
        static extern bool IsClipboardFormatAvailable(uint uFormat);
        [DllImport("user32.dll")]
        static extern bool CloseClipboard();
        /// <summary>
        /// Passing IntPtr.Zero as the file name makes a memory-based copy, which is how Put and Get
        /// duplicate handles.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern IntPtr CopyEnhMetaFile(IntPtr hemSrc,IntPtr hNull);
        /// <summary>
        /// The ANSI entry point with a file name writes the metafile to that path and returns a
        /// handle to it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFileA")]
        static extern IntPtr CopyEnhMetaFileA(IntPtr hemSrc, string filename);
        [DllImport("gdi32.dll")]
        static extern bool DeleteEnhMetaFile(IntPtr hem);


        /// <summary>
        /// hWnd becomes the clipboard owner; the result is true only when the clipboard accepted
        /// the copied metafile.
        /// </summary>
        public static bool PutEnhMetaFileOnClipboard(IntPtr hWnd,
        Metafile mf)
        {
            bool bResult = false;
            IntPtr hEMF, hEMF2;
            hEMF = mf.GetHenhmetafile();
            if (!hEMF.Equals(IntPtr.Zero))
            {
                // A copy is handed over because SetClipboardData takes ownership of the handle it
                // accepts, while hEMF is deleted at the end regardless.
                hEMF2 = CopyEnhMetaFile(hEMF, IntPtr.Zero);
                if (!hEMF2.Equals(IntPtr.Zero))
                {
                    if (OpenClipboard(hWnd))
                    {
                        if (EmptyClipboard())
                        {
                            IntPtr hRes = SetClipboardData(14 /*CF_ENHMETAFILE*/, hEMF2);
                            // SetClipboardData returns the handle it stored, so equality with
                            // hEMF2 is the success test.
                            bResult = hRes.Equals(hEMF2);
                        }
                        CloseClipboard();
                    }
                    // The clipboard owns the copy only once it has taken it.
                    if (!bResult) DeleteEnhMetaFile(hEMF2);
                }
                // The handle detached from mf is released on every path where it was non-zero.
                DeleteEnhMetaFile(hEMF);
            }
            return bResult;
        }
        public static Metafile GetEnhMetaFileOnClipboard(IntPtr hWnd)
        {
            if (OpenClipboard(hWnd))
            {
                uint format = 14/*CF_ENHMETAFILE*/;
                if (IsClipboardFormatAvailable(format))
                {
                    IntPtr hEMF, hEMF2;
                    hEMF = GetClipboardData(format);
                    // The clipboard is closed right after reading because the handle stays owned
                    // by the clipboard; only the copy below is kept.
                    CloseClipboard();
                    if (!hEMF.Equals(IntPtr.Zero))
                    {
                        hEMF2 = CopyEnhMetaFile(hEMF, IntPtr.Zero);
                        // The copy is owned by the returned Metafile, whose second argument makes
                        // it delete the handle when disposed.
                        return new Metafile(hEMF2, true);
                    }
                }
                else
                {
                    CloseClipboard();
                }
            }
            // Null covers both a clipboard that could not be opened and one without an enhanced
            // metafile.
            return null;
        }

        /// <summary>
        /// Returns false also when another window holds the clipboard open, not only when the
        /// format is absent.
        /// </summary>
        public static bool IsClipboardFormatAvailableFile(IntPtr hWnd)
        {
            if (OpenClipboard(hWnd))
            {
                bool available = IsClipboardFormatAvailable(14);
                CloseClipboard();
                return available;
            }

            return false;
        }

        public static bool SaveMetaFile(Metafile mf, string filename)
        {

            IntPtr hEMF, hEMF2;
            hEMF = mf.GetHenhmetafile();
            if (!hEMF.Equals(IntPtr.Zero))
            {
                   // CopyEnhMetaFileA writes the metafile to filename; the returned handle only
                   // signals success and is released at once, as is the handle GetHenhmetafile detached.
                   hEMF2 = CopyEnhMetaFileA(hEMF,filename);
                   DeleteEnhMetaFile(hEMF2);
                   DeleteEnhMetaFile(hEMF);
                // Only the handle's value is tested here; a zero handle means the file was not
                // written.
                if (hEMF2 != IntPtr.Zero)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

    
        }



    }
}
