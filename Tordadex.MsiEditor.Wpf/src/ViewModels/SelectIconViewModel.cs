/*
 * Extracts icons from a user-chosen file and lets the user save one of them as an .ico into the
 * package's temporary folder. Browse or Load start DoWork on a background task that fills the
 * private temp list. A continuation on the UI thread copies that list into ImagesCollection,
 * selects the first image and sets CanUseOk. DoWork loads an icon helper assembly from disk into a
 * separate AppDomain and calls it by reflection. Ok writes the selected icon and records its path
 * in SelectedIconPath. Dispose unloads the helper domain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Extensions;
using Tordadex.MsiEditor.Wpf.Commands;
using Microsoft.Win32;
using Size = System.Drawing.Size;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class SelectIconViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        private string filePath;
        /// <summary>
        /// Holds the domain created by the most recent DoWork run; Dispose unloads whichever domain
        /// this field references at that time.
        /// </summary>
        private AppDomain tempAppDomain;
        private bool isProcessRunning;
        private ImageClass selectedImage;
        private bool canUseOk;

        #endregion

        #region Properties
                /// <summary>
                /// The directory that Ok writes the chosen icon into.
                /// </summary>
                private string TempMsiFolder { get; set; }

                /// <summary>
                /// FilePath is set here so Load can extract without a dialog; the collection exists
                /// from the start so bindings never see null.
                /// </summary>
                public SelectIconViewModel(string FilePath,string MsiTempFolder) 
                {
                    ImagesCollection = new ObservableCollection<ImageClass>();
                    this.FilePath = FilePath;
                    TempMsiFolder = MsiTempFolder;
                }
                public ICommand OkCommand {get{return new Command(Ok);}}
                public ObservableCollection<ImageClass> ImagesCollection { get; set; }

                public ICommand BrowseCommand {
                    get{return new Command((args) => Browse(args));}
                }
                /// <summary>
                /// Background buffer filled by DoWork and copied into ImagesCollection only in the
                /// UI-thread continuation.
                /// </summary>
                private readonly List<ImageClass> temp = new List<ImageClass>();
                public ICommand LoadCommand {
                    get{return new Command((args) => Load(args));}
                }

                public ICommand ClosedCommand
                {
                    get { return new Command((args) => Closed(args)); }
                }
                public bool IsProcessRunning
                {
                    get { return isProcessRunning; }
                    set
                    {
                        // Notification fires only on a real change, so repeated writes of the same
                        // value raise nothing.
                        if (value != isProcessRunning)
                        {
                            isProcessRunning = value;
                            OnPropertyChanged("IsProcessRunning");
                        }
                    }
                }

                public string FilePath
                {
                    get { return filePath; }
                    set
                    { if(value != filePath)
                        {
                            filePath = value;
                            OnPropertyChanged("FilePath");
                        }    
                    }
                }

                public ImageClass SelectedImage
                {
                    get { return selectedImage; }
                    set 
                    { 
                        selectedImage = value;
                        OnPropertyChanged("SelectedImage");
                    }
                }

                public string SelectedIconPath { get; private set; }

        #endregion

        #region Methods

                /// <summary>
                /// Both lists are cleared before the dialog opens, so cancelling the dialog leaves
                /// an empty selection list. Extraction starts only when ShowDialog returns true.
                /// </summary>
                private void Browse(object args)
                {
                    temp.Clear();
                    ImagesCollection.Clear();
                    var openFile = new OpenFileDialog
                        {
                            CheckFileExists = true,
                            Filter = "Icon Files|*.ico;*.exe;*.dll|Programs|*.exe|Libraries|*.dll|Icons|*.ico|All Files|*.*",
                            Title = "Extraxt Icons"
                        };
                    bool? dialogResult = openFile.ShowDialog();
                    if (dialogResult != null && (bool) dialogResult)
                    {
                        // The scheduler is captured on the UI thread before the task starts, so
                        // the continuation can safely touch the bound collection.
                        var scheduler = TaskScheduler.FromCurrentSynchronizationContext();

                        //Start extract process if file was select
                        FilePath = openFile.FileName;
                        temp.Clear();
                        Task.Factory.StartNew(DoWork).ContinueWith((t) =>
                        {
                            ImagesCollection.AddRange(temp);
                            if (ImagesCollection.Any())
                            {
                                SelectedImage = ImagesCollection.FirstOrDefault();
                                CanUseOk = true;
                            }
                            else
                            {
                                CanUseOk = false;
                            }
                        }, scheduler);
                    }
                }
                /// <summary>
                /// If the image name is "app.exe_Icon_0", the suffix makes it "app.exe_Icon_0.ico"
                /// and the file is written to TempMsiFolder + "\app.exe_Icon_0.ico". The suffix is
                /// appended to the stored name itself, so the image's ImageName changes too.
                /// </summary>
                private void Ok(object args)
                {
                    if (SelectedImage != null)
                    {
                        SelectedImage.ImageName += ".ico";
                        SelectedIconPath = TempMsiFolder + @"\" + SelectedImage.ImageName;
                        // FileMode.Create overwrites an existing file with the same name.
                        using (var fs = new FileStream(SelectedIconPath, FileMode.Create))
                        {
                            SelectedImage.Icon.Save(fs);
                        }
                    }
                    Closed(args);
                }

                public bool CanUseOk
                {
                    get { return canUseOk; }
                    set
                    {
                        canUseOk = value;
                        OnPropertyChanged("CanUseOk");
                    }
                }

                private void Closed(object param)
                {
                    var window = param as Window;
                    if (window != null)
                    {
                        window.Close();
                    }
                }

                /// <summary>
                /// Unlike Browse, this clears only the buffer, not ImagesCollection, and extracts
                /// from the FilePath already set.
                /// </summary>
                private void Load(object args)
                {
                    var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                    temp.Clear();
                    IsProcessRunning = false;
                    Task.Factory.StartNew(DoWork).ContinueWith((t) =>
                    {
                        ImagesCollection.AddRange(temp);
                        if (ImagesCollection.Any())
                        {
                            SelectedImage = ImagesCollection.FirstOrDefault();
                            CanUseOk = true;
                        }
                        else
                        {
                            CanUseOk = false;
                        }
                    }, scheduler);
                }      
   

                /// <summary>
                /// Runs on a pool thread. A failure in setup, loading or counting is logged and
                /// ends the run with whatever was collected, while a failure for a single icon
                /// index only skips that index. IsProcessRunning is true for the duration.
                /// </summary>
                private void DoWork()
                {
                    try
                    {
                        IsProcessRunning = true;

                        /* Формируем файл для дальнейшего парсинка */
                        var lst = FilePath;
                        // The display name is the last backslash-separated segment, e.g.
                        // "C:\tools\app.exe" gives "app.exe".
                        var strings = FilePath.Split(@"\".ToCharArray());
                        var name = strings[strings.Count() - 1];
                        // The helper assembly is read as bytes from the IconDll folder under the
                        // application base directory; a missing file throws and is logged below.
                        var bytes = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"IconDll",
                                                                   "TAFactory.IconPack.dll"));
                        // The new domain uses the current working directory as its base and
                        // shadow-copy cache path.
                        var setup = new AppDomainSetup
                            {
                                ApplicationBase = Environment.CurrentDirectory,
                                ShadowCopyFiles = "true",
                                CachePath = Environment.CurrentDirectory,
                            };
                        tempAppDomain = AppDomain.CreateDomain("IconPack.IconHelper", AppDomain.CurrentDomain.Evidence,
                                                               setup);
                        var asseble = tempAppDomain.Load(bytes);
                        Type type = asseble.GetType("TAFactory.IconPack.IconHelper");
                        var GetFileIconCountMethod = type.GetMethod("ExtractAllIcons");
                        // ExtractAllIcons is called only to learn how many icons the file holds;
                        // the count bounds the index loop.
                        var iconcnt =
                            ((List<Icon>) GetFileIconCountMethod.Invoke(type, new [] { lst })).
                                Count;
                        // ExtractBestFitIcon is overloaded, so the three-parameter version (path,
                        // index, size) is chosen explicitly.
                        var ExtractBestFitIconMethod = type.GetMethods().Where(m => m.Name == "ExtractBestFitIcon").First(
                            m => m.GetParameters().Length == 3);
                        for (int i = 0; i < iconcnt; i++)
                        {
                            try
                            {
                                // Seven best-fit sizes from 256 down to 16 pixels are extracted
                                // for the same index, then merged into one multi-size icon.
                                var ic256 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(256, 256) });
                                var ic128 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(128, 128) });
                                var ic72 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(72, 72) });
                                var ic64 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(64, 64) });
                                var ic48 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(48, 48) });
                                var ic32 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(32, 32) });
                                var ic16 = (Icon)ExtractBestFitIconMethod.Invoke(type, new object[] { lst, i, new Size(16, 16) });
                                var est = type.GetMethod("Merge");
                                /* Собираем иконки в коллекцию */
                                var resulticon = (Icon)est.Invoke(type, new object[] { new[] { ic256, ic128, ic72, ic64, ic48, ic32, ic16 } });
                                var ms = new MemoryStream();
                                resulticon.ToBitmap().Save(ms, ImageFormat.Png);

                                /* Получаем дополнительную иконку размером 32х32 и 16х16 */
                                var additionalicon = (Icon)est.Invoke(type, new object[] { new[] { ic32, ic16 } });
                                var bitmap = additionalicon.ToBitmap();
                                bitmap.Save(ms, ImageFormat.Png);
                                // The stream is rewound to the start before decoding, so
                                // BitmapFrame.Create reads from the first PNG written.
                                ms.Position = 0;
                                BitmapFrame resultbmp = BitmapFrame.Create(ms);
                                ImageSource icon = resultbmp;
                                temp.Add(new ImageClass()
                                {
                                    Image = icon,
                                    ImageName = name + "_Icon_" + i,
                                    Icon = resulticon,
                                });

                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogLevel.Error, ex, "Error while extract icoms");
                    }

                    IsProcessRunning = false;
                }

        #endregion
                /// <summary>
                /// Unloads the domain referenced by tempAppDomain and clears the field.
                /// </summary>
                public void Dispose()
                {
                    AppDomain.Unload(tempAppDomain);
                    tempAppDomain = null;
                }
    }
    /// <summary>
    /// Pairs a WPF preview image with the System.Drawing icon that is saved, plus the name used for
    /// the saved file.
    /// </summary>
    public class ImageClass
    {
        public ImageSource Image { get; set; }
        public Icon Icon { get; set; }
        public string ImageName { get; set; }
        public ImageClass()
        {

        }
    }
}
