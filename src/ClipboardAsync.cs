/*
 * Renders a Word range to a JPEG file by way of the clipboard. The static GetDataObject starts a
 * worker on a dedicated STA thread and waits for it to finish. The worker copies the range as a
 * picture and reads the enhanced metafile back through MetaFileHelper. It then draws the metafile
 * onto a white bitmap and saves it as <index>.jpg under the entity's ImagePath. The clipboard data
 * object is returned on success, and null if the picture format was absent or any step threw; each
 * call uses its own worker, so results are never shared between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Fenriro.Infrastructure.Common;
using Fenriro.Infrastructure.Common.Entity;

namespace Fenriro.Infrastructure.MSOffice
{
    internal class ClipboardAsync
    {
        private readonly FileEntity _fileEntity;
        private readonly int _index;
        /// <summary>
        /// Written only by the worker thread and read by GetDataObject after Join, so the read sees
        /// the worker's final value.
        /// </summary>
        private IDataObject _dataObject;

        /// <summary>
        /// Takes object because Thread passes its start argument that way; the caller must pass a
        /// Word Range.
        /// </summary>
        private void ThGetDataObject(Object content)
        {
            try
            {
                ((Range) content).CopyAsPicture();
                IDataObject tmpObj = Clipboard.GetDataObject();
                // Without the picture format nothing is saved and _dataObject stays null, so the
                // caller sees the same result as a failure.
                if(tmpObj != null && tmpObj.GetDataPresent(DataFormats.MetafilePict))
                {
                    // IntPtr.Zero opens the clipboard with no owner window; a null result here
                    // makes the next line throw, which the catch turns into a null result.
                    Metafile mf = MetaFileHelper.GetEnhMetaFileOnClipboard(IntPtr.Zero);
                    Bitmap img = new Bitmap(mf.Width, mf.Height);
                    using (Graphics dcImg = Graphics.FromImage(img))
                    {
                        //Altas的背景为透明的， 需要给image填充颜色
                        dcImg.Clear(Color.White);
                        dcImg.DrawImage(mf, 0, 0, img.Width, img.Height);

                    }
                    // With ImagePath "D:\img" and index 3 this saves "D:\img\3.jpg"; a separator
                    // is always inserted between the path and the index.
                    img.Save(string.Format("{0}{1}{2}.jpg", _fileEntity.ImagePath, Path.DirectorySeparatorChar, _index), ImageFormat.Jpeg);
                    img.Dispose();
                    mf.Dispose();
                    // Clearing after the save leaves the copied picture off the user's clipboard,
                    // while tmpObj is still returned to the caller.
                    Clipboard.Clear();
                    _dataObject = tmpObj;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.Error);
                _dataObject = null;            
            }
        }

        public ClipboardAsync(FileEntity fileEntity, int index)
        {
            _fileEntity = fileEntity;
            _index = index;
        }
        
        public static IDataObject GetDataObject(Range content,FileEntity fileEntity,int index)
        {
            var worker = new ClipboardAsync(fileEntity,index);
            // Windows Forms clipboard calls require a single-threaded apartment, so a fresh thread
            // is made STA rather than running on an unknown caller thread.
            var thread = new Thread(worker.ThGetDataObject);
            thread.SetApartmentState(ApartmentState.STA);
            //这一看上去似乎是一个无用的调用,实际上是非常重要的一个调用, 具体原因是看上去这个线程函数运行结束后
            //对应的线程就终止了, 而被设为STAThread也就是说是UI线程, 而如果不让它退出函数的话, CPU将以0%
            //+运行来等待,在这里调用join()就相当于把内部的消息循环让它自己继续处理, 而让GetClipboardData()只
            //+需要做它自己就可以了,剪贴板的消息循环因为处理了COM消息机制,我们利用了剪贴板的COM操作,那么这个
            //+消息循环就不用我们自己来重新编写了
            thread.Start(content);
            // The caller blocks until the copy and save finish; the image is on disk once this
            // returns anything but null.
            thread.Join();
            return worker._dataObject;
        }
    }
}
