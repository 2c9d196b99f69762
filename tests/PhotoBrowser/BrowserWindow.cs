using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrileTor.ApplicationFramework.DialogBoxes;
using BrileTor.PhotoDialog;

namespace BrileTor.Tests.PhotoBrowser
{
    /// <summary>
    /// The program's main window, opened as Main opens it, with its About box closed by its
    /// Close button; the window's parts are reached by their field names.
    /// </summary>
    public sealed class BrowserWindow : IDisposable
    {
        public readonly PhotoBrowserForm Form = new PhotoBrowserForm();
        public bool AboutBoxShown;

        /// <summary>
        /// The window reads the photo property definitions from Data beside the program that
        /// runs it, here the test host, so they are copied there.
        /// </summary>
        static BrowserWindow()
        {
            string data = Path.Combine(Application.StartupPath, "Data");
            Directory.CreateDirectory(data);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")))
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)), true);
        }

        public BrowserWindow()
        {
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            closer.Interval = 200;
            closer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    AboutForm about = open as AboutForm;
                    if (about != null && about.Visible)
                    {
                        AboutBoxShown = true;
                        closer.Stop();
                        Get<Button>(about, "xpButtonClose").PerformClick();
                        return;
                    }
                }
            };
            closer.Start();
            Form.Show();
            Pump(() => AboutBoxShown && Form.Visible, 20);
        }

        public T Get<T>(string field)
        {
            return Get<T>(Form, field);
        }

        public static T Get<T>(object owner, string field)
        {
            return (T) owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Handles the window's messages until <em>done</em> or the time runs out; says which.
        /// </summary>
        public static bool Pump(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
            return true;
        }

        /// <summary>
        /// Loads <em>folder</em> as Load does, and waits until the thumbnails are made.
        /// </summary>
        public void Load(string folder, bool subdirectories)
        {
            Get<Label>("labelDirectory").Text = folder;
            Get<CheckBox>("checkBoxSubDirectory").Checked = subdirectories;
            Get<Button>("xpButtonGetPhotos").PerformClick();
            WaitForEnd();
        }

        /// <summary>
        /// Waits until the load ends and its Cancel button turns back into Help.
        /// </summary>
        public void WaitForEnd()
        {
            Pump(() => Get<Button>("xpButtonCancel").Text == "Help", 60);
        }

        /// <summary>
        /// Runs <em>action</em>, and answers with <em>answer</em> the first form of type T that
        /// opens meanwhile, such as a dialog it shows.
        /// </summary>
        public static T Answer<T>(Action action, Action<T> answer) where T : Form
        {
            return Answer<T>(action, answer, form => true);
        }

        public static T Answer<T>(Action action, Action<T> answer, Func<T, bool> which) where T : Form
        {
            T found = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open is T && open.Visible && found == null && which((T) open))
                    {
                        found = (T) open;
                        timer.Stop();
                        answer(found);
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return found;
        }

        public void Dispose()
        {
            Form.Close();
            Application.DoEvents();
        }
    }
}
