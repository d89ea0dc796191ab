/*
 * Builds an XML update list of the files under the application's base directory. A click clears
 * the shared static JArray, checks that the directory exists, then walks it recursively with
 * GetChildDicsName, which adds one key/value entry per file (the file name and its relative
 * folder), skipping the listed names. If any entries were gathered, SetUpdateList writes them as
 * add elements under file/list, saves the result in an UpdateList folder with a timestamped name
 * and exits the application. Errors from writing are shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ttBrowserUpdateList
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Base directory of the running application; the relative folders and the UpdateList paths
        /// are built from it by string concatenation, so these rely on it ending with a separator.
        /// </summary>
        public static string path = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Entries of the current click; cleared when a click starts.
        /// </summary>
        public static JArray fileStringArray = new JArray();
        public Form1()
        {
            InitializeComponent();
        }

        private void btnCreateList_Click(object sender, EventArgs e)
        {
            // The array is static and shared, so clearing it first keeps entries from an earlier
            // click from being written again.
            fileStringArray.Clear();
            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("路径不存在!");
            }
            else
            {
                DirectoryInfo mydir = new DirectoryInfo(path);
                if (!mydir.Exists)
                {
                    MessageBox.Show("路径不存在!");
                }
                else
                {
                    GetChildDicsName(mydir);
                }
            }
            // A missing directory or a tree with no listable files writes nothing and leaves the
            // form open.
            if (fileStringArray.Count > 0)
            {
                SetUpdateList();
            }
        }
        /// <summary>
        /// Depth-first walk: a directory's files are added before its subdirectories are visited,
        /// and that sets the entry order in the XML. The returned direct subdirectories are not
        /// used by the click handler.
        /// </summary>
        public static DirectoryInfo[] GetChildDicsName(DirectoryInfo dir)
        {
            FileInfo[] fi = dir.GetFiles();
            DirectoryInfo[] di = dir.GetDirectories();
            foreach (FileInfo f in fi)
            {
                // Relative folder of this file: the base directory prefix is removed, and the base
                // directory ends with a separator, so a file two levels down gets "sub\inner\", a
                // top-level file "".
                string xpath = dir.FullName.Substring(path.Length);
                if (xpath != "")
                {
                    xpath = xpath + "\\";
                }
                string fileName = f.Name;
                // Files with these exact names are left out at every level, and the comparison is
                // case-sensitive.
                if (fileName == "debug.log" || fileName == "ttBrowser.exe.config" || fileName == "ttBrowserUpdate.exe.config" || fileName == "ttBrowserUpdateList.exe" || fileName == "ttBrowserUpdateList.exe.config" || fileName == "ttBrowserUpdateList.pdb" || fileName == "web.config")
                {
                    continue;
                }
                JObject entry = new JObject();
                entry.Add("key", fileName);
                entry.Add("value", xpath);
                fileStringArray.Add(entry);
            }
            if (di.Length != 0)
            {
                foreach (DirectoryInfo f1 in di)
                {
                    // Skipped folders, and the UpdateList folder that lists are saved to, are pruned
                    // with everything below them, since recursion never enters them.
                    if (f1.Name == "Cache" || f1.Name == "plugins" || f1.Name == "x64" || f1.Name == "x86" || f1.Name == "log" || f1.FullName == path + "UpdateList")
                    {
                        continue;
                    }
                    GetChildDicsName(f1);
                }
            }
            return di;
        }
        public void SetUpdateList()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("", "file", "");
                doc.AppendChild(element);
                // Selects the root element that was just appended, so node is the same element.
                XmlNode node = doc.SelectSingleNode("file");
                XmlElement elemList = doc.CreateElement("list");
                // Each entry becomes one add element with matching key and value attributes, in
                // walk order.
                foreach (JObject obj in fileStringArray)
                {
                    XmlElement elemAdd = doc.CreateElement("add");
                    elemAdd.SetAttribute("key", obj["key"].ToString());
                    elemAdd.SetAttribute("value", obj["value"].ToString());
                    elemList.AppendChild(elemAdd);
                }
                node.AppendChild(elemList);
                DateTime now = DateTime.Now;
                string DateTimeNow = now.ToString("yyyy-MM-dd");
                string TimeNow = now.ToString("HH:mm:ss");
                if (!Directory.Exists(path + "UpdateList"))
                {
                    Directory.CreateDirectory(path + "UpdateList");
                }
                // Seconds-resolution name, e.g. 2024-03-05 14:07:09 gives
                // UpdateList20240305140709.xml.
                string FileName = path + "UpdateList\\UpdateList" + DateTimeNow.Replace("-", "") + TimeNow.Replace(":", "") + ".xml";
                doc.Save(FileName);
                MessageBox.Show("生成更新列表成功");
                // The application exits only after a successful save, because an exception jumps
                // to the catch and keeps the form open.
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception e)
            {
                MessageBox.Show("生成失败:" + e.Message);
            }
        }



    }
}
