/*
 * Holds a directory-exists dialog's state in one shared, lazily created instance: a chosen action
 * plus message text, with only message changes notifying bound views.
 */
using System;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf.AdditionalForms
{
    public class DirectoryExistsDialogModel : PropertyNotifier
    {
        private static DirectoryExistsDialogModel _instance;
        private string _messageContent;
        public static DirectoryExistsDialogModel Instance
        {
            get
            {
                // Created on first read; later reads return that same object.
                if (_instance == null)
                    _instance = new DirectoryExistsDialogModel();
                return _instance;
            }
        }

        DirExistAction dh;
        public DirExistAction Action
        {
            get { return dh; }
            set
            {
                // No change notification is raised here.
                dh = value;
            }
        }


        public string MessageContent
        {
            get { return _messageContent; }
            set
            {
                // Equal values return early, so no redundant notification fires.
                if (_messageContent == value)
                    return;
                _messageContent = value;
                RaisePropertyChanged("MessageContent");
            }
        }
    }
}
