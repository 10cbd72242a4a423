/*
 * Supporting types for a file backup program. Comma-separated wildcard mask lists become regular
 * expressions that decide which file names a selection accepts, and small classes keep load
 * samples, file records and progress arithmetic. Crypter applies password-derived Rijndael
 * encryption to streams, strings and whole files. It replaces a file in place through a temporary
 * ".crypt" copy. buBackupStats saves a resume point and run statistics as XML in "continue.ini",
 * reads them back once and then deletes the file, and fills an HTML report template.
 * FileReporter.name must be set before any logging call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace BogUp {

    
    /// <summary>
    /// Adds name filtering to a selection. Each mask list is stored together with the regex built
    /// from it, and the setter rebuilds the regex on every assignment.
    /// </summary>
    class buBackupSelection : buSelection
    {
        public int VersionsLimit = 5;
        private string _goodFileMasks = "";
        private string _badFileMasks = "";
        /// <summary>
        /// A null regex means no filter. The constructors assign empty mask lists through the
        /// properties, which turns both regexes into null rather than the empty strings these
        /// initializers give.
        /// </summary>
        private string _goodFileRegex = "";
        private string _badFileRegex = "";

        /// <summary>
        /// Assigning through the properties, not the fields, is what makes a fresh selection accept
        /// every name.
        /// </summary>
        public buBackupSelection() { GoodFileMasks = ""; BadFileMasks = ""; }

        public buBackupSelection(bool state)
        {
            this.State = state;
            GoodFileMasks = "";
            BadFileMasks = "";
        }

        public buBackupSelection(bool state, int verlim)
        {
            this.State = state;
            this.VersionsLimit = verlim;
            GoodFileMasks = "";
            BadFileMasks = "";
        }

        /// <summary>
        /// Always assign the mask and not the regex field, so that the two stay in step.
        /// </summary>
        public string GoodFileMasks
        {
            get { return _goodFileMasks; }
            set {
                _goodFileMasks = value;
                _goodFileRegex = RegexFromFileMask(value);
            }
        }        
        public string BadFileMasks
        {
            get { return _badFileMasks; }
            set
            {
                _badFileMasks = value;
                _badFileRegex = RegexFromFileMask(value);
            }
        }
        /// <summary>
        /// Read-only views: these change only when a mask list is assigned.
        /// </summary>
        public string GoodFileRegex { get { return _goodFileRegex; } }
        public string BadFileRegex { get { return _badFileRegex; } }


        /// <summary>
        /// Turns "*.txt , *.log" into ":(((.*)\.txt)|((.*)\.log)):". Each comma-separated mask
        /// becomes one parenthesised alternative, and the result is wrapped in colons.
        /// </summary>
        private string RegexFromFileMask(string filemask)
        {
            filemask = filemask.Trim();
            string before;
            // Repeats until nothing changes, because one pass over "a  ,b" leaves "a ,b". Spaces
            // inside a mask are kept and escaped.
            do
            {
                before = filemask;
                filemask = filemask.Replace(" ,", ",");
                filemask = filemask.Replace(", ", ",");
            } while (before != filemask);
            
            string regex = "(";
            // "*" matches any run of characters, including none, and "?" matches exactly one. A
            // comma closes one alternative and opens the next. Every other character is escaped,
            // so "." matches only a dot.
            foreach (char crt in filemask)
            {
                string s = crt.ToString();
                if (s == "*") s = "(.*)";
                else if (s == "?") s = "(.{1})";
                else if (s == ",") s = ")|(";
                else s = Regex.Escape(s);
                regex += s;
            }
            regex += ")";
            // An empty or blank mask list yields just "()", and is reported as null, meaning no
            // filter.
            if (regex == "()") return null;
            return ":(" + regex + "):";
        }

        /// <summary>
        /// Tests only the last path segment, wrapped in colons so it lines up with the
        /// colon-wrapped regex. A mask must therefore cover the whole name. A name without an
        /// extension gets a trailing dot, so "readme" is tested as ":readme." plus ":" and the mask
        /// "*." selects names that have no extension.
        /// </summary>
        public bool IsAllowedFile(string file, bool directory)
        {
            string path = ":"+Path.GetFileName(file);
            if (Path.GetExtension(file) == "") path += ".";
            path += ":";

            // The include mask is applied to files only; directories always pass it so their
            // contents can still be reached.
            if (_goodFileRegex != null && !directory && !Regex.IsMatch(path, _goodFileRegex)) return false;
            // The exclude mask applies to files and directories alike, and wins over the include
            // mask.
            if (_badFileRegex != null && Regex.IsMatch(path, _badFileRegex)) return false;
            return true;
        }

        /// <summary>
        /// Shows only the inherited State, not the masks.
        /// </summary>
        public override string ToString()
        {
            return this.State.ToString();
        }
    }
    
    /// <summary>
    /// Keeps three independent five-slot ring buffers of samples, each with a cached average.
    /// </summary>
    class buPerformanceMonitor
    {
        private int[] ProcessorHistory = new int[5];
        private int ProcessorIndex = 0;
        public int ProcessorValue
        {
            get { return ProcessorHistory[ProcessorIndex]; }
            // The index moves forward before the write, so the getter always returns the newest
            // sample. Setting the cache index to -1 forces the next average to be recomputed.
            set { ProcessorIndex = (ProcessorIndex + 1) % ProcessorHistory.Length; ProcessorHistory[ProcessorIndex] = value; ProcessorMemoryIndex = -1; }
        }

        private int[] HarddiskHistory = new int[5];
        private int HarddiskIndex = 0;
        public int HarddiskValue
        {
            get { return HarddiskHistory[HarddiskIndex]; }
            set { HarddiskIndex = (HarddiskIndex + 1) % HarddiskHistory.Length; HarddiskHistory[HarddiskIndex] = value; HarddiskMemoryIndex = -1; }
        }

        private int[] NetworkHistory = new int[5];
        private int NetworkIndex = 0;
        public int NetworkValue
        {
            get { return NetworkHistory[NetworkIndex]; }
            set { NetworkIndex = (NetworkIndex + 1) % NetworkHistory.Length; NetworkHistory[NetworkIndex] = value; NetworkMemoryIndex = -1; }
        }

        /// <summary>
        /// Index at which the cached average was computed. Both start at 0, and the cached value 0
        /// matches the all-zero history.
        /// </summary>
        private int ProcessorMemoryIndex;
        private float ProcessorMemoryValue;
        /// <summary>
        /// Averages all five slots, including slots not yet filled. After samples 10 and 20 the
        /// result is 30 / 5 = 6. The value is recomputed only after a new sample.
        /// </summary>
        public float ProcessorAverage
        {
            get
            {
                if (ProcessorIndex == ProcessorMemoryIndex) return ProcessorMemoryValue;

                ProcessorMemoryValue = 0;
                foreach (int value in ProcessorHistory) ProcessorMemoryValue += value;
                ProcessorMemoryValue /= ProcessorHistory.Length;

                ProcessorMemoryIndex = ProcessorIndex;
                return ProcessorMemoryValue;
            }
        }

        private int HarddiskMemoryIndex;
        private float HarddiskMemoryValue;
        /// <summary>
        /// Same caching scheme as ProcessorAverage, over the disk history.
        /// </summary>
        public float HarddiskAverage
        {
            get
            {
                if (HarddiskIndex == HarddiskMemoryIndex) return HarddiskMemoryValue;

                HarddiskMemoryValue = 0;
                foreach (int value in HarddiskHistory) HarddiskMemoryValue += value;
                HarddiskMemoryValue /= HarddiskHistory.Length;

                HarddiskMemoryIndex = HarddiskIndex;
                return HarddiskMemoryValue;
            }
        }

        private int NetworkMemoryIndex;
        private float NetworkMemoryValue;
        /// <summary>
        /// Same caching scheme as ProcessorAverage, over the network history.
        /// </summary>
        public float NetworkAverage
        {
            get
            {
                if (NetworkIndex == NetworkMemoryIndex) return NetworkMemoryValue;

                NetworkMemoryValue = 0;
                foreach (int value in NetworkHistory) NetworkMemoryValue += value;
                NetworkMemoryValue /= NetworkHistory.Length;

                NetworkMemoryIndex = NetworkIndex;
                return NetworkMemoryValue;
            }
        }
    }

    /// <summary>
    /// The constructor does not set Versions, so it stays null until assigned.
    /// </summary>
    class buTreeNode
    {
        public bool IsDirectory;
        public string Path;
        public List<buFileInfo> Versions;
        public buTreeNode(bool isDir, string path) { IsDirectory = isDir; Path = path; }
    }

    class byPathInfo
    {
        public long Size;
        public long Files;
        public long SizeToBackup;
        public long FilesToBackup;

        /// <summary>
        /// Adds each of the four counters of another into this instance. The argument is left
        /// unchanged.
        /// </summary>
        public void Add(byPathInfo another)
        {
            this.Size += another.Size;
            this.Files += another.Files;
            this.SizeToBackup += another.SizeToBackup;
            this.FilesToBackup += another.FilesToBackup;
        }
    }

    /// <summary>
    /// Logs to the console and to the file named by name, which must be set before Report or
    /// DeleteFile is called.
    /// </summary>
    public static class FileReporter
    {
        static public string name;
        public static int DebugErrors = 0;

        static public void DeleteFile()
        {
            if (File.Exists(name)) File.Delete(name);
        }

        /// <summary>
        /// Echoes the text to the console without a timestamp, then appends a timestamped line.
        /// FileMode.Append creates the file if it is missing. The file is opened and closed on each
        /// call, so every line is on disk once Report returns.
        /// </summary>
        static public void Report(string text)
        {
            Console.WriteLine(text);

            FileStream fs = new FileStream(name, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(DateTime.Now.ToString() + " - " + text);

            sw.Close();
            fs.Close();
        }
    }
    
    public class buFileInfo
    {
        public string Name = "";
        public long Size;
        public bool IsDirectory;
        public DateTime Date = new DateTime();

        public const int ALL_FILES = 0;
        public const int ONLY_DIRECTORIES = 1;
        public const int ONLY_REGULAR_FILES = 2;

        /// <summary>
        /// Linear search that returns the index of the first entry whose Name is an exact,
        /// case-sensitive match, or -1 if there is none.
        /// </summary>
        static public int FileInfoIndexOf(buFileInfo[] fiList, string fileName)
        {
            int i = 0;
            foreach (buFileInfo fi in fiList)
                if (fi.Name == fileName) return i; else i++;
            return -1;
        }

        /// <summary>
        /// Returns a new array one longer than source, with this instance last. Source is not
        /// changed, so callers must keep the returned array.
        /// </summary>
        public buFileInfo[] AddToArray(buFileInfo[] source)
        {
            buFileInfo[] result = new buFileInfo[source.Length + 1];
            source.CopyTo(result, 0);
            result[result.Length - 1] = this;
            return result;
        }

        public override string ToString()
        {
            return Name + " (" + Size + ";" + Date + ")";
        }
    }

    public class buFileInfoComparer : IComparer<buFileInfo>
    {
        /// <summary>
        /// Orders entries by Name alone, using the culture-sensitive string.CompareTo. As an
        /// explicit interface implementation it is reachable only through
        /// IComparer&lt;buFileInfo&gt;, for example when passed to a sort.
        /// </summary>
        int IComparer<buFileInfo>.Compare(buFileInfo x, buFileInfo y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }

    public class buProgressInfo
    {
        /// <summary>
        /// Holds the number of destinations plus one, so that a file's size is spread over the
        /// compression step and every copy.
        /// </summary>
        private int DestinationsCount;

        public long GlobalFilesCount;
        public long GlobalFilesSize;
        public long ActualFilesCount;
        public double ActualFilesSize;

        public buProgressInfo(int destinationsCount)
        {
            DestinationsCount = destinationsCount + 1;
            GlobalFilesCount = 0;
            GlobalFilesSize = 0;
            ActualFilesCount = 0;
            ActualFilesSize = 0;
        }

        /// <summary>
        /// With 2 destinations the divisor is 3, so adding 300 adds 100.
        /// </summary>
        public void ActualAddZipSize(long size)
        {
            ActualFilesSize += (double)size / DestinationsCount;
        }

        /// <summary>
        /// Scales the copied bytes of a compressed file back to the file's original size. Copying
        /// 50 bytes of a 100-byte archive of a 400-byte file with 2 destinations adds 50 * 400 /
        /// 100 / 3 ≈ 66.7. Suppose the zip step is given the file size and each of n destinations
        /// copies the whole archive. The total added is then fileSize / (n+1) + n * fileSize /
        /// (n+1) = fileSize.
        /// </summary>
        public void ActualAddCopySize(long size, long zipSize, long fileSize)
        {
            // Avoids dividing by a zero archive size.
            if (zipSize == 0) return;
            ActualFilesSize += (double)size * fileSize / zipSize / DestinationsCount;
        }

        /// <summary>
        /// Truncates toward zero, so 3 of 8 files gives 37. With no files counted it reports 0
        /// rather than dividing by zero.
        /// </summary>
        public int GetCountProgress()
        {
            if (GlobalFilesCount == 0) return 0;
            return (int)(100 * ((double)ActualFilesCount) / GlobalFilesCount);
        }

        public int GetSizeProgress()
        {
            // Same rule as GetCountProgress, over sizes instead of counts.
            if (GlobalFilesSize == 0) return 0;
            return (int)(100 * ActualFilesSize / GlobalFilesSize);
        }
    }

    /// <summary>
    /// An instance wraps one stream for streaming encryption or decryption. The static methods
    /// handle strings and whole files. All password-based calls use the shared static Salt, so the
    /// same password always derives the same key and IV.
    /// </summary>
    class Crypter
    {
        static byte[] Salt = new byte[13];
        static byte[] defaultKey = new byte[32];
        static byte[] defaultIV = new byte[16];

        string Password;
        Stream Fstream;
        bool Encrypt;
        CryptoStream Cstream;
        CryptoStreamMode Mode;

        public Crypter(Stream inS, string password, CryptoStreamMode mode, bool encrypt)
        {
            Fstream = inS;
            Password = password;
            Mode = mode;
            Encrypt = encrypt;

            // The key and the IV come from successive GetBytes calls on one generator. Encryption
            // and decryption must request 32 bytes and then 16 in this order to get matching
            // values. 16 bytes matches Rijndael's default 128-bit block.
            PasswordDeriveBytes keygen = new PasswordDeriveBytes(password, Salt);
            Rijndael alg = Rijndael.Create();
            alg.Key = keygen.GetBytes(32);
            alg.IV = keygen.GetBytes(16);

            // The mode decides which wrapper works: Read needs CryptoStreamMode.Read and Write
            // needs CryptoStreamMode.Write.
            Cstream = new CryptoStream(Fstream, encrypt ? alg.CreateEncryptor() : alg.CreateDecryptor(), mode);
        }

        public int Read(byte[] array, int offset, int count)
        {
            return Cstream.Read(array, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Cstream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Must be called after writing, because closing flushes the final padded block. Closing
        /// the CryptoStream also closes the wrapped stream.
        /// </summary>
        public void Close()
        {
            Cstream.Close();
        }

        /// <summary>
        /// Encrypts the UTF-16 bytes of text with the static key and IV and returns Base64. The
        /// one-argument DecryptString reverses it without a password.
        /// </summary>
        public static string EncryptString(string text)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(text);

            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
                alg.Key = defaultKey;
                alg.IV = defaultIV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            // The stream has to be closed before ToArray, or the final block would be missing from
            // the output.
            cs.Close();

            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Uses the same key and IV derivation as the constructor, so only DecryptString with the
        /// same password reverses it.
        /// </summary>
        public static string EncryptString(string text, string password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(text);

            PasswordDeriveBytes keygen = new PasswordDeriveBytes(password, Salt);

            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
                alg.Key = keygen.GetBytes(32);
                alg.IV = keygen.GetBytes(16);
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearBytes, 0, clearBytes.Length);
            cs.Close();

            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// The input must be Base64, otherwise Convert.FromBase64String throws a FormatException.
        /// The ciphertext is written through a decrypting stream into memory, and Close strips the
        /// padding before the bytes are read back as UTF-16.
        /// </summary>
        public static string DecryptString(string text)
        {
            byte[] cipherBytes = Convert.FromBase64String(text);

            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
                alg.Key = defaultKey;
                alg.IV = defaultIV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherBytes, 0, cipherBytes.Length);
            cs.Close();

            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }

        /// <summary>
        /// Must be given the password that was used with EncryptString(text, password).
        /// </summary>
        public static string DecryptString(string text, string password)
        {
            byte[] cipherBytes = Convert.FromBase64String(text);

            PasswordDeriveBytes keygen = new PasswordDeriveBytes(password, Salt);

            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
                alg.Key = keygen.GetBytes(32);
                alg.IV = keygen.GetBytes(16);
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherBytes, 0, cipherBytes.Length);
            cs.Close();

            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }

        public static void EncryptFile(string file, string password)
        {
            EncryptDecryptFile(file, password, true);
        }

        public static void DecryptFile(string file, string password)
        {
            EncryptDecryptFile(file, password, false);
        }

        /// <summary>
        /// Rewrites a file in place. Output goes to file + ".crypt", overwriting any file of that
        /// name, and then takes the original's name.
        /// </summary>
        private static void EncryptDecryptFile(string file, string password, bool encrypt)
        {
            string newFile = file + ".crypt";

            PasswordDeriveBytes keygen = new PasswordDeriveBytes(password, Salt);

            FileStream fileOut = new FileStream(newFile, FileMode.Create, FileAccess.Write);
            FileStream fileIn = new FileStream(file, FileMode.Open, FileAccess.Read);

            Rijndael alg = Rijndael.Create();
            alg.Key = keygen.GetBytes(32);
            alg.IV = keygen.GetBytes(16);

            CryptoStream cs = new CryptoStream(fileOut, encrypt ? alg.CreateEncryptor() : alg.CreateDecryptor(), CryptoStreamMode.Write);

            byte[] buffer = new byte[4096];
            int bytesRead;
            try
            {
                // Reads in 4 KB blocks. The last pass writes the zero-length read, which adds
                // nothing, and the loop then stops.
                do{
                    bytesRead = fileIn.Read(buffer, 0, buffer.Length);
                    cs.Write(buffer, 0, bytesRead);
                } while (bytesRead > 0);
                // Closing inside the try flushes the final block before the file handles are
                // released. The finally block closes both files even when reading or writing
                // fails.
                cs.Close();
            }
            finally
            {
                fileIn.Close();
                fileOut.Close();
            }

            // The original is deleted only after the encrypted or decrypted copy is complete. If
            // anything above throws, the original stays and the ".crypt" file may be left behind.
            File.Delete(file);
            File.Move(newFile, file);
        }
    }

    class buRestore
    {
        public buDestination Destination;
        public bool Running;
        public buRestoreSelectionList SelectionList = new buRestoreSelectionList();
        public string Password = "";
        /// <summary>
        /// Created empty so that it is not null on a new restore.
        /// </summary>
        public buDestination CustomDestination = new buDestination();
    }

    /// <summary>
    /// Continue_ fields hold a resume point and Stat_ fields hold one run's statistics. Both are
    /// saved to continue.ini and used by the report.
    /// </summary>
    class buBackupStats
    {
        public bool Continue_Active = false;
        /// <summary>
        /// Takes one of the three constants below. A new instance starts at TO_SAVE, and
        /// LoadIfExists sets SEARCHING.
        /// </summary>
        public int Continue_State = TO_SAVE;
        public string Continue_TaskName = "";
        public string Continue_Directory = "";
        public string Continue_Filename = "";
        
        public string Stat_Name = "";
        public long Stat_AllFilesCount = 0;
        public long Stat_AllFilesSize = 0;
        public long Stat_BackupedFilesCount = 0;
        public long Stat_BackupedFilesSize = 0;
        public DateTime Stat_Start = DateTime.Now;
        public DateTime Stat_End = DateTime.Now;
        public bool Stat_Encrypted;
        /// <summary>
        /// Each entry is a pair of {file, message}. Saving and the report read indexes 0 and 1.
        /// </summary>
        public List<string[]> Stat_FilesErrors = new List<string[]>();
        public List<string> Stat_Destinations = new List<string>();
        public int Stat_BackupType;
        public const int TO_SAVE = 0;
        public const int SEARCHING = 1;
        public const int CONTINUE_TASK = 2;

        /// <summary>
        /// Stores the task name and splits the file path into its directory and file name.
        /// </summary>
        public void SetContinue(buTask task, string file)
        {
            this.Continue_TaskName = task.Name;
            this.Continue_Directory = Path.GetDirectoryName(file);
            this.Continue_Filename = Path.GetFileName(file);
        }

        /// <summary>
        /// Overwrites directory\continue.ini with a Main section for the resume point and a Stats
        /// section. Dates are written with the current culture's ToString and read back with
        /// DateTime.Parse, so both sides use the same culture.
        /// </summary>
        public void SaveContinueToFile(string directory)
        {
            string path = directory + "\\continue.ini";

            System.Xml.XmlTextWriter textWriter = new System.Xml.XmlTextWriter(path, null);
            textWriter.Formatting = System.Xml.Formatting.Indented;

            textWriter.WriteStartDocument(false);
            textWriter.WriteStartElement("BogupContinueFile");

            textWriter.WriteStartElement("Main");
                textWriter.WriteElementString("TaskName", Continue_TaskName);
                textWriter.WriteElementString("Directory", Continue_Directory);
                textWriter.WriteElementString("Filename", Continue_Filename);
            textWriter.WriteEndElement();

            textWriter.WriteStartElement("Stats");
                textWriter.WriteElementString("Name",                Stat_Name);
                textWriter.WriteElementString("AllFilesCount",       Stat_AllFilesCount.ToString());
                textWriter.WriteElementString("AllFilesSize",        Stat_AllFilesSize.ToString());
                textWriter.WriteElementString("BackupedFilesCount",  Stat_BackupedFilesCount.ToString());
                textWriter.WriteElementString("BackupedFilesSize",   Stat_BackupedFilesSize.ToString());
                textWriter.WriteElementString("Start",               Stat_Start.ToString());
                textWriter.WriteElementString("End",                 Stat_End.ToString());
                // Stored as "1" or "0". Loading treats only "1" as true.
                textWriter.WriteElementString("Encrypted",           Stat_Encrypted ? "1" : "0");
                textWriter.WriteElementString("BackupType",          Stat_BackupType.ToString());

                textWriter.WriteStartElement("Destinations");
                foreach (string d in Stat_Destinations)
                    textWriter.WriteElementString("Destination", d);
                textWriter.WriteEndElement();

                textWriter.WriteStartElement("FilesErrors");
                foreach (string[] sa in Stat_FilesErrors)
                {
                    textWriter.WriteStartElement("Error");
                    textWriter.WriteElementString("File", sa[0]);
                    textWriter.WriteElementString("Message", sa[1]);
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();
            textWriter.WriteEndElement();
            
            textWriter.WriteEndElement();
            textWriter.Flush();
            textWriter.Close();
        }

        /// <summary>
        /// Returns null when no continue.ini exists. Otherwise it returns stats marked active and
        /// in the SEARCHING state, with fields from the file and defaults for any missing element.
        /// </summary>
        public static buBackupStats LoadIfExists(string directory)
        {
            string path = directory + "\\continue.ini";
            if (!File.Exists(path)) return null;

            buBackupStats result = new buBackupStats();
            result.Continue_Active = true;
            result.Continue_State = buBackupStats.SEARCHING;

            System.Xml.XmlTextReader textReader = new System.Xml.XmlTextReader(path);
            // Both resolvers are null, so no external resources are fetched while the XML is
            // parsed.
            textReader.XmlResolver = null;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(textReader);
            }
            finally
            {
                textReader.Close();
            }

            // Reads the first root element of that name. Unknown child elements are ignored.
            System.Xml.XmlNode mainnode = doc.GetElementsByTagName("BogupContinueFile")[0];

            foreach(System.Xml.XmlNode node in mainnode.ChildNodes)
	        {
                if (node.Name == "Main")
                    foreach (System.Xml.XmlNode nmain in node.ChildNodes)
                        switch (nmain.Name)
                        {
                            case "TaskName": result.Continue_TaskName = nmain.InnerText; break;
                            case "Directory": result.Continue_Directory = nmain.InnerText; break;
                            case "Filename": result.Continue_Filename = nmain.InnerText; break;
                        }
                if (node.Name == "Stats")
                    foreach (System.Xml.XmlNode nstat in node.ChildNodes)
                        switch (nstat.Name)
                        {
                            case "Name": result.Stat_Name = nstat.InnerText; break;
                            // long.Parse throws on text that is not numeric. That happens before
                            // the delete below, so the file then stays in place.
                            case "AllFilesCount": result.Stat_AllFilesCount = long.Parse(nstat.InnerText); break;
                            case "AllFilesSize": result.Stat_AllFilesSize = long.Parse(nstat.InnerText); break;
                            case "BackupedFilesCount": result.Stat_BackupedFilesCount = long.Parse(nstat.InnerText); break;
                            case "BackupedFilesSize": result.Stat_BackupedFilesSize = long.Parse(nstat.InnerText); break;
                            case "Start": result.Stat_Start = DateTime.Parse(nstat.InnerText); break;
                            case "End": result.Stat_End = DateTime.Parse(nstat.InnerText); break;
                            case "Encrypted": result.Stat_Encrypted = nstat.InnerText == "1"; break;
                            case "BackupType": result.Stat_BackupType = int.Parse(nstat.InnerText); break;
                            case "Destinations":
                                result.Stat_Destinations = new List<string>();
                                foreach (System.Xml.XmlNode nsd in nstat.ChildNodes)
                                    if (nsd.Name == "Destination")
                                        result.Stat_Destinations.Add(nsd.InnerText);
                                break;
                            case "FilesErrors":
                                result.Stat_FilesErrors = new List<string[]>();
                                foreach (System.Xml.XmlNode nfe in nstat.ChildNodes)
                                    if (nfe.Name == "Error")
                                    {
                                        string message = "";
                                        string file = "";
                                        foreach (System.Xml.XmlNode ne in nfe.ChildNodes)
                                        {
                                            if (ne.Name == "File") file = ne.InnerText;
                                            if (ne.Name == "Message") message = ne.InnerText;
                                        }
                                        // Errors that lack either a file or a message are dropped.
                                        if (message != "" && file != "") result.Stat_FilesErrors.Add(new string[]{file, message});
                                    }
                                break;
                        }
	        }

            // Deleted only after a successful load, so a saved resume point is used once.
            File.Delete(path);
            return result;
        }

        /// <summary>
        /// Replaces %NAME% placeholders in an HTML template with this run's values. %HEAD% and
        /// %TITLE% get the same text.
        /// </summary>
        string GenerateReport(string input)
        {
            input = input.Replace("%HEAD%", "BogUp report - " + Stat_Name + " - " + Stat_Start.ToString("d.M.yyyy H:mm"));
            input = input.Replace("%TITLE%", "BogUp report - " + Stat_Name + " - " + Stat_Start.ToString("d.M.yyyy H:mm"));
            input = input.Replace("%TASKNAME%", Stat_Name);
            input = input.Replace("%MACHINE%", System.Windows.Forms.SystemInformation.ComputerName);
            input = input.Replace("%START_TIME%", Stat_Start.ToString("d.M.yyyy H:mm:ss"));
            input = input.Replace("%END_TIME%", Stat_End.ToString("d.M.yyyy H:mm:ss"));
            string t = "";
            // A type not listed leaves %TYPE% empty.
            switch (Stat_BackupType)
            {
                case buTask.NORM_INC_BACKUP: t = "normal & incremental"; break;
                case buTask.NORMAL_BACKUP: t = "normal"; break;
                case buTask.COPY_BACKUP: t = "copy"; break;
                case buTask.INCREMENTAL_BACKUP: t = "incremental"; break;
                case buTask.DIFFERENCIAL_BACKUP: t = "differencial"; break;
            }
            input = input.Replace("%TYPE%", t);
            input = input.Replace("%ENCRYPTED%", Stat_Encrypted ? "true" : "false");
            t = "";
            // Destinations are joined with <br>, so one destination gets no separator.
            foreach (string s in Stat_Destinations)
            {
                if (t != "") t += "<br>";
                t += s;
            }
            input = input.Replace("%DESTINATIONS%", t);
            input = input.Replace("%ALL_FILES_COUNT%", Stat_AllFilesCount.ToString());
            input = input.Replace("%ALL_FILES_SIZE%", Form1.NiceFileSize(Stat_AllFilesSize));
            input = input.Replace("%BOGUPED_FILES_COUNT%", Stat_BackupedFilesCount.ToString());
            input = input.Replace("%BOGUPED_FILES_SIZE%", Form1.NiceFileSize(Stat_BackupedFilesSize));
            // The report colour is red when any file error was recorded, otherwise green.
            input = input.Replace("%COLOR%", Stat_FilesErrors.Count > 0 ? "red" : "green");

            int i = 0;
            t = "";
            // With no errors there is a single "No errors" row and %ERRORS_COUNT% is blanked.
            // Otherwise the count appears in parentheses and the rows are numbered from 1.
            if (Stat_FilesErrors.Count == 0)
            {
                t += "<tr><th class=\"green\">No errors</th></tr>\n"; 
                input = input.Replace("%ERRORS_COUNT%", "");
            }
            else
            {
                input = input.Replace("%ERRORS_COUNT%", "(" + Stat_FilesErrors.Count.ToString() + ")");
                foreach (string[] s in Stat_FilesErrors)
                {
                    i++;
                    t += "<tr><th>"+i+".</th><td>"+s[0]+"<br>... "+s[1]+"</td></tr>\n";
                }
            }
            input = input.Replace("%ERRORS%", t);

            return input;
        }

        /// <summary>
        /// input is the path of the template file, not its text. The filled report is written to
        /// file and also returned.
        /// </summary>
        public string SaveReportToFile(string input, string file)
        {
            String text = File.ReadAllText(input);
            String result = GenerateReport(text);
            File.WriteAllText(file, result);
            return result;
        }
    }

    /// <summary>
    /// Maps string keys to untyped objects.
    /// </summary>
    class buSelectionList
    {
        public String[] Keys
        {
            get
            {
                // Returns a snapshot array, so changing the list later does not alter an array
                // already returned.
                String[] result = new String[objects.Count];
                objects.Keys.CopyTo(result, 0);
                return result;
            }
        }
        /// <summary>
        /// Reading a key that is not present throws KeyNotFoundException. Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public object this[String s] { get { return objects[s]; } }


        protected Dictionary<String, object> objects = new Dictionary<String, object>();
        public void Add(String s, object obj) { objects.Add(s, obj); }
        public bool ContainsKey(String s) { return objects.ContainsKey(s); }
        public void Remove(String s) { objects.Remove(s); }
        public int Count { get { return objects.Count; } }
        public void Clear() { objects.Clear(); }
    }

    class buBackupSelectionList : buSelectionList
    {
        /// <summary>
        /// The clone is shallow: it gets a new dictionary, but reference-type values are shared
        /// with the original.
        /// </summary>
        public buBackupSelectionList Clone()
        {
            buBackupSelectionList result = new buBackupSelectionList();
            foreach (String s in objects.Keys)
                result.Add(s, objects[s]);
            return result;
        }
    }

    class buRestoreSelectionList : buSelectionList
    {
        /// <summary>
        /// Shallow in the same way as buBackupSelectionList.Clone.
        /// </summary>
        public buRestoreSelectionList Clone()
        {
            buRestoreSelectionList result = new buRestoreSelectionList();
            foreach (String s in objects.Keys)
                result.Add(s, objects[s]);
            return result;
        }
    }
}
