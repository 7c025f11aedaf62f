using System;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// The lookups of the package, made when first asked for.
    /// </summary>
    public partial class Msi
    {
        private readonly object lookupSync = new object();

        private LookupMaps lookupMaps;

        private LookupHelper lookupHelper;

        private LookupConfig lookupConfig;

        /// <summary>
        /// Raised when the lookup maps were loaded, the first time and after the package was read
        /// again.
        /// </summary>
        public event EventHandler OnCompletelyLoaded;

        /// <summary>
        /// Raised after a change of the Property table.
        /// </summary>
        public event EventHandler<UpdateEventArgs> PropertyMapsUpdated;

        public LookupMaps LookupMaps
        {
            get
            {
                LookupMaps maps;
                bool created = false;
                lock (lookupSync)
                {
                    if (lookupMaps == null)
                    {
                        lookupMaps = new LookupMaps(this);
                        created = true;
                    }

                    maps = lookupMaps;
                }

                if (created)
                {
                    maps.BeginLoad();
                }

                return maps;
            }
        }

        public LookupHelper LookupHelper
        {
            get
            {
                lock (lookupSync)
                {
                    return lookupHelper ?? (lookupHelper = new LookupHelper(this));
                }
            }
        }

        /// <summary>
        /// The lookup configuration, its standard folders telling whether this package has them.
        /// </summary>
        public LookupConfig LookupConfig
        {
            get
            {
                lock (lookupSync)
                {
                    return lookupConfig ?? (lookupConfig = new LookupConfig(this));
                }
            }
        }

        internal void OnLookupsLoaded()
        {
            var handler = OnCompletelyLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void OnPropertyMapsUpdated()
        {
            var handler = PropertyMapsUpdated;
            if (handler != null)
            {
                handler(this, new UpdateEventArgs());
            }
        }
    }

    public partial class MsiTable
    {
        /// <summary>
        /// The table as a standard table, in the "Table" spelling where there is one (e.g.
        /// DirectoryTable for Directory); null for another table.
        /// </summary>
        public MsiStandardTables? TableType
        {
            get
            {
                MsiStandardTables type;
                return Enum.TryParse(TableName + "Table", out type) || Enum.TryParse(TableName, out type) ? type : (MsiStandardTables?)null;
            }
        }
    }
}
