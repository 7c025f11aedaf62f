/*
 * Converts registry export files into RegItem objects for the importer. ParseRegFiles runs one
 * RegistryParser over each file in turn, reports progress through UpdateProgresText, and collects
 * a RegItem for each parsed entry along with the parser's error messages. The results stay in the
 * adapter until the next ParseRegFiles or Dispose, and GetParsedRegItems and GetErrorList read
 * them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tordadex.MsiEditor.ImportRegistryFile;
using VALVINEX.Common.RegFileParser;

namespace Tordadex.MsiEditor.Wpf.Adapters.ImportRegAdapter
{
    public class RegFileParseAdapter : IRegistryFileParser, IDisposable
    {
        private HashSet<string> errorCollection;
        /// <summary>
        /// Set semantics drop any RegItem equal to one already added, so a repeated entry appears
        /// only once.
        /// </summary>
        private readonly HashSet<RegItem> resultCollection;
        public ObservableCollection<RegItem> tempL;

        public RegFileParseAdapter()
        {
            resultCollection = new HashSet<RegItem>();
            errorCollection = new HashSet<string>();
        }

        public Action<string> OnErrorOrExeptionAction { get; set; }
        public Action OnFinishParse { get; set; }

        public Action<string> UpdateProgresText { get; set; }

        public void Dispose()
        {
            resultCollection.Clear();
        }

        /// <summary>
        /// Returns the live set, not a copy, so a later ParseRegFiles or Dispose empties what the
        /// caller holds.
        /// </summary>
        public IEnumerable<RegItem> GetParsedRegItems()
        {
            return resultCollection;
        }

        public IEnumerable<string> GetErrorList()
        {
            return errorCollection;
        }

        public void ParseRegFiles(string[] fileNames)
        {
            resultCollection.Clear();
            errorCollection.Clear();
            // One parser serves every file, and its progress callback is the same delegate the
            // adapter uses.
            var reg = new RegistryParser
            {
                UpdateProgressBarMessage = UpdateProgresText
            };
            foreach (string lfileName in fileNames)
            {
                UpdateProgresText.Invoke(string.Format(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("StarttoparseRegfile"), lfileName));
                reg.ParseRegFile(lfileName);
                if (reg.ErrorList != null && reg.ErrorList.Count > 0)
                {
                    // The error set is replaced by a new one filled from the parser's current
                    // ErrorList.
                    errorCollection = new HashSet<string>();
                    reg.ErrorList.ForEach(item => errorCollection.Add(item));
                }
                foreach (RegistryEntry item in reg.RegistryEntriesList)
                {
                    // Entries with IsRemove become StateType.Remove, and every other entry becomes
                    // StateType.Add.
                    var regItem = new RegItem(item.Key)
                    {
                        FullKey = item.Key,
                        ValueName = item.ValueName,
                        Value = item.Value,
                        State = item.IsRemove ? StateType.Remove : StateType.Add,
                        ItemType = item.RegistryType
                    };
                    UpdateProgresText.Invoke(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ParsingMSG") + " " + item.ValueName);
                    resultCollection.Add(regItem);
                }
            }
        }
    }
}
