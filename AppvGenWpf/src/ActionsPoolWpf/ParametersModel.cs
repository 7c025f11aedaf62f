/*
 * Shared, lazily created holder for the replacement-parameter collection that views can bind to;
 * Parameters stays null until some code assigns a collection.
 */
using System.Collections.ObjectModel;
using Tordadex.Sft.ActionsPool.Classes;

namespace AppvGenWpf.ActionsPoolWpf
{
    public class ParametersModel
    {
        private static ParametersModel _instance;
        public static ParametersModel Instance { get { if (_instance == null) _instance = new ParametersModel(); return _instance; } }
        public ObservableCollection<ReplaceParametersClass> Parameters { get; set; }
    }
}
