/*
 * Checks that a task saved to XML loads back with its settings, folders, destinations and schedule
 * type. It also checks that passwords are not written as plain text, that an older character-code
 * password form still loads, and how file names are made from task names.
 */
using System;
using System.IO;
using Xunit;

namespace BogUp.Tests
{
    public class TaskTests
    {
        [Fact]
        public void SavedTaskLoadsBackWithItsFoldersDestinationsAndShedule()
        {
            string dir = TestFolder.New();
            buTask task = new buTask();
            task.Name = "Documents";
            task.Active = true;
            task.Password = "secret";
            task.BackupType = buTask.INCREMENTAL_BACKUP;
            // The second argument comes back as VersionsLimit 3.
            buBackupSelection folder = new buBackupSelection(true, 3);
            folder.GoodFileMasks = "*.txt";
            folder.BadFileMasks = "~*";
            task.BackupDirectoryList.Add("C:\\Data", folder);
            buDestination directory = new buDestination();
            directory.Directory = "D:\\Backup";
            task.Destinations.Add(directory);
            buDestination ftp = new buDestination();
            ftp.Type = buDestination.FTP;
            ftp.FtpHost = "ftp.example.org";
            ftp.FtpUsername = "user";
            ftp.FtpPassword = "ftpsecret";
            ftp.FtpDirectory = "/backup";
            task.Destinations.Add(ftp);
            buSheduleMonthly monthly = new buSheduleMonthly();
            monthly.DayInMonth = 15;
            monthly.TimeInDay = new DateTime(1, 1, 1, 22, 30, 0);
            task.Shedule = monthly;
            task.GenerateFileName(dir);
            // GenerateFileName sets Filename inside dir, and SaveToFile writes to it.
            task.SaveToFile();

            string text = File.ReadAllText(task.Filename);
            // Both the task password and the FTP password contain "secret", so neither appears as
            // plain text in the file.
            Assert.DoesNotContain("secret", text);

            buTask loaded = new buTask();
            loaded.LoadFromFile(task.Filename);
            Assert.Equal("Documents", loaded.Name);
            Assert.True(loaded.Active);
            Assert.Equal("secret", loaded.Password);
            Assert.Equal(buTask.INCREMENTAL_BACKUP, loaded.BackupType);
            buBackupSelection loadedFolder = (buBackupSelection)loaded.BackupDirectoryList["C:\\Data"];
            Assert.Equal(3, loadedFolder.VersionsLimit);
            Assert.Equal("*.txt", loadedFolder.GoodFileMasks);
            Assert.Equal("~*", loadedFolder.BadFileMasks);
            Assert.Equal("D:\\Backup", loaded.Destinations[0].Directory);
            Assert.Equal("ftp.example.org", loaded.Destinations[1].FtpHost);
            Assert.Equal("user", loaded.Destinations[1].FtpUsername);
            Assert.Equal("ftpsecret", loaded.Destinations[1].FtpPassword);
            Assert.Equal("/backup", loaded.Destinations[1].FtpDirectory);
            // The schedule must come back as its own subclass; of its time, only hour and minute
            // are compared.
            buSheduleMonthly loadedShedule = Assert.IsType<buSheduleMonthly>(loaded.Shedule);
            Assert.Equal(15, loadedShedule.DayInMonth);
            Assert.Equal(22, loadedShedule.TimeInDay.Hour);
            Assert.Equal(30, loadedShedule.TimeInDay.Minute);
        }

        [Fact]
        public void WeeklyAndOnceShedulesLoadBackAsTheirOwnType()
        {
            string dir = TestFolder.New();
            buTask task = new buTask();
            task.Name = "Weekly";
            buSheduleWeekly weekly = new buSheduleWeekly();
            weekly.DaysInWeek = 17;
            task.Shedule = weekly;
            task.GenerateFileName(dir);
            task.SaveToFile();
            buTask loaded = new buTask();
            loaded.LoadFromFile(task.Filename);
            Assert.Equal(17, Assert.IsType<buSheduleWeekly>(loaded.Shedule).DaysInWeek);

            DateTime time = new DateTime(2026, 5, 4, 3, 2, 1);
            buSheduleOnce once = new buSheduleOnce();
            once.Time = time;
            // Saving again writes to the same Filename, so the once schedule replaces the weekly
            // one in the file.
            task.Shedule = once;
            task.SaveToFile();
            loaded.LoadFromFile(task.Filename);
            // The full date and time of a once schedule survive saving and loading.
            Assert.Equal(time, Assert.IsType<buSheduleOnce>(loaded.Shedule).Time);
        }

        [Fact]
        public void StoredPasswordInCharacterCodesOrEmptyLoadsAsText()
        {
            string file = Path.Combine(TestFolder.New(), "old.xml");
            buTask task = new buTask();
            // A password stored as comma-separated character codes loads as the text they spell;
            // an empty tag loads as an empty string.
            File.WriteAllText(file, "<BogupTaskFile><Main><Password>72,105</Password></Main></BogupTaskFile>");
            task.LoadFromFile(file);
            Assert.Equal("Hi", task.Password);

            File.WriteAllText(file, "<BogupTaskFile><Main><Password></Password></Main></BogupTaskFile>");
            task.LoadFromFile(file);
            Assert.Equal("", task.Password);
        }

        [Fact]
        public void GenerateFileNameKeepsLettersAndDigitsAndSkipsTakenNames()
        {
            string dir = TestFolder.New();
            buTask task = new buTask();
            task.Name = "My job #2";
            task.GenerateFileName(dir);
            // The space and "#" are dropped, leaving "Myjob2", and ".xml" is added.
            Assert.Equal(dir + "\\Myjob2.xml", task.Filename);

            task.SaveToFile();
            // Once that file exists, the next name gets "1" appended, giving Myjob21.xml.
            task.GenerateFileName(dir);
            Assert.Equal(dir + "\\Myjob21.xml", task.Filename);
        }
    }
}
