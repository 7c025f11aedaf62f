/*
 * Lets the user pick one drive from the machine's drive list. Each constructor sets the four
 * drive-type filters and the caption text, then calls InitializeDrive, which enumerates
 * DriveInfo.GetDrives once, turns each drive into a driveItem with a description and icon path,
 * and binds the result to listBoxDrive. Selection, double-click, OK and Cancel then update the
 * drive field and DialogResult, so the caller checks the bool from ShowDialog and then reads
 * Drive. The filters and Title are read only while the constructor runs, so changing them
 * afterward does not refresh the list or the label.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BusinessLayer.Common.Messaging;

namespace AppvGenWpf.DialogBoxes {
    public partial class selectDrive : Window{
        /// <summary>
        /// Root path of the chosen drive (DriveInfo.Name, such as "C:\"); InitializeDrive resets it
        /// to empty, and it stays empty until an item is selected.
        /// </summary>
        private string drive;
        /// <summary>
        /// The four Show flags are read only inside InitializeDrive, so they must hold their final
        /// values before that call in the constructor.
        /// </summary>
        private bool showFixed;
        private bool showCDRom;
        private bool showNetwork;
        private bool showRemovable;

        /// <summary>
        /// Text placed in label1 with " : " appended; this property hides Window.Title, so
        /// assigning it through this class does not go to the window's own Title.
        /// </summary>
        private string title;
        public string Drive {
                                get {
                                    return drive;
                                }
                            }
        public bool ShowFixed {
											get { 
                                                    return showFixed; 
                                                 }
											set {
                                                    showFixed = value; 
                                                }
									    }
        public bool ShowCDRom {
                                  get { 
                                          return showCDRom; 
                                      }
                                  set {
                                          showCDRom = value; 
                                      }
                              }
        public bool ShowNetwork {
		    							get { 
                                                return showNetwork; 
                                             }
		    					        set {
                                                showNetwork = value; 
                                            }
                                }
        public bool ShowRemovable {
		    							  get { 
                                                  return showRemovable; 
                                              }
		    					    	  set {
                                                  showRemovable = value; 
                                              }
                                  }
        public string Title {
		    					    get { 
                                            return title; 
                                        }
		    						set { 
                                            title = value; 
                                        }
                            }

        /// <summary>
        /// Lists every drive type and uses the localized caption from the message catalog.
        /// </summary>
        public selectDrive() {
            // Must come first because InitializeDrive writes to label1 and listBoxDrive, which
            // exist only after the XAML is loaded.
            InitializeComponent();

            ShowCDRom = true;
            ShowFixed = true;
            ShowRemovable = true;
            ShowNetwork = true;

            Title = Messages.GetText("SELC_DRV");

            InitializeDrive();
        }
        public selectDrive(string sTitle) {
                                             InitializeComponent();
                                             ShowCDRom = true;
                                             ShowFixed = true;
                                             ShowRemovable = true;
                                             ShowNetwork = true;

                                             Title = sTitle;

                                             InitializeDrive();
                                         }
        /// <summary>
        /// Filter flags come in the order fixed, CD, network, removable, which differs from the
        /// order they are assigned below.
        /// </summary>
        public selectDrive(bool sFixed, bool sCD, bool sNetwork, bool sRemovable) {
                                                                                     InitializeComponent();
                                                                                     ShowCDRom = sCD;
                                                                                     ShowFixed = sFixed;
                                                                                     ShowRemovable = sRemovable;
                                                                                     ShowNetwork = sNetwork;
                                                                                     Title = Messages.GetText("SELC_DRV");;

                                                                                     InitializeDrive();
                                                                                 }
        public selectDrive(bool sFixed, bool sCD, bool sNetwork, bool sRemovable, string sTitle) {
                                                                                                     InitializeComponent();
                                                                                                     ShowCDRom = sCD;
                                                                                                     ShowFixed = sFixed;
                                                                                                     ShowRemovable = sRemovable;
                                                                                                     ShowNetwork = sNetwork;
                                                                                                     Title = sTitle;

                                                                                                     InitializeDrive();
                                                                                                 }
        /// <summary>
        /// Hides Window.ShowDialog to return a plain bool; Cancel sets false and OK or double-click
        /// set true, and a window closed without setting DialogResult also yields false.
        /// </summary>
        public bool ShowDialog() {
            return base.ShowDialog().Value;
        }

        /// <summary>
        /// Builds the drive list from a single DriveInfo.GetDrives snapshot; drives added or
        /// removed while the dialog is open do not appear.
        /// </summary>
        private void InitializeDrive() {
            DriveInfo[] allDrive = DriveInfo.GetDrives();
            List<driveItem> iteams = new List<driveItem>();
            foreach (DriveInfo d in allDrive) {
                label1.Content =Title + " : " ;
                string iconPath = string.Empty;
                string vName = string.Empty;
                bool add = true;
                // VolumeLabel is read only for ready drives, because an empty CD tray or a
                // disconnected network share is not ready; those fall back to the default names
                // below.
                vName = d.IsReady?d.VolumeLabel:string.Empty;
                // Drive types outside these four cases keep add = true, an empty icon path and the
                // volume label (or empty), so they are always listed whatever the flags say.
                switch (d.DriveType) {
                case DriveType.CDRom:
                        iconPath = "../Resources/CD.ico";
                        add = showCDRom;
                        if (vName == string.Empty) vName = "CD/DVD Drive";
                        break;
                case DriveType.Network:
                        iconPath = "../Resources/Network.ico";
                        add = showNetwork;
                        if (vName == string.Empty) vName = "Network Drive";
                        // Example: an unreachable mapped share "Z:\" is listed as "Network Drive"
                        // with the disconnected icon instead of Network.ico.
                        if (!d.IsReady) iconPath = "../Resources/Network_disc.ico";
                        break;
                case DriveType.Fixed:
                        add = showFixed;
                        if (vName == string.Empty) vName = "Local Disk";
                        iconPath = "../Resources/Local.ico";
                        break;
                case DriveType.Removable:
                        add = showRemovable;
                        // Check if it is Floopy drive
                        if (d.Name == "A:\\") {
                            if (vName == string.Empty) vName = "Floppy Disk";
                            iconPath = "../Resources/driveA.ico";
                        } else {
                            if (vName == string.Empty) vName="Removeble Disk";
                            iconPath = "../Resources/Removable.ico";
                        }
                        break;
                }
                // Items keep the order in which GetDrives returned them; if every flag is false,
                // the list can end up empty for the common drive types.
                if (add)
                    iteams.Add(new driveItem() {
                        Name = d.Name,
                        Icon = iconPath,
                        Description = vName
                    });
            }
            listBoxDrive.ItemsSource = iteams;
            // Starts with no selection, so Drive is empty when OK is pressed before any item is
            // picked.
            drive = string.Empty;
}

		private void cancelButton_Click(object sender, RoutedEventArgs e) {
                                           // Makes the overriding ShowDialog return false.
                                           DialogResult = false;
                                           Close();
                                       }
		private void listBoxDrive_SelectionChanged(object sender, SelectionChangedEventArgs e) {
                                                                   // Drive follows the selection and is empty once
                                                                   // the selection is cleared.
                                                                   drive = listBoxDrive.SelectedItem != null ? ((driveItem)listBoxDrive.SelectedItem).Name : string.Empty;
                                                               }
		private void okButton_Click(object sender, RoutedEventArgs e) {
                                       // Returns true even when nothing is selected, in which case
                                       // Drive is still the empty string.
                                       DialogResult = true;
                                       Close();
                                   }

        /// <summary>
        /// Plain holder for one list row: Name is the drive root that becomes Drive, Icon is a
        /// relative resource path, and Description is the volume label or a default name.
        /// </summary>
        private class driveItem {
                                    private string name;
                                    private string icon;
                                    private string description;

                                    #region public properties
                                    public string Name {
										                   get { 
                                                                 return name; 
                                                             }
										                   set { 
                                                                 name = value; 
                                                             }
									                   }
                                    public string Icon {
										                   get { 
                                                                 return icon; 
                                                             }
										                   set { 
                                                                 icon = value; 
                                                             }
									                   }
                                    public string Description {
										                          get { 
                                                                      return description; 
                                                                  }
										                          set { 
                                                                      description = value; 
                                                                  }
									                      }

                                    #endregion
                                }

		private void listBoxDrive_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
                                                                   // Ignores double-clicks that land where no item is
                                                                   // selected; otherwise it takes the clicked drive and
                                                                   // confirms at once, without pressing OK.
                                                                   if (listBoxDrive.SelectedIndex != -1){
                                                                       drive = ((driveItem)listBoxDrive.SelectedItem).Name;
                                                                       DialogResult = true;
                                                                       Close();
}

                                                                                                        }
    }
}
