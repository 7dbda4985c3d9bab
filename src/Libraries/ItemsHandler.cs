using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AOUtils.Libraries
{
    /// <summary>
    /// Loads the item data that ships beside the program.
    /// </summary>
    public class ItemsHandler
    {
        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate;
        public event EventHandler<EventArgs> ResourcesLoaded;

        public XmlDocument Xml { get; private set; }

        /// <summary>
        /// The sorted names of the skills that the items modify.
        /// </summary>
        public List<string> Skills { get; private set; }

        /// <summary>
        /// Loads items.xml from the running program's folder. Runs on its own thread.
        /// </summary>
        public void LoadResources()
        {
            OnProgressUpdate("Loading items.xml", 0);
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "items.xml"));

            XmlNodeList itemElements = xml.DocumentElement.SelectNodes("item");
            List<string> skills = new List<string>();
            for (int i = 0; i < itemElements.Count; i++)
            {
                OptimizedItem item = new OptimizedItem((XmlElement)itemElements[i]);
                foreach (string skill in item.GetSkillValues().Keys)
                    if (!skills.Contains(skill))
                        skills.Add(skill);
                OnProgressUpdate(string.Empty, (i + 1) * 100 / itemElements.Count);
            }
            skills.Sort(StringComparer.Ordinal);

            Xml = xml;
            Skills = skills;
            OnProgressUpdate(itemElements.Count + " items loaded, " + skills.Count + " skills", 100);
            if (ResourcesLoaded != null)
                ResourcesLoaded(this, EventArgs.Empty);
        }

        void OnProgressUpdate(string message, int percent)
        {
            if (ProgressUpdate != null)
                ProgressUpdate(this, new ProgressUpdateEventArgs(message, percent));
        }
    }
}
