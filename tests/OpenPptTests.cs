/*
 * Checks OpenPptSlideShowWindow against registry state that each test writes and then removes. The
 * expected order of refusal is: no Office 16.0 InstallRoot Path under LocalMachine, then no main
 * VSTO add-in, then no authentication add-in. Each refusal has its own message, writes no file and
 * starts no POWERPNT. With everything present, opening for edit leaves one file in the folder and
 * starts POWERPNT with the deck path as its first argument. Opening again without edit removes
 * that file, and KillPpt ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Fenriro.Infrastructure.MSOffice.Tests
{
    /// <summary>Each test writes the registry keys it needs (Mono keeps them in files) and removes them.</summary>
    public class OpenPptTests : IDisposable
    {
        private const string OfficeKey = @"Software\Microsoft\Office\16.0\PowerPoint\InstallRoot";
        private const string AddInsKey = @"Software\Microsoft\VSTO\SolutionMetadata";
        private const string MainAddIn = "Fenriro.TeacherResearch.FenriroAddIn.vsto";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        private readonly OfficeScanner scanner = new OfficeScanner();

        public OpenPptTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            scanner.KillPpt();
            // Passing false means a key that was never created does not throw, so Dispose also
            // works for tests that stop before Install.
            Registry.LocalMachine.DeleteSubKeyTree(OfficeKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(AddInsKey, false);
            Directory.Delete(folder, true);
        }

        private string Open(string deck, bool isEdit)
        {
            string message;
            scanner.OpenPptSlideShowWindow(folder, deck, isEdit, out message);
            return message;
        }

        private void Install(params string[] addIns)
        {
            // The POWERPNT stand-in is built beside the tests.
            Registry.LocalMachine.CreateSubKey(OfficeKey).SetValue("Path", AppDomain.CurrentDomain.BaseDirectory);
            var key = Registry.CurrentUser.CreateSubKey(AddInsKey);
            foreach (var addIn in addIns)
            {
                // Each add-in is registered as a value whose name is a file URI ending in its
                // .vsto name, with empty data.
                key.SetValue("file:///C:/AddIns/" + addIn, "");
            }
        }

        [Fact]
        public void RefusesWithoutOfficeOrItsAddIns()
        {
            Assert.Equal("程序只支持MS OFFICE 2013 或 2016 ", Open(folder + "deck.pptx", true));

            // Office is now found but no add-in is, so the add-in check runs only after the Office
            // check passes.
            Registry.LocalMachine.CreateSubKey(OfficeKey).SetValue("Path", folder);
            Assert.Equal("请安装示例教育 MS Office插件(点击右上角⚙ 插件安装)", Open(folder + "deck.pptx", true));

            Install(MainAddIn);
            Assert.Equal("请安装示例教育 MS office Authentication插件(点击右上角⚙ 插件安装)", Open(folder + "deck.pptx", true));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Empty(Process.GetProcessesByName("POWERPNT"));
        }

        [Fact]
        public void OpensTheDeckInPowerPointWithTheEditMarkerAndKillsIt()
        {
            Install(MainAddIn, "Fenriro.TeacherResearch.FenriroAuthentication.vsto");
            string deck = folder + "my deck.pptx";

            Assert.Equal("", Open(deck, true));
            Assert.Single(Directory.GetFiles(folder));
            var process = Assert.Single(Process.GetProcessesByName("POWERPNT"));
            // /proc/<pid>/cmdline separates arguments with NUL. Element 0 is the program, so
            // element 1 shows that the path with a space arrives as a single argument.
            Assert.Equal(deck, File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0')[1]);

            Assert.Equal("", Open(deck, false));
            // Opening without edit leaves the folder empty, removing the file that the edit open
            // wrote.
            Assert.Empty(Directory.GetFiles(folder));

            scanner.KillPpt();
            Assert.Empty(Process.GetProcessesByName("POWERPNT"));
        }
    }
}
