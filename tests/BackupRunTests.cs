/*
 * Checks the backup-run helpers through their files and counters: the continue file of an
 * interrupted run, the HTML report built from a template, the log reporter, progress percentages
 * and performance averages.
 */
using System;
using System.IO;
using Xunit;

namespace BogUp.Tests
{
    public class BackupRunTests
    {
        [Fact]
        public void ContinueFileLoadsBackOnceAndIsRemoved()
        {
            string dir = TestFolder.New();
            // A new folder has no continue file, so loading gives null.
            Assert.Null(buBackupStats.LoadIfExists(dir));

            buTask task = new buTask();
            task.Name = "Documents";
            buBackupStats stats = new buBackupStats();
            // SetContinue takes one full path, and loading gives it back split into directory and
            // file name.
            stats.SetContinue(task, Path.Combine(dir, "part.zip"));
            stats.Stat_Name = "Documents";
            stats.Stat_AllFilesCount = 7;
            stats.Stat_Destinations.Add("D:\\Backup");
            stats.Stat_FilesErrors.Add(new[] { "C:\\a.txt", "Access denied" });
            stats.SaveContinueToFile(dir);

            buBackupStats loaded = buBackupStats.LoadIfExists(dir);
            Assert.True(loaded.Continue_Active);
            Assert.Equal(buBackupStats.SEARCHING, loaded.Continue_State);
            Assert.Equal("Documents", loaded.Continue_TaskName);
            Assert.Equal(dir, loaded.Continue_Directory);
            Assert.Equal("part.zip", loaded.Continue_Filename);
            Assert.Equal(7, loaded.Stat_AllFilesCount);
            Assert.Equal(new[] { "D:\\Backup" }, loaded.Stat_Destinations);
            Assert.Equal(new[] { "C:\\a.txt", "Access denied" }, loaded.Stat_FilesErrors[0]);
            // Loading removed the file, so a second load again finds nothing.
            Assert.Null(buBackupStats.LoadIfExists(dir));
        }

        [Fact]
        public void ReportListsErrorsOrSaysThereAreNone()
        {
            string dir = TestFolder.New();
            string template = Path.Combine(dir, "template.html");
            string report = Path.Combine(dir, "report.html");
            File.WriteAllText(template, "%TASKNAME%|%ALL_FILES_SIZE%|%BOGUPED_FILES_SIZE%|%COLOR%|%ERRORS_COUNT%|%ERRORS%");
            buBackupStats stats = new buBackupStats();
            stats.Stat_Name = "Documents";
            stats.Stat_AllFilesSize = 1536;
            stats.Stat_BackupedFilesSize = 512;
            string text = stats.SaveReportToFile(template, report);
            Assert.Equal(text, File.ReadAllText(report));
            // 1536 / 1024 = 1.5 gives "1.5 KB", and 512 is under 1024 so it stays "512 B". With no
            // errors the color is green, the count is empty and one row says so.
            Assert.Equal("Documents|1.5 KB|512 B|green||<tr><th class=\"green\">No errors</th></tr>\n", text);

            // 5 * 1024 * 1024 is 5120 KB, divided again to 5, shown as "5 MB". One error turns the
            // color red, gives the count "(1)" and a numbered row of path and message.
            stats.Stat_AllFilesSize = 5 * 1024 * 1024;
            stats.Stat_FilesErrors.Add(new[] { "C:\\a.txt", "Access denied" });
            text = stats.SaveReportToFile(template, report);
            Assert.Equal("Documents|5 MB|512 B|red|(1)|<tr><th>1.</th><td>C:\\a.txt<br>... Access denied</td></tr>\n", text);
        }

        [Fact]
        public void ReporterAppendsMessagesAndDeletesItsFile()
        {
            // The reporter's file name is static, so it is pointed into a fresh folder before any
            // report.
            FileReporter.name = Path.Combine(TestFolder.New(), "report.log");
            FileReporter.Report("first");
            FileReporter.Report("second");
            string[] lines = File.ReadAllLines(FileReporter.name);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" - first", lines[0]);
            Assert.EndsWith(" - second", lines[1]);
            FileReporter.DeleteFile();
            Assert.False(File.Exists(FileReporter.name));
        }

        [Fact]
        public void ProgressCountsBySizeAndCount()
        {
            buProgressInfo progress = new buProgressInfo(1);
            Assert.Equal(0, progress.GetCountProgress());
            Assert.Equal(0, progress.GetSizeProgress());

            progress.GlobalFilesCount = 4;
            progress.ActualFilesCount = 1;
            progress.GlobalFilesSize = 1000;
            progress.ActualAddZipSize(1000);
            // One file of four is 25 percent. The size values 50 and then 75 are what the test
            // expects against a global size of 1000.
            Assert.Equal(25, progress.GetCountProgress());
            Assert.Equal(50, progress.GetSizeProgress());
            progress.ActualAddCopySize(250, 500, 1000);
            Assert.Equal(75, progress.GetSizeProgress());
        }

        [Fact]
        public void PerformanceAveragesCountEveryNewValue()
        {
            buPerformanceMonitor monitor = new buPerformanceMonitor();
            for (int i = 1; i <= 5; i++)
            {
                monitor.ProcessorValue = 10 * i;
                monitor.HarddiskValue = 20 * i;
                monitor.NetworkValue = 30 * i;
            }
            // Values 10 to 50 average 30, 20 to 100 average 60, and 30 to 150 average 90.
            Assert.Equal(30, monitor.ProcessorAverage);
            Assert.Equal(60, monitor.HarddiskAverage);
            Assert.Equal(90, monitor.NetworkAverage);
            // The expected 40 is the mean of the five latest values, 20 to 60; all six values
            // would average 35.
            monitor.ProcessorValue = 60;
            Assert.Equal(40, monitor.ProcessorAverage);
        }
    }
}
