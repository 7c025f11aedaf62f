using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The DEPENDENCY element: the client version and the scripts. The order of the scripts is
    /// kept in their IDs; Scripts shows them sorted by ID and re-sorts on Refresh.
    /// </summary>
    [Serializable]
    public class Dependency
    {
        [XmlElement("CLIENTVERSION")]
        public ClientVersion ClientVersion { get; set; }

        [XmlElement("SCRIPT")]
        public List<Script> _scripts = new List<Script>();

        [NonSerialized]
        private ICollectionView scripts;

        [XmlIgnore]
        public ICollectionView Scripts
        {
            get { return scripts ?? (scripts = CreateScriptsView()); }
        }

        private ICollectionView CreateScriptsView()
        {
            var view = new ListCollectionView(_scripts);
            view.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));
            return view;
        }

        /// <summary>
        /// Adds the script after the last one.
        /// </summary>
        public void AddScript(Script script)
        {
            script.ID = _scripts.Count == 0 ? 0 : _scripts.Max(s => s.ID) + 1;
            _scripts.Add(script);
            Scripts.Refresh();
        }

        public void RemoveScripts(Predicate<Script> match)
        {
            _scripts.RemoveAll(match);
        }
    }
}
