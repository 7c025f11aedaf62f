/*
 * Modal confirmation window for deletions that shows a message, an optional path and, when a
 * caller supplies one, a list of item names, then records whether the user pressed Yes or No. The
 * four-argument constructor fixes a DeleteType, and that type decides which of the six remember
 * flags a Yes click copies the check box state into. After the dialog closes, callers read the
 * answer through GetAnswerType and the remembered choice through the matching property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tordadex.Sft.Process;

namespace AppvGenWpf.AdditionalForms
{
    public partial class DeleteDialogBox : Window
    {
        /// <summary>
        /// The four-argument constructor sets this to Default, and only the Yes and No buttons
        /// change it, so closing the window any other way leaves Default.
        /// </summary>
        private DeleteAnswerType answerType;
        /// <summary>
        /// Chooses the single remember flag that CheckRememberAnswer writes.
        /// </summary>
        private DeleteType deleteType;

        /// <summary>
        /// Each flag starts false and is written only on a Yes click, and only for the delete type
        /// this dialog was built with.
        /// </summary>
        private bool folderRememberAnswer = false;
        private bool filesRememberAnswer = false;
        private bool regKeyRememberAnswer = false;
        private bool regValuesRememberAnswer = false;
        private bool servisesRememberAnswer = false;
        private bool osdRememberAnswer = false;

        public bool FilesRememberAnswer
        {
            get
            {
                return filesRememberAnswer;
            }
        }
        public bool FolderRememberAnswer
        {
            get
            {
                return folderRememberAnswer;
            }
        }
        public bool RegKeyRememberAnswer
        {
            get
            {
                return regKeyRememberAnswer;
            }
        }
        public bool RegValueRememberAnswer
        {
            get
            {
                return regValuesRememberAnswer;
            }
        }
        public bool ServisesRememberAnswer
        {
            get
            {
                return servisesRememberAnswer;
            }
        }
        public bool OsdRememberAnswer
        {
            get
            {
                return osdRememberAnswer;
            }
        }

        public DeleteDialogBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="caption">Caption of window</param>
        /// <param name="message">Message for delete</param>
        public DeleteDialogBox(string caption, string message, string path, DeleteType dType)
        {
            InitializeComponent();
           
            Title = caption;
            MessageContent.Text = message;
            MessagePath.Text = path;
            // A null or empty path collapses the path text so no blank line is shown.
            if (string.IsNullOrEmpty(path))
            {
                MessagePath.Visibility = Visibility.Collapsed;
            }
            answerType = DeleteAnswerType.Default;
            deleteType = dType;
        }
        /// <summary>
        /// Yes button action
        /// </summary>
        private void YesClickButton(object sender, RoutedEventArgs e)
        {
            answerType = DeleteAnswerType.Yes;
            // The remember state is captured only on Yes; a No click leaves every flag as it was.
            CheckRememberAnswer();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Chack the rememberBox and save results for answer types
        /// </summary>.
        private void CheckRememberAnswer()
        {
            // One flag at most is written per call, chosen by deleteType; a delete type outside
            // these cases writes none.
            switch (deleteType)
            {
                case DeleteType.Folder:
                    folderRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
                case DeleteType.Files:
                    filesRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
                case DeleteType.RegistryKey:
                    regKeyRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
                case DeleteType.RegistryValues:
                    regValuesRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
                case DeleteType.Servises:
                    servisesRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
                case DeleteType.Osd:
                    osdRememberAnswer = rememberAnswerChackBox.IsChecked.Value;
                    break;
            }            
        }

        /// <summary>
        /// No button action
        /// </summary>
        private void NoClickButton(object sender, RoutedEventArgs e)
        {
            answerType = DeleteAnswerType.No;
            // DialogResult is true for No as well, so callers must use GetAnswerType rather than
            // the dialog result to tell Yes from No.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Get answer on message
        /// </summary>
        /// <returns>Answer enum</returns>
        public DeleteAnswerType GetAnswerType()
        {
            return answerType;
        }

        /// <summary>
        /// Items are appended rather than replaced, so a second call adds to the names already
        /// listed; an empty list still makes the list box visible.
        /// </summary>
        internal void SetFilesToDeleteList(List<SftFileEntity> filesToDelete)
        {
            foreach(var it in filesToDelete)
            {
                deleteFilesListBox.Items.Add(it.Name);
            }
            deleteFilesListBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the same list box as SetFilesToDeleteList, so using both on one dialog mixes file
        /// names and value names in one list.
        /// </summary>
        internal void SetRegValuesToDeleteList(List<string> namesToDelete)
        {
            foreach (string name in namesToDelete)
            {
                deleteFilesListBox.Items.Add(name);
            }
            deleteFilesListBox.Visibility = Visibility.Visible;
        }
    }
}
