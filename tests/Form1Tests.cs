/*
 * Each test drives Form1's list button against a throwaway folder tree in the temp directory, then
 * reads back the saved XML. Tests set the static Form1.path before every click, so they share that
 * field and depend on setting it first. ClickCreateList shows the form and clicks the button.
 * SavedEntries asserts that exactly one timestamped list exists and returns its add elements as
 * sorted key|value strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ttBrowserUpdateList;
using Xunit;

namespace ttBrowserUpdateList.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Shows a new Form1 and clicks its button; a timer started first closes the message box
        /// that the click shows, from inside the dialog's own loop.
        /// </summary>
        private static void ClickCreateList()
        {
            Form1 form = new Form1();
            form.Show();
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // ToList takes a snapshot of OpenForms first, because closing a form changes that
                // collection during enumeration.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                {
                    open.Close();
                }
            };
            timer.Start();
            ((Button)form.Controls["btnCreateList"]).PerformClick();
            timer.Stop();
            form.Dispose();
        }

        private static string NewTree()
        {
            // A GUID name keeps runs apart. The trailing separator matters because Form1.path is
            // set from this value, and the expected values have no leading separator.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            return root;
        }

        private static void Write(string root, string relative)
        {
            string file = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
        }

        private static string[] SavedEntries(string root)
        {
            string[] saved = Directory.GetFiles(Path.Combine(root, "UpdateList"));
            Assert.Single(saved);
            // The name must be the prefix, exactly fourteen digits, then .xml.
            Assert.Matches(@"^UpdateList\d{14}\.xml$", Path.GetFileName(saved[0]));
            XmlDocument doc = new XmlDocument();
            doc.Load(saved[0]);
            // Ordinal sorting keeps the comparison independent of file order and culture.
            return doc.SelectNodes("file/list/add").Cast<XmlElement>()
                .Select(e => e.GetAttribute("key") + "|" + e.GetAttribute("value"))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void ClickSavesListOfFilesWithRelativeFolders()
        {
            string root = NewTree();
            Write(root, "top.txt");
            Write(root, Path.Combine("sub", "inner.txt"));
            Write(root, "debug.log");
            Write(root, Path.Combine("Cache", "cached.txt"));
            // A folder whose path repeats the base path: only the prefix is removed.
            Write(root, "x" + root + "y" + Path.DirectorySeparatorChar + "deep.txt");
            // An earlier run's list, in the folder the new one is saved to.
            string earlier = Path.Combine("UpdateList", "UpdateList20240305140709.xml");
            Write(root, earlier);
            Form1.path = root;

            ClickCreateList();
            // Deleting the earlier list leaves only the new one for SavedEntries' single-file
            // check.
            File.Delete(root + earlier);

            // debug.log, cached.txt and the earlier list are absent from the expected entries;
            // folder values end in a backslash.
            Assert.Equal(new[] { "deep.txt|x" + root + "y\\", "inner.txt|sub\\", "top.txt|" }, SavedEntries(root));
        }

        [Fact]
        public void FailedClicksSaveNothingAndLeaveNothingForTheNext()
        {
            string root = NewTree();
            Write(root, "top.txt");
            Write(root, Path.Combine("sub", "inner.txt"));
            // A plain file named UpdateList blocks creating the output folder, so this click must
            // fail.
            Write(root, "UpdateList");
            Form1.path = root;

            ClickCreateList();
            Assert.False(Directory.Exists(Path.Combine(root, "UpdateList")));

            // A folder that doesn't exist gives the second failing click.
            string missing = NewTree() + "missing" + Path.DirectorySeparatorChar;
            Form1.path = missing;
            ClickCreateList();
            Assert.False(Directory.Exists(missing));

            // Once the blocking file is gone, a click on the same root must save only the real
            // files.
            File.Delete(Path.Combine(root, "UpdateList"));
            Form1.path = root;
            ClickCreateList();
            Assert.Equal(new[] { "inner.txt|sub\\", "top.txt|" }, SavedEntries(root));
        }
    }
}
