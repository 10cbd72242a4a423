/*
 * Checks which paths a backup selection accepts and how a destination labels itself. Also checks
 * that cloned selection lists are independent of the original, and covers the file-version array
 * helpers and path totals.
 */
using System;
using Xunit;

namespace BogUp.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void IncludeAndExcludeMasksChooseTheFiles()
        {
            buBackupSelection selection = new buBackupSelection();
            // Masks are separated by commas, and spaces around them are ignored. A name that
            // matches a bad mask is refused even when it also matches a good one.
            selection.GoodFileMasks = " *.txt ,  *.doc ";
            selection.BadFileMasks = "~*";
            Assert.True(selection.IsAllowedFile("C:\\Data\\a.txt", false));
            Assert.True(selection.IsAllowedFile("C:\\Data\\a.doc", false));
            Assert.False(selection.IsAllowedFile("C:\\Data\\a.pdf", false));
            Assert.False(selection.IsAllowedFile("C:\\Data\\~a.txt", false));
            // A name without an extension matches neither good mask. Directories, passed with
            // true, are accepted unless a bad mask matches them.
            Assert.False(selection.IsAllowedFile("C:\\Data\\README", false));
            Assert.True(selection.IsAllowedFile("C:\\Data\\docs", true));
            Assert.False(selection.IsAllowedFile("C:\\Data\\~docs", true));
        }

        [Fact]
        public void MaskOfADotChoosesFilesWithoutExtension()
        {
            buBackupSelection selection = new buBackupSelection();
            // With no masks set, any file is accepted; the mask "*." then accepts only names
            // without an extension.
            Assert.True(selection.IsAllowedFile("C:\\Data\\a.pdf", false));
            selection.GoodFileMasks = "*.";
            Assert.True(selection.IsAllowedFile("C:\\Data\\README", false));
            Assert.False(selection.IsAllowedFile("C:\\Data\\a.txt", false));
        }

        [Fact]
        public void DestinationLabelsNameTheirType()
        {
            buDestination destination = new buDestination();
            destination.Directory = "D:\\Backup";
            destination.FtpHost = "ftp.example.org";
            Assert.Equal("Directory: D:\\Backup", destination.ToString());
            destination.Type = buDestination.FTP;
            Assert.Equal("FTP: ftp.example.org", destination.ToString());
            // A type number that is neither directory nor FTP gives an empty label.
            destination.Type = 7;
            Assert.Equal("", destination.ToString());
        }

        [Fact]
        public void ClonedSelectionListsKeepTheirOwnKeys()
        {
            buBackupSelectionList backup = new buBackupSelectionList();
            buBackupSelection selection = new buBackupSelection(false);
            backup.Add("C:\\A", selection);
            backup.Add("C:\\B", new buBackupSelection());
            buBackupSelectionList backupCopy = backup.Clone();
            // Removing a key from the copy leaves the original's keys, still in insertion order,
            // and its values.
            backupCopy.Remove("C:\\A");
            Assert.Equal(new[] { "C:\\A", "C:\\B" }, backup.Keys);
            Assert.Same(selection, backup["C:\\A"]);
            Assert.False(backupCopy.ContainsKey("C:\\A"));
            Assert.Equal(1, backupCopy.Count);

            buRestoreSelectionList restore = new buRestoreSelectionList();
            restore.Add("C:\\A\\f.txt", new buRestoreSelection(true, new buTreeNode(false, "C:\\A\\f.txt")));
            buRestoreSelectionList restoreCopy = restore.Clone();
            // Clearing the original leaves the copy's entry intact.
            restore.Clear();
            Assert.Equal(0, restore.Count);
            Assert.Equal("C:\\A\\f.txt", ((buRestoreSelection)restoreCopy["C:\\A\\f.txt"]).FileInfo.Path);
        }

        [Fact]
        public void FileVersionListsAndPathTotals()
        {
            buFileInfo b = new buFileInfo();
            b.Name = "b.txt";
            buFileInfo a = new buFileInfo();
            a.Name = "a.txt";
            // AddToArray appends, so b goes in first and a ends up at index 1; a name not in the
            // array gives -1.
            buFileInfo[] list = a.AddToArray(b.AddToArray(new buFileInfo[0]));
            Assert.Equal(1, buFileInfo.FileInfoIndexOf(list, "a.txt"));
            Assert.Equal(-1, buFileInfo.FileInfoIndexOf(list, "c.txt"));
            Array.Sort(list, new buFileInfoComparer());
            Assert.Equal(new[] { a, b }, list);

            byPathInfo total = new byPathInfo();
            // Add sums each field: 10 + 5 = 15, 1 + 2 = 3, 4 + 1 = 5, 2 + 1 = 3.
            total.Add(new byPathInfo { Size = 10, Files = 1, SizeToBackup = 4, FilesToBackup = 2 });
            total.Add(new byPathInfo { Size = 5, Files = 2, SizeToBackup = 1, FilesToBackup = 1 });
            Assert.Equal(new long[] { 15, 3, 5, 3 }, new[] { total.Size, total.Files, total.SizeToBackup, total.FilesToBackup });
        }
    }
}
