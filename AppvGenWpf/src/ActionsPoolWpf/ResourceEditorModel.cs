/*
 * Shared view model for a resource editor form that stores the chosen script type, timing and
 * event and the entered texts. From these it derives whether OK and the destination and
 * command-line boxes are enabled. Every setter raises PropertyChanged only on a real change, and
 * the model listens to its own event, so any input change reruns the enablement rules. The derived
 * flags use the same setters, so recomputing them fires more events that re-enter the handler
 * until no value changes.
 */
using System;
using System.ComponentModel;
using Tordadex.Sft.ActionsPool.Classes;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.ActionsPoolWpf
{
    public class ResourceEditorModel: INotifyPropertyChanged
    {
        private static ResourceEditorModel _instance;
        public static ResourceEditorModel Instance { get { if (_instance == null) _instance = new ResourceEditorModel(); return _instance; } }
        /// <summary>
        /// Nullable so an unselected choice is distinct from any enum value; the OK rule needs all
        /// three of these to be non-null.
        /// </summary>
        private ActionsPoolResourceType? _scriptType;
        private ScriptTimings? _timing;
        private ScriptEvents? _event;
        private string _wait;
        private string _protect;
        /// <summary>
        /// Parse starts true while the other inputs start empty or null, so a fresh form has
        /// parsing on and OK disabled.
        /// </summary>
        private bool _parse = true;
        private string _source;
        private string _destination;
        private string _cmdline;
        private bool _isButtonOkEnabled;
        private bool _isTextBoxDestinationEnabled;
        private bool _isTextBoxCmdLineEnabled;

        /// <summary>
        /// The constructor is public, so instances beyond Instance can exist, and each one wires
        /// its own handler here before any property is set.
        /// </summary>
        public ResourceEditorModel()
        {
            PropertyChanged += Instance_PropertyChanged;
        }

        /// <summary>
        /// Runs after every change, including changes of the derived flags it sets itself; the loop
        /// stops because their setters ignore equal values.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // OK needs type, timing and event chosen, plus either a command line or a source, or
            // else a destination. Example: with EXE, a timing and an event set, an empty Source
            // and CmdLine and a Destination of "x", the result is true; with all three texts empty
            // it is false.
            this.IsButtonOkEnabled = this.ScriptType != null && this.Timing != null && this.Event != null && (!(string.IsNullOrEmpty(this.CmdLine) && string.IsNullOrEmpty(this.Source)) || !string.IsNullOrEmpty(this.Destination));
            // Both boxes follow the same rule: they are enabled only when the type is EXE, and
            // disabled while no type is chosen.
            this.IsTextBoxCmdLineEnabled = this.ScriptType != null && this.ScriptType.Value.Equals(ActionsPoolResourceType.EXE);
            this.IsTextBoxDestinationEnabled = this.ScriptType != null && this.ScriptType.Value.Equals(ActionsPoolResourceType.EXE);
        }


        public ActionsPoolResourceType? ScriptType 
        {
            get
            {
                return _scriptType;
            }
            set 
            {
                // Nullable comparison: going from null to a value or from a value to null counts
                // as a change, while two nulls do not.
                if (_scriptType != value)
                {
                    _scriptType = value;
                    RaisePropertyChanged("ScriptType");
                }
            }
        }

        public ScriptTimings? Timing 
        {
            get
            {
                return _timing;
            }
            set 
            {
                if (_timing != value)
                {
                    _timing = value;
                    RaisePropertyChanged("Timing");
                }
            }
        }

        public ScriptEvents? Event
        {
            get
            {
                return _event;
            }
            set
            {
                if (_event != value)
                {
                    _event = value;
                    RaisePropertyChanged("Event");
                }
            }
        }

        public string Wait 
        {
            get
            {
                return _wait;
            }
            set
            {
                if (_wait != value)
                {
                    _wait = value;
                    RaisePropertyChanged("Wait");
                }
            }
        }

        public string Protect 
        {
            get
            {
                return _protect;
            }
            set
            {
                if (_protect != value)
                {
                    _protect = value;
                    RaisePropertyChanged("Protect");
                }
            }
        }

        public bool Parse  
        {
            get
            {
                return _parse;
            }
            set 
            {
                if (_parse != value)
                {
                    _parse = value;
                    RaisePropertyChanged("Parse");
                }
            }
        }

        public string Source  
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    RaisePropertyChanged("Source");
                }
            }
        } 
        public string Destination  
        {
            get
            {
                return _destination;
            }
            set
            {
                if (_destination != value)
                {
                    _destination = value;
                    RaisePropertyChanged("Destination");
                }
            }
        } 
        public string CmdLine  
        {
            get
            {
                return _cmdline;
            }
            set
            {
                if (_cmdline != value)
                {
                    _cmdline = value;
                    RaisePropertyChanged("CmdLine");
                }
            }
        }

        /// <summary>
        /// Derived flag written by the handler; setting it from outside lasts only until the next
        /// input change recomputes it.
        /// </summary>
        public bool IsButtonOkEnabled
        {
            get
            {
                return _isButtonOkEnabled;
            }
            set
            {
                if (_isButtonOkEnabled != value)
                {
                    _isButtonOkEnabled = value;
                    RaisePropertyChanged("IsButtonOkEnabled");
                }

            }
        }

        public bool IsTextBoxDestinationEnabled
        {
            get
            {
                return _isTextBoxDestinationEnabled;
            }
            set
            {
                if (_isTextBoxDestinationEnabled != value)
                {
                    _isTextBoxDestinationEnabled = value;
                    RaisePropertyChanged("IsTextBoxDestinationEnabled");
                }

            }
        }

        public bool IsTextBoxCmdLineEnabled
        {
            get
            {
                return _isTextBoxCmdLineEnabled;
            }
            set
            {
                if (_isTextBoxCmdLineEnabled != value)
                {
                    _isTextBoxCmdLineEnabled = value;
                    RaisePropertyChanged("IsTextBoxCmdLineEnabled");
                }

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so only this class's own setters can announce changes, unlike the public raise
        /// method on the editor helper.
        /// </summary>
        private void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
