using System;
using System.IO;
using System.Windows.Forms;

namespace BogUp
{
    /// <summary>
    /// The main window: lists the tasks saved in the Tasks folder beside the program.
    /// </summary>
    class Form1 : Form
    {
        public ListBox TaskList = new ListBox();

        public Form1()
        {
            Text = "BogUp";
            TaskList.Dock = DockStyle.Fill;
            string directory = Application.StartupPath + "\\Tasks";
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory, "*.xml"))
                {
                    buTask task = new buTask();
                    task.LoadFromFile(file);
                    TaskList.Items.Add(task);
                }
            }
            Controls.Add(TaskList);
        }

        /// <summary>
        /// The program's texts are in English only, so a text is shown as it is given.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }

        /// <summary>
        /// A byte count as short text: "512 B", "1.5 KB", "5 MB".
        /// </summary>
        public static string NiceFileSize(long size)
        {
            if (size < 1024) return size + " B";
            string[] units = { "KB", "MB", "GB" };
            double value = size / 1024.0;
            int i = 0;
            while (value >= 1024 && i < units.Length - 1)
            {
                value /= 1024;
                i++;
            }
            return value.ToString("0.#") + " " + units[i];
        }
    }
}
