/*
 * Represents one backup task (what to back up, where to, when and with which options) and persists
 * it as an indented XML file. SaveToFile writes the Main, BackupDirectoryList, BackupDestinations
 * and BackupShedule sections under a BogupTaskFile root, and LoadFromFile reads the same names
 * back, so the two must change together. Passwords pass through CypherString on save and
 * UnCypherString on load. GenerateFileName picks an unused Filename before the first save, while
 * LoadFromFile sets Filename to the path it read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;

namespace BogUp
{
    class buTask
    {
        //konstanty
        public const int NORM_INC_BACKUP = 0;
        /// <summary>
        /// Backup kinds held in BackupType; NORM_INC_BACKUP is 0, which is also the value of an
        /// unset BackupType.
        /// </summary>
        public const int NORMAL_BACKUP = 1;
        public const int COPY_BACKUP = 2;
        public const int INCREMENTAL_BACKUP = 3;
        public const int DIFFERENCIAL_BACKUP = 4;
        //zaznamy
        public buBackupSelectionList BackupDirectoryList = new buBackupSelectionList();
        public List<buDestination> Destinations = new List<buDestination>();
        /// <summary>
        /// The default weekly schedule has DaysInWeek 0, which IsValid reports as invalid until
        /// days are chosen.
        /// </summary>
        public buSheduleClass Shedule = new buSheduleWeekly();
        public int Priority = 1;
        public bool ProcessorActivity = true;
        public bool HarddiskActivity = true;
        public bool NetworkActivity = true;
        public buCompressionLevel Compression = buCompressionLevel.Smallest;
        public string Password = "";
        public string Email = "";
        public string Name;
        public bool Active;
        public string Filename;
        /// <summary>
        /// This early default keeps LastRun outside any current schedule window, so the first due
        /// slot is not suppressed.
        /// </summary>
        public DateTime LastRun = new DateTime(2000, 1, 1, 0, 0, 0);
        /// <summary>
        /// Set when the object is built; LoadFromFile overwrites it with the stored value.
        /// </summary>
        public DateTime CreateTime = DateTime.Now;
        public int BackupType;
        public bool DoNotDetermineSize = false;
        public bool DoNotShowBalloon = false;

        public void SaveToFile()
        {
            // A null encoding makes XmlTextWriter write UTF-8. The file at Filename is created or
            // overwritten, so Filename must already be set, by GenerateFileName or LoadFromFile.
            XmlTextWriter writer = new XmlTextWriter(Filename, null);
            writer.Formatting = Formatting.Indented;
            //start document
            writer.WriteStartDocument(false);
            writer.WriteStartElement("BogupTaskFile");


            //main file
            writer.WriteStartElement("Main");
            writer.WriteElementString("Name", Name);
            // Booleans are stored as 1 or 0; on load most are read with int.Parse, so other text
            // there throws.
            writer.WriteElementString("Active", Active ? "1" : "0");
            // Dates are written with the current culture's format and read back with
            // DateTime.Parse, which needs matching culture settings to round-trip.
            writer.WriteElementString("CreateTime", CreateTime.ToString());
            writer.WriteElementString("LastRun", LastRun.ToString());
            writer.WriteElementString("BackupType", BackupType.ToString());
            writer.WriteElementString("Priority", Priority.ToString());
            writer.WriteElementString("ProcessorActivity", ProcessorActivity ? "1" : "0");
            writer.WriteElementString("HarddiskActivity", HarddiskActivity ? "1" : "0");
            writer.WriteElementString("NetworkActivity", NetworkActivity ? "1" : "0");
            // The enum is stored as its integer value and is cast back on load without a range
            // check.
            writer.WriteElementString("Compression", ((int)Compression).ToString());
            writer.WriteElementString("Password", CypherString(Password));
            writer.WriteElementString("Email", Email);
            writer.WriteElementString("DoNotDetermineSize", DoNotDetermineSize ? "1" : "0");
            writer.WriteElementString("DoNotShowBalloon", DoNotShowBalloon ? "1" : "0");

            writer.WriteEndElement();
            //cesty zalohovania
            writer.WriteStartElement("BackupDirectoryList");
            buBackupSelection bbs;
            // Each key of the selection list is a path and becomes the Path attribute; each value
            // is cast to buBackupSelection.
            foreach (string s in BackupDirectoryList.Keys)
            {
                bbs = (buBackupSelection)BackupDirectoryList[s];

                writer.WriteStartElement("BackupDirectory");
                writer.WriteAttributeString("Path", s);
                writer.WriteAttributeString("State", bbs.State ? "1" : "0");
                writer.WriteAttributeString("VersionsLimit", bbs.VersionsLimit.ToString());
                writer.WriteAttributeString("GoodFileMasks", bbs.GoodFileMasks);
                writer.WriteAttributeString("BadFileMasks", bbs.BadFileMasks);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();


            writer.WriteStartElement("BackupDestinations");
            foreach (buDestination bd in Destinations)
            {
                writer.WriteStartElement("BackupDestination");
                writer.WriteAttributeString("Type", bd.Type.ToString());
                // Only the fields of the chosen Type are written, and for FTP the Directory
                // attribute carries FtpDirectory. A Type matching neither constant is saved with
                // its Type alone.
                if (bd.Type == buDestination.DIRECTORY)
                {
                    writer.WriteAttributeString("Directory", bd.Directory);
                }
                if (bd.Type == buDestination.FTP)
                {
                    writer.WriteAttributeString("Directory", bd.FtpDirectory);
                    writer.WriteAttributeString("Host", bd.FtpHost);
                    writer.WriteAttributeString("Username", bd.FtpUsername);
                    writer.WriteAttributeString("Password", CypherString(bd.FtpPassword));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            //shedule
            writer.WriteStartElement("BackupShedule");
            // The schedule kind is written as its enum number, and the concrete schedule then adds
            // its own attributes to this same element. LoadFromFile needs that number to pick the
            // class.
            writer.WriteAttributeString("Type", ((int)Shedule.SheduleType).ToString());
            Shedule.WriteToFile(writer);
            writer.WriteEndElement();
            //vymazem a zatvorim
            writer.Flush();
            // Close also ends elements still open, which here includes the BogupTaskFile root.
            writer.Close();
        }

        public void LoadFromFile(String fileName)
        {
            XmlTextReader xmlReader = new XmlTextReader(fileName);
            // With no resolver on either the reader or the document, external entities and DTDs
            // named in the file are not fetched.
            xmlReader.XmlResolver = null;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(xmlReader);
            }
            finally
            {
                // The reader is closed even when Load throws on malformed XML.
                xmlReader.Close();
            }

            // The file must contain a BogupTaskFile element; the first one found is used.
            XmlNode xn = xmlDoc.GetElementsByTagName("BogupTaskFile")[0];

            // Sections are matched by name in any order, and unknown names are ignored. Main
            // fields that are absent keep their current values, while each list section replaces
            // its whole collection.
            foreach (XmlNode xn2 in xn.ChildNodes)
            {
                if (xn2.Name == "Main")
                {
                    foreach (XmlNode xn3 in xn2.ChildNodes)
                    {
                        switch (xn3.Name)
                        {
                            case "Name":
                                Name = xn3.InnerText;
                                break;
                            case "Active":
                                Active = (xn3.InnerText == "1");
                                break;
                            case "CreateTime":
                                CreateTime = DateTime.Parse(xn3.InnerText);
                                break;
                            case "LastRun":
                                LastRun = DateTime.Parse(xn3.InnerText);
                                break;
                            case "BackupType":
                                BackupType = int.Parse(xn3.InnerText);
                                break;
                            case "Priority":
                                Priority = int.Parse(xn3.InnerText);
                                break;
                            case "ProcessorActivity":
                                ProcessorActivity = (int.Parse(xn3.InnerText) == 1);
                                break;
                            case "HarddiskActivity":
                                HarddiskActivity = (int.Parse(xn3.InnerText) == 1);
                                break;
                            case "NetworkActivity":
                                NetworkActivity = (int.Parse(xn3.InnerText) == 1);
                                break;
                            case "Compression":
                                Compression = (buCompressionLevel)int.Parse(xn3.InnerText);
                                break;
                            case "Password":
                                Password = UnCypherString(xn3.InnerText);
                                break;
                            case "Email":
                                Email = xn3.InnerText;
                                break;
                            case "DoNotDetermineSize":
                                DoNotDetermineSize = (int.Parse(xn3.InnerText) == 1);
                                break;
                            case "DoNotShowBalloon":
                                DoNotShowBalloon = (int.Parse(xn3.InnerText) == 1);
                                break;
                        }
                    }
                }
                if (xn2.Name == "BackupDirectoryList")
                {
                    BackupDirectoryList = new buBackupSelectionList();
                    foreach (XmlNode xn3 in xn2.ChildNodes)
                    {
                        if (xn3.Name == "BackupDirectory")
                        {
                            buBackupSelection selection = new buBackupSelection();
                            // Every attribute read here must be present, because the .Value access
                            // needs a non-null attribute.
                            selection.State = (xn3.Attributes["State"].Value == "1");
                            selection.VersionsLimit = int.Parse(xn3.Attributes["VersionsLimit"].Value);
                            selection.GoodFileMasks = xn3.Attributes["GoodFileMasks"].Value;
                            selection.BadFileMasks= xn3.Attributes["BadFileMasks"].Value;
                            BackupDirectoryList.Add(xn3.Attributes["Path"].Value, selection);
                        }
                    }
                }
                if (xn2.Name == "BackupDestinations")
                {
                    Destinations = new List<buDestination>();
                    foreach (XmlNode xn3 in xn2.ChildNodes)
                    {
                        if (xn3.Name == "BackupDestination")
                        {
                            buDestination bd = new buDestination();
                            // Type decides which attributes are read, mirroring SaveToFile; other
                            // Type values keep the buDestination defaults.
                            bd.Type = int.Parse(xn3.Attributes["Type"].Value);
                            if (bd.Type == buDestination.DIRECTORY)
                            {
                                bd.Directory = xn3.Attributes["Directory"].Value;
                            }
                            if (bd.Type == buDestination.FTP)
                            {
                                bd.FtpHost = xn3.Attributes["Host"].Value;
                                bd.FtpUsername = xn3.Attributes["Username"].Value;
                                bd.FtpPassword = UnCypherString(xn3.Attributes["Password"].Value);
                                bd.FtpDirectory = xn3.Attributes["Directory"].Value;
                            }
                            Destinations.Add(bd);
                        }
                    }
                }
                if (xn2.Name == "BackupShedule")
                {
                    // A number matching none of the three kinds leaves the current Shedule object
                    // in place, and that object then reads the node.
                    buSheduleTypes typ = (buSheduleTypes)Int32.Parse(xn2.Attributes["Type"].Value);
                    if (typ == buSheduleTypes.Weekly)
                    {
                        Shedule = new buSheduleWeekly();
                    }
                    if (typ == buSheduleTypes.Monthly)
                    {
                        Shedule = new buSheduleMonthly();
                    }
                    if (typ == buSheduleTypes.Once)
                    {
                        Shedule = new buSheduleOnce();
                    }
                    // The element holding Type is passed on, since each schedule stores its
                    // settings as attributes on it.
                    Shedule.LoadFromFile(xn2);
                }
            }
            // Filename is set only after the whole file has been read, so a failure partway leaves
            // it unchanged even though other fields may already be overwritten.
            Filename = fileName;
        }

        string CypherString(string s)
        {
            return Crypter.EncryptString(s);
        }
        string UnCypherString(string s)
        {
            string ret = "";
            // Text made only of comma-separated numbers of one to three digits is decoded as
            // character codes, so "65,66" gives "AB"; anything else goes to Crypter.DecryptString.
            // The empty string matches the pattern and returns empty.
            if (Regex.IsMatch(s, @"^([0-9]{1,3}(,[0-9]{1,3})*){0,1}$", RegexOptions.Multiline))
            {
                if (s == "") return "";

                foreach (string code in s.Split(','))
                {
                    ret += (char)int.Parse(code);
                }
            }
            else
            {
                ret = Crypter.DecryptString(s);
            }
            return ret;
        }


        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Builds directory\name.xml from the letters and digits of Name, appending 1, 2 and so on
        /// until no such file exists. "My Task!" gives MyTask.xml, or MyTask1.xml if that exists.
        /// Nothing is created, so the name is unused only at the moment of the check.
        /// </summary>
        public void GenerateFileName(String directory)
        {
            string plain = ConvertToFilename(Name);

            int i = 0;
            string filename = plain;

            while (File.Exists(directory + "\\" + filename + ".xml") == true)
            {
                filename = plain + (++i);
            }

            this.Filename = directory + "\\" + filename + ".xml";
        }

        string ConvertToFilename(string str)
        {
            // A null Name makes ToCharArray throw.
            char[] c = str.ToCharArray();
            string ret = "";

            for (int i = 0; i < c.Length; i++)
            {
                // Only ASCII letters and digits are kept, in order; a Name with none of them
                // yields an empty base, so GenerateFileName produces .xml, then 1.xml.
                if ((c[i] >= 'A' && c[i] <= 'Z') || (c[i] >= 'a' && c[i] <= 'z') || (c[i] >= '0' && c[i] <= '9'))
                {
                    ret += c[i];
                }
            }

            return ret;
        }
    }
}
