/*
 * Drives Microsoft Office through COM interop for a courseware application. It exports PowerPoint
 * slides to numbered JPEGs on a background task, converts Word documents to PDF in the temp
 * directory, and launches PowerPoint to open a deck after checking the registry for an
 * installation and the required add-ins. It also runs slide shows and controls them afterwards.
 * PlayPptSlideShow stores the show's application, presentation and settings in fields and
 * registers the presentation under its window handle. The navigation, video and click methods look
 * the show up by that handle, and DisposePpt releases it. Exports and the PDF conversion create
 * their own application objects, and OfficeTokenSource lets callers stop an export between slides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using Fenriro.Infrastructure.Common;
using Fenriro.Infrastructure.Common.Encryption;
using Fenriro.Infrastructure.Common.Entity;
using Fenriro.Infrastructure.Common.Helper;

namespace Fenriro.Infrastructure.MSOffice
{
    public class OfficeScanner
    {
        /// <summary>
        /// Set by PlayPptSlideShow; each new show overwrites these fields, while earlier
        /// presentations stay reachable through presentationsByHandle.
        /// </summary>
        private Application objApp;
        private Presentation objPresSet;
        private SlideShowSettings objSss;
        /// <summary>
        /// Holds the player last taken by a video method and is released by DisposePpt.
        /// </summary>
        private Player objPlayer;
        public String CourseWareMakingPath;
        /// <summary>
        /// Receives the current show position, the click count and the click index, raised after
        /// both slide changes and clicks.
        /// </summary>
        public Action<int, int, int> SlideShowNextSlide;
        public Action<bool> ClosePowerPoint;
        /// <summary>
        /// A cancelled source stays cancelled, so later exports also stop or never start unless a
        /// new source is assigned.
        /// </summary>
        public CancellationTokenSource OfficeTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Maps each slide show window handle returned by PlayPptSlideShow to its presentation; the
        /// indexer throws KeyNotFoundException for a handle never returned.
        /// </summary>
        private readonly Dictionary<IntPtr, Presentation> presentationsByHandle =
            new Dictionary<IntPtr, Presentation>();

        /// <summary>
        /// The path is used as a plain string prefix for export folders, so it should end with a
        /// directory separator.
        /// </summary>
        public OfficeScanner(string courseWareMakingPath)
        {
            this.CourseWareMakingPath = courseWareMakingPath;
        }

        public OfficeScanner()
        {
        }

        /// <summary>
        /// On success the entity's Path is replaced by the PDF path.
        /// </summary>
        public bool WordToPdf(FileEntity fileEntity)
        {
            return WordSaveAsPdf(fileEntity);
        }

        /// <summary>
        /// The existence and extension checks throw on the caller's thread before any task is
        /// created; the extension is compared case-insensitively, so ".PPTX" is accepted.
        /// </summary>
        private Task<bool> PowerPointToJpegExport(FileEntity fileEntity, int index, Action<int, int> progressEvent = null)
        {
            if (!File.Exists(fileEntity.Path))
            {
                throw new Exception("课件路径不存在!");
            }

            string extension = fileEntity.Path.GetFileExtension();
            if (extension.ToLowerInvariant() == ".ppt" || extension.ToLowerInvariant() == ".pptx")
            {
                // The token only keeps a task from starting if it is already cancelled; later
                // cancellation is seen inside the slide loop.
                return Task.Factory.StartNew(() => PowerPointExportJpg(fileEntity, index, progressEvent), OfficeTokenSource.Token);
            }

            throw new Exception("只支持OFFICE文件 !");
        }

        /// <summary>
        /// 转化成图片
        /// </summary>
        public Task<bool> PowerPointToJpeg(FileEntity fileEntity, int index, Action<int, int> progressEvent = null)
        {
            return PowerPointToJpegExport(fileEntity, index, progressEvent);
        }

        public Task<bool> PowerPointToJpeg(FileEntity fileEntity, Action<int, int> progressEvent = null)
        {
            // Index -1 selects every slide.
            return PowerPointToJpegExport(fileEntity, -1, progressEvent);
        }

        private bool PowerPointExportJpg(FileEntity fileEntity, int pageIndex, Action<int, int> progressEvent = null)
        {
            // Locals, as in WordSaveAsPdf, so an export leaves the slide show's objApp and objPresSet alone.
            var objApp = new ApplicationClass();
            Presentation objPresSet = null;
            try
            {
                // Opens read-only, untitled and without a window, so the user's copy is not locked
                // for editing and nothing is shown.
                objPresSet = objApp.Presentations.Open(fileEntity.Path,
                    MsoTriState.msoTrue, MsoTriState.msoTrue, MsoTriState.msoFalse);
                var slideCount = objPresSet.Slides.Count;

                // With CourseWareMakingPath "D:\make\" and Name "Lesson1" the folder is
                // "D:\make\Lesson1\", and slides land in it as 1.jpg, 2.jpg and so on.
                fileEntity.ImagePath = string.Format("{0}{1}{2}", CourseWareMakingPath, fileEntity.Name,
                    Path.DirectorySeparatorChar).CreateDirectory();
                // Pages records the full slide count even when a single slide is exported.
                fileEntity.Pages = slideCount;

                int num = 1; //记录是第几张图片
                if (pageIndex == -1)
                {
                    foreach (Slide tempSlide in objPresSet.Slides)
                    {
                        // Checked before each slide, so images already written stay on disk and
                        // finally still closes the deck.
                        if (OfficeTokenSource.IsCancellationRequested)
                        {
                            return false;
                        }

                        //将幻灯片保存为JPEG文件
                        tempSlide.Export(string.Format("{0}{1}.jpg", fileEntity.ImagePath, num
                           ), "JPG", 0, 0);

                        if (progressEvent != null)
                        {
                            // The arguments are total and done: a 12-slide deck reports (12,1)
                            // through (12,12).
                            progressEvent(slideCount, num);
                        }

                        num += 1;
                    }
                }
                else
                {
                    // Only slide pageIndex is exported, as <pageIndex>.jpg.
                    objPresSet.Slides[pageIndex].Export(string.Format("{0}{1}.jpg", fileEntity.ImagePath, pageIndex
                        ), "JPG", 0, 0);
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Error);
                return false;
            }
            finally
            {
                // The deck is closed on success, cancellation and failure; PowerPoint runs once, so it
                // is quit only when it holds no other presentation, such as a show or a deck being edited.
                objPresSet?.Close();
                if (objApp.Presentations.Count == 0)
                {
                    objApp.Quit();
                }
            }
        }

        private bool WordSaveAsPdf(FileEntity fileEntity)
        {
            // A leftover PDF of the same name is removed first so the file found afterwards comes
            // from this conversion.
            string fileName = IOHelper.TempDirectory() + IOHelper.GetFileName(fileEntity.Path) + ".pdf";

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // Registered before Word is created and revoked in finally, so the filter covers every
            // Word call in this method.
            MessageFilter.Register();
            // Word is hidden and alerts are suppressed so no dialog can block the automation.
            var objApp = new Microsoft.Office.Interop.Word.ApplicationClass()
            {
                Visible = false,
                DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone,
                Options =
                {
                    AlertIfNotDefault = false,
                }
            };
            try
            {
                Microsoft.Office.Interop.Word.Documents objDocuments = objApp.Documents;
                object objPath = fileEntity.Path;
                object missing = Type.Missing;
                Microsoft.Office.Interop.Word.Document objDocument = objDocuments.Open(ref objPath, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing);

                object objSaveAsFile = fileName;
                objDocument.SaveAs2(ref objSaveAsFile, Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                objDocument.Close(ref missing, ref missing, ref missing);

                Marshal.ReleaseComObject(objDocument);

                // Replaced only after a successful save, so a failure leaves the original path.
                fileEntity.Path = fileName;
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Error);
                return false;
            }
            finally
            {
                object saveOption = Type.Missing;
                object originalFormat = Type.Missing;
                object routeDocument = Type.Missing;

                // Word is quit on success and failure alike; the GC calls then run finalizers of
                // remaining COM wrappers before the filter is revoked.
                objApp.Quit(ref saveOption, ref originalFormat, ref routeDocument);
                Marshal.ReleaseComObject(objApp);
                GC.WaitForPendingFinalizers();
                GC.Collect();

                MessageFilter.Revoke();
            }
        }

        /// <summary>
        /// 用PowerPoint打开演示文稿
        /// </summary>
        /// <param name="authenticationPath"></param>
        /// <param name="filePath"></param>
        /// <param name="isEdit"></param>
        /// <param name="message"></param>
        public void OpenPptSlideShowWindow(string authenticationPath, string filePath, bool isEdit, out string message)
        {
            // message stays empty on success; every early return sets a user-facing message
            // instead of throwing.
            message = string.Empty;
            try
            {
                //判断用户操作系统版本
                RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    Environment.Is64BitOperatingSystem
                        ? RegistryView.Registry64
                        : RegistryView.Registry32);

                RegistryKey rkApp1_2013 =
                    localMachine.OpenSubKey(@"Software\Microsoft\Office\15.0\PowerPoint\InstallRoot");
                RegistryKey rkApp1_2016 =
                    localMachine.OpenSubKey(@"Software\Microsoft\Office\16.0\PowerPoint\InstallRoot");
                RegistryKey rkApp3 =
                    localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\powerpnt.exe");

                // Any one of the three keys is enough to continue; all three missing ends here.
                if (rkApp1_2013 == null && rkApp1_2016 == null && rkApp3 == null)
                {
                    message = "程序只支持MS OFFICE 2013 或 2016 ";
                    return;
                }

                var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
                    Environment.Is64BitOperatingSystem
                        ? RegistryView.Registry64
                        : RegistryView.Registry32);
                var officeAddIn = currentUser.OpenSubKey(@"Software\Microsoft\VSTO\SolutionMetadata");
                if (officeAddIn != null)
                {
                    List<string> addInNames = officeAddIn.GetValueNames().ToList();
                    // Both add-in names must appear among the value names; a missing
                    // SolutionMetadata key gets the same message as a missing first add-in.
                    if (!addInNames.Any(addIn => addIn.Contains("Fenriro.TeacherResearch.FenriroAddIn.vsto")))
                    {
                        message = "请安装示例教育 MS Office插件(点击右上角⚙ 插件安装)";
                        return;
                    }

                    if (!addInNames.Any(addIn => addIn.Contains("Fenriro.TeacherResearch.FenriroAuthentication.vsto")))
                    {
                        message = "请安装示例教育 MS office Authentication插件(点击右上角⚙ 插件安装)";
                        return;
                    }
                }
                else
                {
                    message = "请安装示例教育 MS Office插件(点击右上角⚙ 插件安装)";
                    return;
                }


                //执行app.exe文件
                string applicationName = "";
                // The executable folder is taken in priority order: the 15.0 key, then 16.0, then
                // App Paths; a missing Path value throws into the catch below.
                if (rkApp1_2013 != null)
                {
                    applicationName = rkApp1_2013.GetValue("Path").ToString();
                }
                else if (rkApp1_2016 != null)
                {
                    applicationName = rkApp1_2016.GetValue("Path").ToString();
                }
                else
                {
                    applicationName = rkApp3.GetValue("Path").ToString();
                }

                string encryptFileName = DESCryptoService.Encrypt(
                    IOHelper.GetFileName(filePath) + ".fenriro");
                // The marker's name is the encrypted file name plus ".fenriro", stripped of
                // characters invalid in file names, inside authenticationPath.
                string markerFilePath = authenticationPath + IOHelper.ClearInvalidFileName(encryptFileName);

                // The marker exists only while the deck is opened for editing; a read-only open
                // removes it.
                if (isEdit)
                {
                    IOHelper.CreateFile(markerFilePath, "");
                }
                else
                {
                    IOHelper.DeleteFile(markerFilePath);
                }

                Utils.WriteLog(new Exception(applicationName + "\\POWERPNT.EXE"), LogType.Info);
                // The file path is quoted so paths with spaces reach PowerPoint as one argument.
                Process.Start(
                    new ProcessStartInfo(applicationName + "\\POWERPNT.EXE", "\"" + filePath + "\"")
                );
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.Error);
                message = "PowerPoint 出现故障，请检查OFFICE 安装";
                // Any failure also kills every running POWERPNT process, not only one started
                // here.
                KillPpt();
            }
        }

        /// <summary>
        /// 播放幻灯片: runs the deck as a slide show and returns its window handle, which the
        /// navigation, video and click methods take; IntPtr.Zero if PowerPoint fails.
        /// </summary>
        /// <param name="filePath"></param>
        public IntPtr PlayPptSlideShow(string filePath)
        {
            try
            {
                objApp = new ApplicationClass();
                // Handlers are attached before the show runs so its first slide and its end are
                // reported.
                objApp.SlideShowNextSlide += ObjAppOnSlideShowNextSlide;
                objApp.SlideShowNextClick += ObjAppOnSlideShowNextClick;
                objApp.SlideShowEnd += pres => ClosePowerPoint?.Invoke(true);
                objPresSet = objApp.Presentations.Open(filePath,
                    MsoTriState.msoTrue, MsoTriState.msoTrue, MsoTriState.msoFalse);
                objSss = objPresSet.SlideShowSettings;
                objSss.Run();
                // The window handle exists only after Run, and it becomes the key every later
                // per-show call uses.
                var ptr = new IntPtr(objPresSet.SlideShowWindow.HWND);
                presentationsByHandle[ptr] = objPresSet;
                return ptr;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Error);
                // Fields set before the failure stay set; DisposePpt's null checks cope with that.
                return IntPtr.Zero;
            }
        }

        private void ObjAppOnSlideShowNextSlide(SlideShowWindow wn)
        {
            SlideShowNextSlide?.Invoke(wn.View.CurrentShowPosition ,wn.View.GetClickCount(), wn.View.GetClickIndex());
        }

        /// <summary>
        /// Clicks report the same triple as slide changes, so one callback tracks both.
        /// </summary>
        private void ObjAppOnSlideShowNextClick(SlideShowWindow wn, Effect mEffect)
        {
           SlideShowNextSlide?.Invoke(wn.View.CurrentShowPosition, wn.View.GetClickCount(), wn.View.GetClickIndex());
        }

        /// <summary>
        /// 关闭PowerPoint演示文稿
        /// </summary>
        public void DisposePpt()
        {
            // Slideshow objects are released before the presentation is closed, and cleared after,
            // so a failed open or a second call finds nothing to close.
            if (objPresSet != null)
            {
                GC.Collect(); // 强制对 收集所有代。
                GC.WaitForPendingFinalizers();
                if (objSss != null) Marshal.ReleaseComObject(objSss);
                if (objPlayer != null)
                    Marshal.ReleaseComObject(objPlayer);
                // objApp itself is neither quit nor released here.
                objPresSet.Close();
                Marshal.ReleaseComObject(objPresSet);
                objSss = null;
                objPlayer = null;
                objPresSet = null;
            }
        }

        /// <summary>
        /// 杀掉进程POWERPNT
        /// </summary>
        public void KillPpt()
        {
            // At most 40 passes: all POWERPNT processes are killed on the first pass that finds
            // any, then the loop spins until none remain or the passes run out, returning without
            // any result.
            int i = 40;
            //控制循环次数，以免等待时间过长  
            bool exited = false;
            //判断指定的进程是否还存在  
            bool killed = false;
            SpinWait sw=new SpinWait();
            while (!exited && i-- > 0)
            {
                //获取需要关闭的本进程名的进程  
                Process[] process = Process.GetProcessesByName("POWERPNT");
                //如果指定的进程存在时  
                if (process.Any())
                {
                    if (!killed)
                    {
                        foreach (var p in process)
                        {
                            p.Kill();
                            p.Dispose();
                        }

                        killed = true;
                    }

                    // SpinOnce moves from busy spinning to yielding and short sleeps as it is
                    // called repeatedly, so later passes wait longer.
                    sw.SpinOnce();
                }
                else
                {
                    exited = true;
                }
            }
        }

        #region 播放视频

        /// <summary>
        /// 检测当前幻灯片是否是视频
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public bool IsVideoSlide(IntPtr ptr)
        {
            // Every error, including an unknown handle, yields false.
            try
            {
                if (presentationsByHandle[ptr] == null)
                {
                    return false;
                }

                // Only the first media shape counts; looping is switched off and its player is
                // kept in objPlayer.
                foreach (Shape shape in presentationsByHandle[ptr].SlideShowWindow.View.Slide.Shapes)
                {
                    if (shape.Type == MsoShapeType.msoMedia)
                    {
                        shape.AnimationSettings.PlaySettings.LoopUntilStopped = MsoTriState.msoFalse;
                        objPlayer = presentationsByHandle[ptr].SlideShowWindow.View.Player(shape.Id);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="ptr"></param>
        public void PlayVideo(IntPtr ptr)
        {
            // An unknown handle throws to the caller here, since this method has no catch; the
            // null check covers only a handle mapped to null.
            if (presentationsByHandle[ptr] == null)
            {
                return;
            }

            // Every media shape on the current slide is played, and objPlayer ends up holding the
            // last one's player.
            foreach (Shape shape in presentationsByHandle[ptr].SlideShowWindow.View.Slide.Shapes)
            {
                if (shape.Type == MsoShapeType.msoMedia)
                {
                    objPlayer = presentationsByHandle[ptr].SlideShowWindow.View.Player(shape.Id);
                    objPlayer.Play();
                }
            }
        }

        /// <summary>
        /// 暂停视频
        /// </summary>
        /// <param name="ptr"></param>
        public void PauseVideo(IntPtr ptr)
        {
            if (presentationsByHandle[ptr] == null)
            {
                return;
            }

            // Pauses every media shape on the current slide, as PlayVideo plays them.
            foreach (Shape shape in presentationsByHandle[ptr].SlideShowWindow.View.Slide.Shapes)
            {
                if (shape.Type == MsoShapeType.msoMedia)
                {
                    objPlayer = presentationsByHandle[ptr].SlideShowWindow.View.Player(shape.Id);
                    objPlayer.Pause();
                }
            }
        }

        /// <summary>
        /// 视频幻灯片下一页
        /// </summary>
        /// <param name="ptr">句柄</param>
        public void NextSlide(IntPtr ptr)
        {
            try
            {
                // The window is activated first so it has focus when the show advances; errors are
                // dropped without logging.
                presentationsByHandle[ptr].SlideShowWindow.Activate();
                presentationsByHandle[ptr].SlideShowWindow.View.Next();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// 视频幻灯片上一页
        /// </summary>
        /// <param name="ptr">句柄</param>
        public void PreviousSlide(IntPtr ptr)
        {
            try
            {
                presentationsByHandle[ptr].SlideShowWindow.Activate();
                presentationsByHandle[ptr].SlideShowWindow.View.Previous();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Debug);
            }
        }

        /// <summary>
        /// 幻灯片定位
        /// </summary>
        /// <param name="ptr">句柄</param>
        /// <param name="pageIndex"></param>
        public void GotoSlide(IntPtr ptr, int pageIndex)
        {
            try
            {
                // The null-conditional skips a null mapping; the second argument restarts the
                // slide's animations.
                presentationsByHandle[ptr]?.SlideShowWindow.View.GotoSlide(pageIndex, MsoTriState.msoTrue);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Debug);
            }
        }

        #endregion

        public int CurrentSliderIndex()
        {
            // Uses the presentation of the last show played, not the per-handle dictionary; it throws
            // if no slideshow window exists.
            return objPresSet.SlideShowWindow.View.CurrentShowPosition;
        }

        public int GetClickCount(IntPtr ptr)
        {
            // Defaults of 1 and, below, 0 are returned when no show is found, so a missing show
            // reads as click count 1 and click index 0.
            int result = 1;
            try
            {
                if (presentationsByHandle[ptr] != null)
                {
                    result = presentationsByHandle[ptr].SlideShowWindow.View.GetClickCount();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Debug);
            }

            return result;
        }

        public int GetClickIndex(IntPtr ptr)
        {
            int result = 0;
            try
            {
                if (presentationsByHandle[ptr] != null)
                {
                    result = presentationsByHandle[ptr].SlideShowWindow.View.GetClickIndex();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Debug);
            }

            return result;
        }
    }
}
