using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.Sft.DiffSettings;
using Service = Tordadex.Sft.DiffSettings.Service;
using BusinessLayer.Common.Messaging;
using System.Reflection;
using log4net;
using Tordadex.Sft.Configuration;
using System.Xml.Serialization;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Utils;
using Tordadex.Sft.Threading;
using File = System.IO.File;
using FileAttributes = System.IO.FileAttributes;

namespace Tordadex.Sft.Process
{
    public class SftContentGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static uint specialFoldersCount = 0;
        private static string ExtractPath = "";

        #region Content generation from SFT

        /// <summary>
        /// Get content from Sft package
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="diffSettings"></param>
        /// <returns></returns>
        private static SftEntities GetContent(string packageName, DiffFile diffSettings)
        {
            SftEntities sftEntities = new SftEntities();
            GetSftFileSystemEntities(packageName, diffSettings, sftEntities);
            GetSftRegisterEntities(diffSettings, sftEntities);
            return sftEntities;
        }
        /// <summary>
        /// Get content from extracted Sft package
        /// </summary>
        /// <param name="packagePath"></param>
        /// <param name="sftParser"></param>
        /// <returns></returns>
        public static SftEntities GetContent(string packagePath, SftParser sftParser, bool isReload = false)
        {
            ExtractPath = packagePath;
            SftEntities sftEntities = new SftEntities();
            GetSftFileSystemEntities(packagePath, sftParser, sftEntities, isReload);
            return sftEntities;
        }

        private static void GetSftFileSystemEntities(string packagePath, SftParser sftParser, SftEntities sftEntities, bool isReload = false)
        {
            if (!isReload)
            {
                Log.Info(Messages.GetText("PAR_FIL_SYS_VIE"));
            }
            string newPath = String.Format("{0}\\{1}", packagePath, sftParser.SftFile.DirmapEntryData[0].LongName);
            SftDirEntity sftDirEntity = new SftDirEntity
            {
                Name = sftParser.SftFile.DirmapEntryData[0].LongName,
                ShortName = sftParser.SftFile.DirmapEntryData[0].ShortName,
                FsAttributes = sftParser.SftFile.DirmapEntryData[0].FsAttribs,
                ScAttributes = sftParser.SftFile.DirmapEntryData[0].Attribs,
                IsMapped = false,
                Specific = false,
                FullName = newPath,
                MapTo = "%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName
            };
            sftEntities.FileSystem = sftDirEntity;
            GetSftSubDirsEntities(sftParser.SftFile.DirmapEntryData[0].ID.ToString(), newPath, newPath, sftDirEntity, sftParser);
        }

        private static void GetSftSubDirsEntities(string ParentID, string packagePath, string newPath, SftDirEntity sftDirEntity, SftParser sftParser)
        {

            var subDirList = sftParser.SftFile.DirmapEntryData.Where(p => p.ParentID.ToString().Equals(ParentID, StringComparison.CurrentCultureIgnoreCase)).ToList<DirmapEntry>();
            int count = subDirList.Count;
            for (int index = 0; index < count; index++)
            {
                if (BgWorkersSft.ThreadCancel())
                {
                    return;
                }
                if (subDirList[index].Type == DirmapEntryTypes.Directory)
                {
                    String path = "";
                    bool _isMapped = false;
                    string[] ParsepackagePath = packagePath.Replace("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + @"\VFS\", "").Split(@"\".ToCharArray());
                    path = "%" + ParsepackagePath[0] + "%";
                    for (int i = 1; i < ParsepackagePath.Length; i++)
                    {
                        path += @"\" + ParsepackagePath[i];
                    }
                    path = SpecialFolders.GetStandartFolderPath(path + @"\" + subDirList[index].LongName);
                    if (!(packagePath + "\\" + subDirList[index].LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\VFS")
                    && !(packagePath + "\\" + subDirList[index].LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\SoftGridUserSettings"))
                    {
                        path = packagePath.Replace("\\??\\%SFT_MNT%\\", SpecialFolders.SftMnt);
                    }
                    if (subDirList[index].LongName.Equals("VFS", StringComparison.CurrentCultureIgnoreCase)
                        || subDirList[index].LongName.Equals("SoftGridUserSettings", StringComparison.CurrentCultureIgnoreCase))
                    {
                        path = "";
                    }
                    if (SpecialFolders.IsPartOfSpecialFolder(subDirList[index].LongName))
                    {
                        path = SpecialFolders.GetStandartFolderPath("%" + subDirList[index].LongName + "%");
                    }

                    string MapTo = packagePath.Replace(ExtractPath, "%SFT_MNT%");
                    MapTo = MapTo + @"\" + subDirList[index].LongName;
                    if (MapTo.Contains("VFS"))
                    {
                        MapTo = MapTo.Substring(MapTo.IndexOf("VFS") + 3, MapTo.Length - MapTo.IndexOf("VFS") - 3);
                        if (MapTo.StartsWith("\\"))
                        {
                            MapTo = MapTo.Substring(1, MapTo.Length - 1);
                        }
                        if (MapTo.Contains("SFT_MNT"))
                        {
                            MapTo = MapTo.Replace("SFT_MNT", "%SFT_MNT%");
                        }
                        else
                        {
                            MapTo = SpecialFolders.AddPersentToSpecialPath(MapTo);
                        }
                    }
                    string packagePathToFind1 = packagePath.Replace(ExtractPath, @"\??\%SFT_MNT%") + @"\" + subDirList[index].LongName + @"\";

                    if (sftParser.SftFile.CpFile != null)
                    {
                        MappingDataEntry mappingDataEntry = sftParser.SftFile.CpFile.MappingDataEntries.Find(item2 => item2.PackagePath.Equals(packagePathToFind1, StringComparison.CurrentCultureIgnoreCase));
                        if (mappingDataEntry != null)
                        {
                            MapTo = mappingDataEntry.VirtualizedPath.Replace(@"\??\", "");
                            _isMapped = true;
                            sftParser.SftFile.CpFile.MappingDataEntries.Remove(mappingDataEntry);
                        }

                        var newPath2 = String.Format("{0}\\{1}", newPath, subDirList[index].LongName);

                        var newSftDirEntity = new SftDirEntity()
                        {
                            Parent = sftDirEntity,
                            Name = subDirList[index].LongName,
                            ShortName = subDirList[index].ShortName,
                            FsAttributes = subDirList[index].FsAttribs,
                            ScAttributes = subDirList[index].Attribs,
                            IsMapped = _isMapped,
                            FullName = newPath2,
                            MapTo = MapTo

                        };
                        sftDirEntity.AddFolder(newSftDirEntity);
                        GetSftSubDirsEntities(subDirList[index].ID.ToString(), packagePath + "\\" + newSftDirEntity.Name, newSftDirEntity.FullName, newSftDirEntity, sftParser);
                    }

                }
                else
                {
                    if (!subDirList[index].LongName.Equals("osguard.cp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string path = String.Empty;

                        string[] ParseNewPath = newPath.Replace("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + @"\VFS\", "").Split(@"\".ToCharArray());
                        path = String.Format("%{0}%", ParseNewPath[0]);
                        for (int i = 1; i < ParseNewPath.Length; i++)
                        {
                            path += @"\" + ParseNewPath[i];
                        }
                        path = SpecialFolders.GetStandartFolderPath(path);
                        if (!(newPath + "\\" + subDirList[index].LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\VFS")
                       && !(newPath + "\\" + subDirList[index].LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\SoftGridUserSettings"))
                        {
                            path = newPath.Replace("\\??\\%SFT_MNT%\\", SpecialFolders.SftMnt);
                        }

                        string MapTo = packagePath.Replace(ExtractPath, "%SFT_MNT%");
                        MapTo = MapTo + @"\" + subDirList[index].LongName;
                        if (MapTo.Contains("VFS"))
                        {
                            MapTo = MapTo.Substring(MapTo.IndexOf("VFS") + 3, MapTo.Length - MapTo.IndexOf("VFS") - 3);
                            if (MapTo.StartsWith("\\"))
                            {
                                MapTo = MapTo.Substring(1, MapTo.Length - 1);
                            }
                            MapTo = SpecialFolders.GetSpecialFolderPath(SpecialFolders.GetStandartFolderPath(MapTo));
                        }

                        var newPath2 = String.Format("{0}\\{1}", path, subDirList[index].LongName);

                        SftFileEntity sftFileEntity = new SftFileEntity
                        {
                            Name = subDirList[index].LongName,
                            FsAttributes = subDirList[index].FsAttribs,
                            ScAttributes = subDirList[index].Attribs,
                            ShortName = subDirList[index].ShortName,
                            Size = subDirList[index].Size,
                            FileStream = null,
                            FullName = newPath2,
                            MapTo = MapTo,
                            Id = subDirList[index].ID

                        };


                        MappingDataEntry mappingDataEntry = sftParser.SftFile.CpFile != null
                            ? sftParser.SftFile.CpFile.MappingDataEntries.Find(item2 => item2.PackagePath.Equals(packagePath.Replace(ExtractPath, @"\??\%SFT_MNT%") + @"\" + subDirList[index].LongName, StringComparison.CurrentCultureIgnoreCase))
                            : null;
                        bool _isMapped = false;
                        if (mappingDataEntry != null)
                        {
                            MapTo = mappingDataEntry.VirtualizedPath.Replace(@"\??\", string.Empty);
                            _isMapped = true;
                            sftFileEntity.FileStream = null;
                            sftFileEntity.FullName = newPath2;
                            sftFileEntity.MapTo = MapTo;
                            sftParser.SftFile.CpFile.MappingDataEntries.Remove(mappingDataEntry);
                        }
                        sftFileEntity.IsMapped = _isMapped;
                        sftDirEntity.AddFile(sftFileEntity);
                    }
                }
            }
        }

        private static int GetNewFileNumber(string path, SftDirEntity FS)
        {
            int i = 0;
            string fileName, extension;
            while (true)
            {
                fileName = Path.GetFileNameWithoutExtension(path);
                extension = Path.GetExtension(path);
                string newPath = Path.GetDirectoryName(path) + @"\" + fileName + "_" + i.ToString() + extension;
                if (FS.FileSystemEntity.FindAll(a => a.FullName.Equals(newPath, StringComparison.CurrentCultureIgnoreCase)).Count == 0)
                {
                    break;
                }
                i++;//increase suffix number and check again to avoid duplication on virtual system
            }
            return i;
        }
        private static int GetNewFolderNumber(string path, SftDirEntity FS)
        {
            int i = 0;
            while (true)
            {
                if (FS.FileSystemEntity.FindAll(a => a.FullName.Equals(path + "_" + i.ToString(), StringComparison.CurrentCultureIgnoreCase)).Count == 0) break;
                i++;
            }
            return i;
        }
        private static int GetNewFolderNumber(string path)
        {
            int i = 0;
            while (true)
            {
                if (!Directory.Exists(path + "_" + i.ToString())) break;
                i++;
            }
            return i;
        }
        #endregion Content generation from SFT

        #region Content Generation From Diff (XML Settings)
        /// <summary>
        /// Get content from Diff settings (XML)
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="diffFileName"></param>
        /// <returns></returns>
        public static SftEntities GetContent(string packageName, string diffFileName)
        {
            if (string.IsNullOrEmpty(diffFileName))
                throw new ArgumentNullException("diffFileName");
            SpecialFolders.AssetDir = packageName;

            StreamReader sr = null;
            DiffFile df = null;
            XmlSerializer serializer = new XmlSerializer(typeof(DiffFile));
            try
            {
                sr = new StreamReader(diffFileName);
            }
            catch (FileNotFoundException)
            {
                throw new FileNotFoundException();
            }

            df = (DiffFile)serializer.Deserialize(sr);
            df.DiffFileLocation = Path.GetDirectoryName(diffFileName);
            if (df.Product != null && !string.IsNullOrEmpty(df.Product.Name))
            {
                SftConfig.ProductName = df.Product.Name;
            }
            else
            {
                SftConfig.ProductName = (Path.GetFileNameWithoutExtension(diffFileName));
            }
            sr.Close();
            return GetContent(packageName, df);
        }

        private static void GetSftFileSystemEntities(string packageName, DiffFile diffSettings, SftEntities sftEntities)
        {
            #region try_to_make_FS_entity_from_scratch
            specialFoldersCount = 0;
            SftDirEntity sftDirEntity = new SftDirEntity
            {
                Name = SpecialFolders.AssetFolder,
                ShortName = (SpecialFolders.AssetFolder).Length > 8 ? (SpecialFolders.AssetFolder).Substring(0, 6).ToUpper() + "~1" : SpecialFolders.AssetFolder.ToUpper(),
                FullName = string.Empty,
                MapTo = "%SFT_MNT%\\" + SpecialFolders.AssetFolder,
                FsAttributes = FileAttributes.Directory,
                ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override
            };

            SftDirEntity sftUserSettingsEntity = new SftDirEntity
            {
                Name = "SoftGridUserSettings",
                ShortName = "SOFTGR~1",
                FullName = string.Empty,
                MapTo = "%SFT_MNT%\\SoftGridUserSettings",
                FsAttributes = System.IO.FileAttributes.Directory,
                ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override
            };


            SftDirEntity sftVFSEntity = new SftDirEntity()
            {
                Name = "VFS",
                ShortName = "VFS",
                FullName = string.Empty,
                MapTo = string.Empty,
                FsAttributes = FileAttributes.Directory,
                ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override
            };

            SftDirEntity sftSFT_MNTEntity = new SftDirEntity()
            {
                Name = "SFT_MNT",
                ShortName = "SFT_MNT",
                FullName = SpecialFolders.SftMnt,
                MapTo = "%SFT_MNT%",
                Specific = true,
                FsAttributes = FileAttributes.Directory,
                ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override

            };

            sftEntities.FileSystem = sftDirEntity;
            sftEntities.FileSystem.AddFolder(sftVFSEntity);
            sftEntities.FileSystem.AddFolder(sftUserSettingsEntity);
            #endregion
            if (diffSettings.LocalDrivers != null && diffSettings.LocalDrivers.Dirs != null)
                foreach (var item in diffSettings.LocalDrivers.Dirs)
                {
                    GetSftSubDirsEntities(item.Path, item, sftVFSEntity, sftVFSEntity, sftEntities.FileSystem, diffSettings.DiffFileLocation);
                }
            sftSFT_MNTEntity.FileSystemEntity = (sftVFSEntity.FileSystemEntity.FindAll(item => item.FullName.ToUpper().Contains(SpecialFolders.SftMnt) && //IS inner SFT_MNT
                String.IsNullOrEmpty(Utils.SpecialFolders.GetSpecialFolderName(item.FullName)) && CheckSftName(diffSettings.LocalDrivers.Dirs) /*not Specific folder*/)).ToList<SftFileSystemEntity>();
            sftVFSEntity.FileSystemEntity = (sftVFSEntity.FileSystemEntity.FindAll(item =>
                !(item.FullName.ToUpper().Contains(SpecialFolders.SftMnt) && //NOT inner SFT_MNT
                String.IsNullOrEmpty(Utils.SpecialFolders.GetSpecialFolderName(item.FullName))) /*or Specific folder*/)).ToList<SftFileSystemEntity>();

            if (sftSFT_MNTEntity.FileSystemEntity.Count != 0)
                sftVFSEntity.AddFolder(sftSFT_MNTEntity);

            for (int i = 0; i < sftVFSEntity.FileSystemEntity.Count; i++)
            {
                var entity = sftVFSEntity.FileSystemEntity[i];
                //Renaming Specific folders 
                if ((entity is SftDirEntity) && ((SftDirEntity)entity).Specific)
                {
                    entity.ShortName = String.Format("CSIDL_~{0}", ++specialFoldersCount);
                }
            }
        }

        private static bool CheckSftName(List<Dir> list)
        {
            foreach (var item in list)
            {
                if ((item.Path + "\\").Equals(SpecialFolders.SftMnt, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private static void GetSftSubDirsEntities(string parentDir, Dir diffDir, SftDirEntity sftDirEntity, SftDirEntity sftVFSEntity, SftDirEntity sftRootEntity, string location)
        {
            foreach (var diffSubDir in diffDir.Dirs)
            {
                if (diffSubDir.Include != 0)
                {
                    if (!diffSubDir.Path.Contains("SoftGridUserSettings"))
                    {
                        diffSubDir.FullPath = SpecialFolders.GetStandartFolderPath(parentDir + (parentDir.EndsWith("\\") ? diffSubDir.Path : "\\" + diffSubDir.Path));
                        diffSubDir.ShortDirName = SpecialFolders.GetShortName(diffSubDir.FullPath);
                        if (diffSubDir.FullPath.Equals(SpecialFolders.SftMnt, StringComparison.CurrentCultureIgnoreCase))
                        {
                            SftDirEntity sftSubDirEntity = new SftDirEntity()
                            {
                                Name = "SFT_MNT",
                                ShortName = "SFT_MNT",
                                FsAttributes = FileAttributes.Directory,
                                ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override,
                                FullName = SpecialFolders.SftMnt,
                                MapTo = "%SFT_MNT%"
                            };
                            sftVFSEntity.AddFolder(sftSubDirEntity);
                            GetSftSubDirsEntities(diffSubDir.FullPath, diffSubDir, sftSubDirEntity, sftVFSEntity, sftRootEntity, location);
                        }
                        else
                        {
                            if (diffSubDir.FullPath.Equals(SpecialFolders.AssetDir, StringComparison.CurrentCultureIgnoreCase))
                            {
                                GetSftSubDirsEntities(diffSubDir.FullPath, diffSubDir, sftRootEntity, sftVFSEntity, sftRootEntity, location);
                            }
                            else
                            {
                                SftDirEntity sftSubDirEntity = new SftDirEntity();
                                sftSubDirEntity.FullName = Path.Combine(parentDir + "\\", diffSubDir.Path).Replace(@"\\", "\\");
                                sftSubDirEntity.MapTo = SpecialFolders.GetSpecialFolderPath(sftSubDirEntity.FullName);
                                string specialFolderName = SpecialFolders.GetSpecialFolderName(sftSubDirEntity.FullName);
                                sftSubDirEntity.FsAttributes = FileAttributes.Directory;
                                sftSubDirEntity.ScAttributes = SoftricityAttribs.AppData;
                                if (diffSubDir.Si == 2)
                                {
                                    sftSubDirEntity.ScAttributes |= SoftricityAttribs.Override;
                                }
                                if (String.IsNullOrEmpty(specialFolderName))
                                {
                                    //not special dir => add standard folder to specified (sftDirEntity) folder
                                    sftSubDirEntity.Name = diffSubDir.Path;
                                    sftSubDirEntity.ShortName = String.IsNullOrEmpty(diffSubDir.ShortDirName) ? SpecialFolders.GetShortName(sftSubDirEntity.FullName) : diffSubDir.ShortDirName;
                                    sftDirEntity.AddFolder(sftSubDirEntity);
                                }
                                else
                                {
                                    sftSubDirEntity.Specific = true; //MUST BE IN ALL SPECIAL FOLDERS
                                    sftSubDirEntity.Name = specialFolderName;
                                    sftSubDirEntity.ShortName = String.Empty;
                                    sftVFSEntity.AddFolder(sftSubDirEntity);
                                }
                                if (Directory.Exists(diffSubDir.FullPath))
                                {
                                    sftSubDirEntity.FsAttributes = File.GetAttributes(SpecialFolders.GetStandartFolderPath(diffSubDir.FullPath));
                                }
                                sftSubDirEntity.IsMapped = diffSubDir.Si == 2;


                                // проверка пути назначения
                                if (!String.IsNullOrEmpty(diffSubDir.Cp))
                                {
                                    sftSubDirEntity.FullName = diffSubDir.Cp;
                                }
                                GetSftSubDirsEntities(sftSubDirEntity.FullName, diffSubDir, sftSubDirEntity, sftVFSEntity, sftRootEntity, location);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < diffDir.Files.Count; i++)
            {
                if (!String.IsNullOrEmpty(diffDir.Files[i].Cp))
                {
                    if (diffDir.Files[i].Cp[0].Equals('.'))
                    {
                        diffDir.Files[i].Cp = diffDir.Files[i].Cp.Remove(0, 1);
                        diffDir.Files[i].Cp = String.Format("{0}{1}", location, diffDir.Files[i].Cp);//path for Diff
                    }
                }

                SftFileEntity sftFileEntity = new SftFileEntity();
                sftFileEntity.FullName = Path.Combine(parentDir, diffDir.Files[i].Name);
                sftFileEntity.Cp = diffDir.Files[i].Cp;
                if (diffDir.Files[i].Include != 0)
                {
                    if (!File.Exists(sftFileEntity.FullName) && !File.Exists(diffDir.Files[i].Cp))
                    {
                        Log.Warn(String.Format(Messages.GetText("FIL_DOE_EXI_SKI"), sftFileEntity.FullName));
                        continue; //Skip File missing from content at Diff Process and Cloning 
                    }
                    sftFileEntity.Name = diffDir.Files[i].Name;
                    bool WasException = false;
                    try
                    {
                        sftFileEntity.FsAttributes = File.GetAttributes(sftFileEntity.FullName);
                        WasException = true;
                    }
                    catch (Exception e)
                    {
                        Log.Debug(e.Message);
                    }
                    if (!WasException)
                    {
                        try
                        {
                            sftFileEntity.FsAttributes = File.GetAttributes(diffDir.Files[i].Cp);
                        }
                        catch (Exception e)
                        {
                            Log.Debug(e.Message);
                        }
                    }
                    sftFileEntity.MapTo = SpecialFolders.GetSpecialFolderPath(sftFileEntity.FullName);
                    if (!String.IsNullOrEmpty(diffDir.Files[i].Cp))
                    {
                        sftFileEntity.FullName = diffDir.Files[i].Cp;
                    }

                    sftFileEntity.IsMapped = (diffDir.Files[i].Si != 1);

                    //set attribute
                    var fileExt = Path.GetExtension(sftFileEntity.Name).ToUpper();
                    switch (fileExt)
                    {
                        case ".MANIFEST":
                        case ".COM":
                        case ".DLL":
                        case ".EXE":
                            sftFileEntity.ScAttributes = SoftricityAttribs.AppData | SoftricityAttribs.Override;
                            break;
                        case ".INI":
                            sftFileEntity.ScAttributes = SoftricityAttribs.None;
                            break;
                        default:
                            sftFileEntity.ScAttributes = SoftricityAttribs.Override;
                            break;
                    }
                    try
                    {
                        sftFileEntity.ShortName = SpecialFolders.GetShortName(sftFileEntity.FullName);
                        if (sftFileEntity.FullName.Length < 260)
                        {
                            sftFileEntity.FileStream = File.OpenRead(sftFileEntity.FullName);
                        }
                        else // for long path name
                        {
                            sftFileEntity.FileStream = LongPathFileReader.OpenRead(sftFileEntity.FullName);
                        }
                        sftFileEntity.Size = sftFileEntity.FileStream.Length;
                    }
                    catch (IOException)
                    {
                        Log.Warn(Messages.GetText("FILE_IS_LOCK") + "\n" + sftFileEntity.FullName);
                        WpfHelpers.BindingHelper.Instance.LockedFiles.Add(sftFileEntity);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                    }



                    if (Path.GetExtension(diffDir.Files[i].Name).ToLower().Equals(".lnk"))
                    {
                        if (diffDir.Files[i].shortcut == null)
                        {
                            Log.Error(String.Format(Messages.GetText("MIS_INF_ABO_LNK_FIL_OSD_CRE_FAI"), sftFileEntity.FullName));
                            continue;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(diffDir.Files[i].shortcut.IconPath))
                            {
                                if (!diffDir.Files[i].shortcut.IconPath.Contains(","))
                                {
                                    diffDir.Files[i].shortcut.IconPath += ",0";
                                }
                                sftFileEntity.ShIcon = diffDir.Files[i].shortcut.IconPath;
                            }
                            else
                            {


                                Log.Error(String.Format(Messages.GetText("MISS_ICON_FOR_LNK") + " \"{0}\"", sftFileEntity.FullName));

                            }
                            if (!String.IsNullOrEmpty(diffDir.Files[i].shortcut.Target))
                            {
                                sftFileEntity.ShTarget = diffDir.Files[i].shortcut.Target;
                            }
                            else
                            {

                                Log.Error(String.Format(Messages.GetText("MIS_TAR_PAT_FOR_LNK_FIL"), sftFileEntity.FullName));

                            }
                            if (!String.IsNullOrEmpty(diffDir.Files[i].shortcut.WorkDir))
                            {
                                sftFileEntity.ShWorkingDir = diffDir.Files[i].shortcut.WorkDir;
                            }
                            else
                            {

                                Log.Warn(String.Format(Messages.GetText("MIS_WOR_FOR_LNK_FIL"), sftFileEntity.FullName));

                            }
                            if (diffDir.Files[i].shortcut.ArgList != null)
                            {
                                sftFileEntity.ArgList = diffDir.Files[i].shortcut.ArgList;
                            }
                        }
                    }
                    sftDirEntity.AddFile(sftFileEntity);
                }//Включен
            }
        }

        private static void GetSftRegisterEntities(DiffFile diffSettings, SftEntities sftEntities)
        {
            if (diffSettings.Services != null && diffSettings.Services.Service != null &&
                        diffSettings.Services.Service.Count > 0)
            {
                foreach (var service in diffSettings.Services.Service.FindAll(item => item.Incl == true))
                {
                    string keyPath = String.Concat(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\sft-managed-services", "\\", service.Name);
                    AddKey(keyPath, diffSettings.Registry.Keys);
                }
            }
            #region registry
            var hkeyUsers = diffSettings.Registry.Keys.Find(needle => needle.Path.Equals("HKEY_USERS", StringComparison.CurrentCultureIgnoreCase));
            if (hkeyUsers != null)
            {
                var defaultKey = hkeyUsers.Keys.Find(needle => needle.Path.Equals(".DEFAULT", StringComparison.CurrentCultureIgnoreCase));
                var sftDefaultKey = hkeyUsers.Keys.Find(needle => needle.Path.Equals("S-1-5-18", StringComparison.CurrentCultureIgnoreCase));
                if (sftDefaultKey == null && defaultKey != null)
                {
                    //Rename .DEFAULT key
                    defaultKey.Path = "S-1-5-18";
                    defaultKey.ID = "S-1-5-18";
                }
                else
                    if (sftDefaultKey != null && defaultKey != null)
                    {
                        //Remove .Default key
                        hkeyUsers.Keys.Remove(defaultKey);
                    }
            }
            SftKeyEntity user = null;
            foreach (var key in diffSettings.Registry.Keys)
            {
                if (key.Include != 0)
                {
                    if (!key.ID.Equals("hkey_classes_root", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string rKeyName = RegistryHelper.GetRegisterKeyName(key.Path);
                        bool virtualize = key.Si == 3 ? true : false;
                        if (rKeyName.Equals("USER") || rKeyName.Equals("USERS"))
                        {
                            #region Current User or All Users
                            if (user == null)
                            {
                                user = new SftKeyEntity()
                                {
                                    ShortName = "USER", //здесь мог быть USERS
                                    entryType = RegistryEntryType.RegistryKey,
                                    Parent = sftEntities.Register,
                                    IsVirtualize = virtualize
                                };
                                sftEntities.Register.AddKey(user, true);
                            }

                            SftKeyEntity userSid = null;
                            if (rKeyName.Equals("USER"))
                            {
                                userSid = new SftKeyEntity()
                                {
                                    ShortName = "%SFT_SID%",
                                    Parent = user,
                                    entryType = RegistryEntryType.RegistryKey,
                                    IsVirtualize = true
                                };
                                user.AddKey(userSid, true);
                            }
                            #endregion
                            GetSftSubKeysEntities(key.Path, key, userSid == null ? user : userSid);
                        }
                        else
                        {
                            #region Local Machine
                            SftKeyEntity regKey = new SftKeyEntity()
                            {
                                ShortName = rKeyName,
                                entryType = RegistryEntryType.RegistryKey,
                                Parent = sftEntities.Register,
                                IsVirtualize = virtualize
                            };
                            sftEntities.Register.AddKey(regKey, true);
                            #endregion
                            GetSftSubKeysEntities(key.Path, key, regKey);
                        }
                    }
                }
            }
            #endregion
        }

        #region Service Methods


        private static void AddKey(string keyPath, List<RegKey> regKeys)
        {
            string[] directories = keyPath.Split(new[] { @"\" }, StringSplitOptions.None);
            List<RegKey> keys = regKeys;
            RegKey key = null;
            Microsoft.Win32.RegistryKey rkey = null;
            for (int i = 0; i < directories.Length; i++)
            {
                string directory = directories[i];
                if (i != 0)
                {
                    rkey = rkey != null ? rkey.OpenSubKey(directory) : null;
                }
                else
                {
                    rkey = directory == Microsoft.Win32.Registry.LocalMachine.Name
                        ? Microsoft.Win32.Registry.LocalMachine
                        : Microsoft.Win32.Registry.CurrentUser;
                }


                bool find = false;
                for (int j = 0; j < keys.Count; j++)
                {
                    if (keys[j].Path.Equals(directory, StringComparison.CurrentCultureIgnoreCase))
                    {
                        key = keys[j];
                        key.Include = 1;
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    RegKey newKey = new RegKey
                    {
                        ID = directory.ToLower(),
                        Path = directory,
                        Include = 1,
                        Si = (byte)(rkey != null ? 3 : 2)
                    };
                    keys.Add(newKey);
                    key = newKey;
                }
                keys = key.Keys;
            }
            if (rkey != null)
            {
                key.Values.Clear();
                foreach (string rValueName in rkey.GetValueNames())
                {
                    object data = rkey.GetValue(rValueName);
                    RegValue newValue = new RegValue
                    {
                        Si = 2,
                        Name = rValueName,
                        Type = (byte)rkey.GetValueKind(rValueName),
                        ID = rValueName.ToLower(),
                        Include = 1,
                        // Binary data is kept as hex digits and multi-strings joined by "[~]", the
                        // forms that Helper.GetValueEntity reads back.
                        Value = data is byte[] ? StringHelper.ByteArrayToHexString((byte[])data)
                            : data is string[] ? string.Join("[~]", (string[])data) : data.ToString()

                    };
                    key.Values.Add(newValue);
                }
            }
        }


        private static void GetSftSubKeysEntities(string parentKeyPath, RegKey parentRegKey, SftKeyEntity sftKeyEntity)
        {
            foreach (RegValue sftValue in parentRegKey.Values)
            {
                if (sftValue.Include != 0)
                {
                    try
                    {
                        SftValueEntity valueEntity = Utils.Helper.GetValueEntity(parentKeyPath, sftValue);
                        if (sftValue.Si == 1)
                        {
                            valueEntity.IsDeleted = true;
                        }
                        valueEntity.attributes = VRDAttribs.HasValue | VRDAttribs.NonDefaultValue;
                        valueEntity.entryType = RegistryEntryType.RegistryValue;
                        sftKeyEntity.AddValue(valueEntity);
                    }
                    catch (ApplicationException)
                    {
                        // ignored
                    }

                }
            }
            foreach (RegKey sftSubKey in parentRegKey.Keys)
            {
                if (sftSubKey.Include != 0)
                {
                    String КeyNamePath = VrgParseItems.ReplaceVrgString(sftSubKey.Path);
                    var newSftKeyEntity = new SftKeyEntity()
                    {
                        ShortName = String.Format("{0}\\{1}", sftKeyEntity.Name, КeyNamePath),
                        Parent = sftKeyEntity
                    };
                    if (sftSubKey.Si == 1)
                    {
                        newSftKeyEntity.IsDeleted = true;
                    }
                    newSftKeyEntity.entryType = RegistryEntryType.RegistryKey;
                    newSftKeyEntity.attributes = (VRDAttribs)(sftSubKey.Si == 2 ? SofticityValueTypesAttribs.AppData : SofticityValueTypesAttribs.AppDataKey);
                    sftKeyEntity.AddKey(newSftKeyEntity);
                    String newParentKeyPath = string.Format("{0}\\{1}", parentKeyPath, sftSubKey.Path);
                    GetSftSubKeysEntities(newParentKeyPath, sftSubKey, newSftKeyEntity);
                }
            }
        }
        #endregion Service Methods
        #endregion Content Generation From Diff (XML Settings)
    }
}
