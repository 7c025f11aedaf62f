/*
 * Holds one script entry of an XML document: event, timing, protect, wait and timeout map to
 * attributes, while the script text and an href map to child elements. Each property setter raises
 * PropertyChanged only when the stored value changes, so bound views refresh once per edit.
 * ScriptType is not serialized. It is worked out on first read from the body's language or,
 * failing that, from HRef, and then cached. BindingContent uses it to pick which of those two
 * strings a view edits.
 */
using System;
using Tordadex.Sft.ActionsPool.Classes;
using System.Xml.Serialization;
using System.ComponentModel;
namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class Script : INotifyPropertyChanged
    {
        #region variables

        /// <summary>
        /// ID is marked XmlIgnore, so it never round-trips through XML and lives only in memory.
        /// </summary>
        private int _id;
        private ScriptEvents _event;
        private ScriptTimings _timing;
        private string _protect;
        private string _wait;
        private string _timeout;
        private ScriptBodyClass _scriptBody;
        private string _href;
        /// <summary>
        /// Nullable so that null can mean "not yet resolved". The ScriptType getter fills it on
        /// first read and keeps that value afterwards.
        /// </summary>
        private ActionsPoolResourceType? _scriptType;

        #endregion

        #region properties

        [XmlIgnore]
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("ID");
                }
            }
        }

        [XmlAttribute("EVENT")]
        public ScriptEvents Event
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

        [XmlAttribute("TIMING")]
        public ScriptTimings Timing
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
        [XmlAttribute("PROTECT")]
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
        [XmlAttribute("WAIT")]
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
        [XmlAttribute("TIMEOUT")]
        public string Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    RaisePropertyChanged("Timeout");
                }
            }
        }

        /// <summary>
        /// The body object is compared by reference, so assigning the same instance raises nothing.
        /// Edits made inside that object are not seen by this setter.
        /// </summary>
        [XmlElement("SCRIPTBODY")]
        public ScriptBodyClass ScriptBody
        {
            get
            {
                return _scriptBody;
            }
            set
            {
                if (_scriptBody != value)
                {
                    _scriptBody = value;
                    RaisePropertyChanged("ScriptBody");
                }
            }
        }

        [XmlElement("HREF")]
        public string HRef
        {
            get
            {
                return _href;
            }
            set
            {
                if (_href != value)
                {
                    _href = value;
                    RaisePropertyChanged("HRef");
                }
            }
        }

        /// <summary>
        /// Not serialized, so after loading from XML the type is rebuilt from the content instead
        /// of being read back.
        /// </summary>
        [XmlIgnore]
        public ActionsPoolResourceType ScriptType
        {
            get
            {
                // Resolution runs only while the field is unset. Once cached, later changes to
                // ScriptBody.Language or HRef leave the type unchanged unless ScriptType is
                // assigned.
                if (!_scriptType.HasValue)
                {
                    // A non-empty body wins over HRef: a Batch body with HRef also filled resolves
                    // to Batch, not CommandLine.
                    if (ScriptBody != null && !string.IsNullOrEmpty(ScriptBody.ScriptBody) && ScriptBody.ScriptBody.Length > 0)
                    {
                        switch (ScriptBody.Language)
                        {
                            case ScriptBodyLanguage.Batch:
                                this._scriptType = ActionsPoolResourceType.Batch;
                                RaisePropertyChanged("ScriptType");
                                break;
                            case ScriptBodyLanguage.JScript:
                                this._scriptType = ActionsPoolResourceType.JScript;
                                RaisePropertyChanged("ScriptType");
                                break;
                            case ScriptBodyLanguage.Perl:
                                this._scriptType = ActionsPoolResourceType.Perl;
                                RaisePropertyChanged("ScriptType");
                                break;
                            default:
                                // Any language other than the three mapped ones stops resolution
                                // with NotSupportedException, which names the language in its
                                // message.
                                throw new NotSupportedException(string.Format("Cannot resolve \"{0}\" script type!", ScriptBody.Language));
                        }
                    }
                    else if (HRef.Length > 0)
                    {
                        this._scriptType = ActionsPoolResourceType.CommandLine;
                        RaisePropertyChanged("ScriptType");
                    }
                }
                return this._scriptType.Value;
            }
            // Assigning a value overrides the derived one, which lets callers switch which string
            // BindingContent edits.
            set
            {
                if (this._scriptType != value)
                {
                    this._scriptType = value;
                    RaisePropertyChanged("ScriptType");
                }
            }
        }

        [XmlIgnore]
        public string BindingContent
        {
            // Reading this property forces ScriptType resolution, so any exception from it also
            // surfaces through the binding.
            get
            {
                if (ScriptType == ActionsPoolResourceType.CommandLine)
                    return HRef;
                else
                    return ScriptBody.ScriptBody;
            }
            set
            {
                // Going through the HRef setter raises "HRef" first and then "BindingContent", so
                // listeners of either name refresh.
                if (ScriptType == ActionsPoolResourceType.CommandLine)
                {
                    if (HRef != value)
                    {
                        HRef = value;
                        RaisePropertyChanged("BindingContent");
                    }
                }
                else
                {
                    // Writes straight into the body object. For this change, this class raises
                    // only "BindingContent".
                    if (ScriptBody.ScriptBody != value)
                    {
                        ScriptBody.ScriptBody = value;
                        RaisePropertyChanged("BindingContent");
                    }
                }
            }
        }

        /// <summary>
        /// Plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get;
            set;
        }

        #endregion

        public Script()
        {
            // The body object is created up front so that BindingContent's non-command-line path
            // has an instance to write into.
            this.ScriptBody = new ScriptBodyClass();
            this._scriptType = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        private void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
