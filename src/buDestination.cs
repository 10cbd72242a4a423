/*
 * Describes one backup target, either a local directory or an FTP server as chosen by Type. buTask
 * saves and loads these fields in its XML task file, and ToString builds the label for the target.
 */
using System;
using System.Windows.Forms;
using System.IO;
namespace BogUp
{
    class buDestination
    {

        public const int DIRECTORY = 0;
        public const int FTP= 1;

        public int Type = DIRECTORY;
        public string Directory = "";
        public string FtpHost = "";
        public string FtpUsername = "";
        public string FtpPassword = "";
        public string FtpDirectory = "/";
        public FTPFactory ftpFactory = new FTPFactory();

        public string ActualDirectory = "";

        public override string ToString()
        {
            if (Type == DIRECTORY)
            {
                return Form1.Translate("Directory") + ": " +Directory;
            }
            if (Type == FTP)
            {
                return "FTP: " + FtpHost;
            }
            // Any Type other than DIRECTORY or FTP yields an empty label.
            return "";
        }
    }
}
