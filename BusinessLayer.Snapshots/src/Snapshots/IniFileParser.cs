namespace BusinessLayer.Snapshots.Snapshots
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using BusinessLayer.Common.Configurations;
    using log4net;
    using BusinessLayer.Snapshots.Snapshots.FileAnalyzer;

    internal class IniFileParser
    {
        internal enum IniElement
        {
            Section = 0,
            Key,
            Comment
        }

        internal enum ParseResult
        {
            Success = 0,
            Failure
        }

        internal class IniContent
        {
            public String Content { get; set; }
            public IniElement ContentType { get; set; }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static List<IniContent> firstFileContent = new List<IniContent>();
        private static List<IniContent> secondFileContent = new List<IniContent>();
        private static string _fileContent;
        private static string _filetype;

        const string AppendedAction = "appended";
        const string SubtractedAction = "subtracted";
        private static string _sectionValidator = "^(?<Section>\\[.[^;#\\f\\n\\r\\t\\v]*\\]){1,}.*$";
        private static string _keyValidator = "^(?<Key>.[^;#\\f\\n\\r\\t\\v]*){1,}.*$";
        private static string _valueValidator = "^(?<Value>.[^\\f\\n\\r\\t\\v]*).*$";
        private static string _commentStartValidator = "^(;|#).*$";
        private static string _commentInsideValidator = "^(?<Data>.*)\\s{1}(;|#).*$";

        public IniFileParser(string pathToFile)
        {
            SetValidatorStrings();
            _fileContent = File.ReadAllText(pathToFile, Encoding.GetEncoding("ISO-8859-1"));
        }

        public IniFileParser()
        {
            SetValidatorStrings();
        }

        private static void SetValidatorStrings()
        {
            var regExps = from exps in SnapshotConfiguration.IniFileRegExps
                          where exps.AppliedTo.CompareTo("ContentCommentStart") == 0
                          select exps;

            if (regExps.Count() > 0)
            {
                _commentStartValidator = regExps.FirstOrDefault().Value;
            }

            regExps = from exps in SnapshotConfiguration.IniFileRegExps
                      where exps.AppliedTo.CompareTo("ContentCommentInside") == 0
                      select exps;

            if (regExps.Count() > 0)
            {
                _commentInsideValidator = regExps.FirstOrDefault().Value;
            }

            regExps = from exps in SnapshotConfiguration.IniFileRegExps
                      where exps.AppliedTo.CompareTo("ContentSection") == 0
                      select exps;

            if (regExps.Count() > 0)
            {
                _sectionValidator = regExps.FirstOrDefault().Value;
            }

            regExps = from exps in SnapshotConfiguration.IniFileRegExps
                      where exps.AppliedTo.CompareTo("ContentKey") == 0
                      select exps;

            if (regExps.Count() > 0)
            {
                _keyValidator = regExps.FirstOrDefault().Value;
            }

            regExps = from exps in SnapshotConfiguration.IniFileRegExps
                      where exps.AppliedTo.CompareTo("ContentValue") == 0
                      select exps;

            if (regExps.Count() > 0)
            {
                _valueValidator = regExps.FirstOrDefault().Value;
            }
        }

        public static ParseResult Validate(List<IniContent> contents)
        {
            StringBuilder fileContent = new StringBuilder(_fileContent);
            int cnt;
            StringBuilder sb = new StringBuilder();
        
            for (cnt = 0; cnt < fileContent.Length; ++cnt)
            {
                if ((byte)fileContent[cnt] == 13 || (byte)fileContent[cnt] == 10)
                {
                    if ((byte)fileContent[cnt] == 13)
                    {
                        if (fileContent.Length < (cnt + 1)
                            && (byte)fileContent[cnt + 1] == 10)
                        {
                            cnt++;
                        }
                    }
                    else if ((byte)fileContent[cnt] == 10
                             && fileContent.Length < (cnt + 1)
                             && (byte)fileContent[cnt + 1] == 13)
                    {
                        cnt++;
                    }

                    if (IniFileParser.ProcessTextLine(sb.ToString(), contents) == IniFileParser.ParseResult.Failure)
                    {
                        return IniFileParser.ParseResult.Failure;
                    }

                    sb = new StringBuilder();
                }
                else
                {
                    sb.Append(fileContent[cnt]);
                }
            }

            if (ProcessTextLine(sb.ToString(), contents) != IniFileParser.ParseResult.Failure)
            {
                return IniFileParser.ParseResult.Success;
            }
            else
            {
                return IniFileParser.ParseResult.Failure;
            }
        }

        public ParseResult Validate()
        {
            return Validate(null);
        }
  
        public static bool CompareIniFiles(string file1,
                                           string file2,
                                           XContainer inifileElement,
                                           string filetype,
                                           string tempPath)
        {
            bool isTempFile2Created = false;
            string tempFile2 = "";
            // Read before the try, so that the finally below restores them on every way out.
            FileAttributes attributes1 = new FileAttributes();
            FileAttributes attributes2 = new FileAttributes();
            SetValidatorStrings();
            try
            {
                _filetype = filetype;               
                Analyzer analyzer1;
                if (!string.IsNullOrEmpty(file1))
                {
                    attributes1 = File.GetAttributes(file1);
                    File.SetAttributes(file1, FileAttributes.Normal);
                    analyzer1 = new Analyzer(File.Open(file1, FileMode.Open));
                    if (analyzer1.Analyze().FileType == FileType.Binary)
                    {
                        return false;
                    }
                }
                
                try
                {
                    attributes2 = File.GetAttributes(file2);
                    File.SetAttributes(file2, FileAttributes.Normal);
                    analyzer1 = new Analyzer(File.Open(file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }
                catch (UnauthorizedAccessException exc)
                {
                    Log.Debug(exc.Message, exc);
                    isTempFile2Created = true;
                    tempFile2 = Path.Combine(tempPath, Guid.NewGuid().ToString());
                    File.Copy(file2, tempFile2);
                    File.SetAttributes(tempFile2, FileAttributes.Normal);
                    analyzer1 = new Analyzer(File.Open(tempFile2, FileMode.Open));
                }
                if (analyzer1.Analyze().FileType == FileType.Binary)
                {
                    return false;
                }
                
                firstFileContent.Clear();
                if (!string.IsNullOrEmpty(file1))
                {
                    _fileContent = File.ReadAllText(file1, Encoding.GetEncoding("ISO-8859-1"));
                    if (Validate(firstFileContent) == ParseResult.Failure)
                    {
                        return false;
                    }
                }

                secondFileContent.Clear();
                using (FileStream fs = File.Open(isTempFile2Created ? tempFile2 : file2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fs, Encoding.GetEncoding("ISO-8859-1")))
                {
                    _fileContent = reader.ReadToEnd();
                }

                if (Validate(secondFileContent) == ParseResult.Failure)
                {
                    return false;
                }

                ProcessAddedRootKeys(inifileElement);
                ProcessAddedSections(inifileElement);
                ProcessAddedKeys(inifileElement);
                ProcessRootChangedKeysValues(inifileElement);
                ProcessChangedKeysValues(inifileElement);
                ProcessDeletedRootKeys(inifileElement);
                ProcessDeletedSections(inifileElement);
                ProcessDeletedKeys(inifileElement);

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
                return false;
            }
            finally
            {
                try
                {
                    if (!string.IsNullOrEmpty(file1) && attributes1 != 0)
                    {
                        File.SetAttributes(file1, attributes1);
                    }

                    if (isTempFile2Created)
                    {
                        File.Delete(tempFile2);
                    }
                    if (attributes2 != 0)
                    {
                        File.SetAttributes(file2, attributes2);
                    }
                }
                catch (UnauthorizedAccessException exc)
                {
                    Log.Debug(exc.Message, exc);
                }
            }
        }

        private static void ProcessAddedRootKeys(XContainer element)
        {
            List<IniContent> firstRootContent = GetRootKeys(firstFileContent);
            List<IniContent> secondRootContent = GetRootKeys(secondFileContent);

            bool add;

            foreach (IniContent content in secondRootContent)
            {
                add = true;

                string[] partsC = content.Content.Split(new[] { '=' }, 2);
                string partC1 = partsC[0];

                foreach (IniContent orContent in firstRootContent)
                {
                    string[] partsOr = orContent.Content.Split(new[] { '=' }, 2);
                    string partOr1 = partsOr[0];

                    if (partOr1 == partC1)
                    {
                        add = false;
                    }
                }

                if (add)
                {
                    DoWriteAddedDeletedKey("Root", content.Content, "added", element);
                }
            }
        }

        private static void ProcessDeletedRootKeys(XContainer element)
        {
            List<IniContent> firstRootContent = GetRootKeys(firstFileContent);
            List<IniContent> secondRootContent = GetRootKeys(secondFileContent);
            bool deleted;

            foreach (IniContent content in firstRootContent)
            {
                deleted = true;

                string[] partsOr = content.Content.Split(new[] { '=' }, 2);
                string partOr1 = partsOr[0];

                foreach (IniContent scContent in secondRootContent)
                {
                    string[] partsSc = scContent.Content.Split(new[] { '=' }, 2);
                    string partSc1 = partsSc[0];

                    if (partSc1 == partOr1)
                    {
                        deleted = false;
                    }
                }

                if (deleted)
                {
                    DoWriteAddedDeletedKey("Root", content.Content, "deleted", element);
                }
            }
        }

        private static void ProcessAddedSections(XContainer element)
        {
            List<String> contentSections = GetSections(secondFileContent);
            List<String> orDataSections = GetSections(firstFileContent);
            bool add;

            foreach (string contentSection in contentSections)
            {
                add = true;
                foreach (string orSection in orDataSections)
                {
                    if (contentSection == orSection)
                    {
                        add = false;
                        break;
                    }
                }

                if (add)
                {
                    WriteAddedDeletedSection(secondFileContent, contentSection, "added", element);
                }
            }
        }

        private static void ProcessAddedKeys(XContainer element)
        {
            for (int contentIter = 0; contentIter < secondFileContent.Count; contentIter++)
            {
                for (int orDataIter = 0; orDataIter < firstFileContent.Count; orDataIter++)
                {
                    if (secondFileContent[contentIter].ContentType == IniElement.Section
                        && firstFileContent[orDataIter].ContentType == IniElement.Section)
                    {
                        if (secondFileContent[contentIter].Content == firstFileContent[orDataIter].Content)
                        {
                            WriteAddedChangedKey(contentIter, orDataIter, true, element);
                        }
                    }
                }
            }
        }

        private static void ProcessRootChangedKeysValues(XContainer element)
        {
            List<IniContent> firstRootContent = GetRootKeys(firstFileContent);
            List<IniContent> secondRootContent = GetRootKeys(secondFileContent);

            foreach (IniContent orContent in firstRootContent)
            {
                string[] partsOr = orContent.Content.Split(new[] { '=' }, 2);
                string partOr1 = partsOr[0];

                foreach (IniContent scContent in secondRootContent)
                {
                    string[] partsSc = scContent.Content.Split(new[] { '=' }, 2);
                    string partSc1 = partsSc[0];

                    if (partSc1 == partOr1)
                    {
                        DoWriteChangedKey("Root", orContent.Content, scContent.Content, element);
                    }
                }
            }
        }

        private static void ProcessChangedKeysValues(XContainer element)
        {
            for (int contentIter = 0; contentIter < secondFileContent.Count; contentIter++)
            {
                for (int orDataIter = 0; orDataIter < firstFileContent.Count; orDataIter++)
                {
                    if (secondFileContent[contentIter].ContentType == IniElement.Section
                        && firstFileContent[orDataIter].ContentType == IniElement.Section)
                    {
                        if (secondFileContent[contentIter].Content == firstFileContent[orDataIter].Content)
                        {
                            WriteAddedChangedKey(contentIter, orDataIter, false, element);
                        }
                    }
                }
            }
        }

        private static void ProcessDeletedSections(XContainer element)
        {
            List<String> orDataSections = GetSections(firstFileContent);
            List<String> contentSections = GetSections(secondFileContent);
            bool deleted;

            foreach (string orSection in orDataSections)
            {
                deleted = true;
                foreach (string contentSection in contentSections)
                {
                    if (contentSection == orSection)
                    {
                        deleted = false;
                        break;
                    }
                }

                if (deleted)
                {
                    WriteAddedDeletedSection(firstFileContent, orSection, "deleted", element);
                }
            }
        }

        private static void ProcessDeletedKeys(XContainer element)
        {
            for (int contentIter = 0; contentIter < secondFileContent.Count; contentIter++)
            {
                for (int orDataIter = 0; orDataIter < firstFileContent.Count; orDataIter++)
                {
                    if (secondFileContent[contentIter].ContentType == IniElement.Section
                        && firstFileContent[orDataIter].ContentType == IniElement.Section)
                    {
                        if (secondFileContent[contentIter].Content == firstFileContent[orDataIter].Content)
                        {
                            WriteDeletedKey(contentIter, orDataIter, element);
                        }
                    }
                }
            }
        }

        private static ParseResult ProcessTextLine(string inTextLine, List<IniContent> contents)
        {
            string inputLine = inTextLine.Trim();

            if (string.IsNullOrEmpty(inputLine))
            {
                return ParseResult.Success;
            }

            Regex regex = new Regex(_commentStartValidator);
            if (regex.IsMatch(inputLine))
            {
                if (contents != null)
                {
                    IniContent content = new IniContent()
                                       { Content = inputLine, ContentType = IniElement.Comment };
                    contents.Add(content);
                }
                return ParseResult.Success;
            }

            regex = new Regex(_sectionValidator);
            Match match = regex.Match(inputLine);
            if (match.Success)
            {
                if (contents != null)
                {
                    string content = match.Groups["Section"] != null ? match.Groups["Section"].Value : inputLine;
                    IniContent cont = new IniContent() { Content = content, ContentType = IniElement.Section };
                    contents.Add(cont);
                }
                return ParseResult.Success;
            }

            if (inputLine.Contains("="))
            {
                string[] parts = inputLine.Split(new[] { '=' }, 2);
                string part1 = parts[0];
                string part2 = parts[1];

                regex = new Regex(_keyValidator);
                match = regex.Match(part1);
                if (match.Success)
                {
                    if (contents != null)
                    {
                        bool commentFound = false;
                        string content = match.Groups["Key"] != null ? match.Groups["Key"].Value : "";
                        string valueContent = "";
                        int lastind = 0;
                        bool finishedValue = false;

                        if (part2.Contains('"'))
                        {
                            int indOpeningQuotation;
                            int indClosingQuotation;
                            do
                            {
                                indOpeningQuotation = part2.IndexOf('"', lastind);
                                indClosingQuotation = (indOpeningQuotation + 1 < part2.Length)
                                                          ? part2.IndexOf('"', indOpeningQuotation + 1)
                                                          : -1;
                                if (indClosingQuotation == -1)
                                {
                                    if (commentFound == false)
                                    {
                                        valueContent +=
                                            ValueCommentValidation(part2,
                                                                   ref commentFound).Replace(",", "[~,]").Replace(";",
                                                                                                                  "[~;]");
                                        finishedValue = true;
                                    }
                                    else
                                    {
                                        finishedValue = true;
                                    }
                                }
                                else
                                {
                                    if (indOpeningQuotation > lastind)
                                    {
                                        valueContent +=
                                            ValueCommentValidation(part2.Substring(lastind,
                                                                                   indOpeningQuotation - lastind),
                                                                   ref commentFound).Replace(",", "[~,]").Replace(";",
                                                                                                                  "[~;]");
                                    }

                                    if (commentFound == false)
                                    {
                                        valueContent += part2.Substring(indOpeningQuotation,
                                                                        indClosingQuotation - indOpeningQuotation + 1);

                                        if (indClosingQuotation + 1 == part2.Length)
                                        {
                                            finishedValue = true;
                                        }
                                        else
                                        {
                                            lastind = indClosingQuotation + 1;
                                            indOpeningQuotation = part2.IndexOf('"', lastind);
                                            if (indOpeningQuotation == -1
                                                && lastind == part2.Length)
                                            {
                                                finishedValue = true;
                                            }
                                            else if (indOpeningQuotation == -1
                                                     && lastind < part2.Length)
                                            {
                                                valueContent +=
                                                    ValueCommentValidation(part2.Substring(lastind),
                                                                           ref commentFound).Replace(",", "[~,]").
                                                        Replace(";", "[~;]");
                                                finishedValue = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        finishedValue = true;
                                    }
                                }
                            }
                            while (finishedValue == false);
                        }
                        else if (part2.Contains("'"))
                        {
                            int indOpeningQuotation;
                            int indClosingQuotation;
                            do
                            {
                                indOpeningQuotation = part2.IndexOf("'", lastind);
                                indClosingQuotation = (indOpeningQuotation + 1 < part2.Length)
                                                          ? part2.IndexOf("'", indOpeningQuotation + 1)
                                                          : -1;
                                if (indClosingQuotation == -1)
                                {
                                    if (commentFound == false)
                                    {
                                        valueContent +=
                                            ValueCommentValidation(part2,
                                                                   ref commentFound).Replace(",", "[~,]").Replace(";",
                                                                                                                  "[~;]");
                                        finishedValue = true;
                                    }
                                    else
                                    {
                                        finishedValue = true;
                                    }
                                }
                                else
                                {
                                    if (indOpeningQuotation > lastind)
                                    {
                                        valueContent +=
                                            ValueCommentValidation(part2.Substring(lastind,
                                                                                   indOpeningQuotation - lastind),
                                                                   ref commentFound).Replace(",", "[~,]").Replace(";",
                                                                                                                  "[~;]");
                                    }

                                    if (commentFound == false)
                                    {
                                        valueContent += part2.Substring(indOpeningQuotation,
                                                                        indClosingQuotation - indOpeningQuotation + 1);

                                        if (indClosingQuotation + 1 == part2.Length)
                                        {
                                            finishedValue = true;
                                        }
                                        else
                                        {
                                            lastind = indClosingQuotation + 1;
                                            indOpeningQuotation = part2.IndexOf("'", lastind);
                                            if (indOpeningQuotation == -1
                                                && lastind == part2.Length)
                                            {
                                                finishedValue = true;
                                            }
                                            else if (indOpeningQuotation == -1
                                                     && lastind < part2.Length)
                                            {
                                                valueContent +=
                                                    ValueCommentValidation(part2.Substring(lastind),
                                                                           ref commentFound).Replace(",", "[~,]").
                                                        Replace(";", "[~;]");
                                                finishedValue = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        finishedValue = true;
                                    }
                                }
                            }
                            while (finishedValue == false);
                        }
                        else
                        {
                            valueContent = ValueCommentValidation(part2, ref commentFound).Replace(",", "[~,]").Replace
                                               (";", "[~;]");
                        }


                        string value = (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(valueContent)) ? (content + "=" + valueContent) : inputLine;
                        IniContent contentValue = new IniContent() { Content = value, ContentType = IniElement.Key };
                        contents.Add(contentValue);
                    }
                    return ParseResult.Success;
                }
            }

            return ParseResult.Failure;
        }

        private static string ValueCommentValidation(string valueText, ref bool isFound)
        {
            string validValueText = valueText;
            isFound = false;
            Regex regex = new Regex(_valueValidator);
            Match match = regex.Match(valueText);
            if (match.Success)
            {
                validValueText = match.Groups["Value"] != null ? match.Groups["Value"].Value : "";

                if (!string.IsNullOrEmpty(validValueText))
                {
                    regex = new Regex(_commentInsideValidator);
                    Match matchVal = regex.Match(validValueText);
                    if (matchVal.Success)
                    {
                        if (matchVal.Groups["Data"] != null)
                        {
                            validValueText = matchVal.Groups["Data"].Value;
                            isFound = true;
                        }
                    }
                }

            }

            return validValueText;
        }

        private static List<string> GetSections(List<IniContent> content)
        {
            List<String> sections = new List<String>();

            var sectionNodes = from iter in content
                               where iter.ContentType == IniElement.Section
                               select iter;

            foreach (IniContent contentIter in sectionNodes)
            {
                sections.Add(contentIter.Content.Replace("[", "").Replace("]", ""));
            }
            return sections;
        }

        private static List<IniContent> GetRootKeys(List<IniContent> content)
        {
            return (from element in content.TakeWhile(element => element.ContentType != IniElement.Section)
                    where element.ContentType == IniElement.Key
                    select element).ToList();

        }

        private static void WriteAddedDeletedSection(List<IniContent> content, string name, string action, XContainer element)
        {
            for (int iter = 0; iter < content.Count; iter++)
            {
                if (content[iter].Content == String.Format("[{0}]", name))
                {
                    for (int i = iter + 1; i < content.Count && content[i].ContentType != IniElement.Section; i++)
                    {
                        if (content[i].ContentType != IniElement.Comment)
                        {
                            DoWriteAddedDeletedKey(name, content[i].Content, action, element);
                        }
                    }
                }
            }
        }

        private static void WriteAddedChangedKey(int secondCnt, int firstCnt, bool addedMode, XContainer element)
        {
            secondCnt++;

            while (secondCnt < secondFileContent.Count && secondFileContent[secondCnt].ContentType != IniElement.Section)
            {
                if (secondFileContent[secondCnt].ContentType != IniElement.Comment)
                {
                    int cnt = firstCnt + 1;
                    bool added = true;
                    int orDataFound = 0;
                    int contentFound = 0;

                    while (cnt < firstFileContent.Count && firstFileContent[cnt].ContentType != IniElement.Section)
                    {
                        if (firstFileContent[cnt].ContentType != IniElement.Comment)
                        {
                            string[] partsFirst = firstFileContent[cnt].Content.Split(new[] { '=' }, 2);
                            string partFirst1 = partsFirst[0];

                            string[] partsSecond = secondFileContent[secondCnt].Content.Split(new[] { '=' }, 2);
                            string partSecond1 = partsSecond[0];

                            if (partFirst1 == partSecond1)
                            {
                                added = false;
                                orDataFound = cnt;
                                contentFound = secondCnt;
                            }
                        }
                        cnt++;
                    }

                    if (added && addedMode != false)
                    {
                        DoWriteAddedDeletedKey(firstFileContent[firstCnt].Content.Replace("[", "").Replace("]", ""), secondFileContent[secondCnt].Content, "added", element);
                    }
                    else if (addedMode == false && added == false)
                    {
                        DoWriteChangedKey(firstFileContent[firstCnt].Content.Replace("[", "").Replace("]", ""), firstFileContent[orDataFound].Content, secondFileContent[contentFound].Content, element);                     
                    }
                }
                secondCnt++;
            }
        }

        private static void WriteDeletedKey(int secondCnt, int firstCnt, XContainer element)
        {
            firstCnt++;
            while (firstCnt < firstFileContent.Count && firstFileContent[firstCnt].ContentType != IniElement.Section)
            {
                if (firstFileContent[firstCnt].ContentType != IniElement.Comment)
                {
                    int cnt = secondCnt + 1;
                    bool deleted = true;

                    while (cnt < secondFileContent.Count && secondFileContent[cnt].ContentType != IniElement.Section)
                    {
                        if (secondFileContent[cnt].ContentType != IniElement.Comment)
                        {

                            string[] partsFirst = firstFileContent[firstCnt].Content.Split(new[] { '=' }, 2);
                            string partFirst1 = partsFirst[0];

                            string[] partsSecond = secondFileContent[cnt].Content.Split(new[] { '=' }, 2);
                            string partSecond1 = partsSecond[0];

                            if (partFirst1 == partSecond1)
                            {
                                deleted = false;
                            }
                        }
                        cnt++;
                    }

                    if (deleted)
                    {
                        DoWriteAddedDeletedKey(secondFileContent[secondCnt].Content.Replace("[", "").Replace("]", ""), firstFileContent[firstCnt].Content, "deleted", element);
                    }


                }

                firstCnt++;
            }
        }

        private static void DoWriteChangedKey(string sectionName, string firstData, string secondData, XContainer element)
        {
            string[] partsFirst = firstData.Split(new[] { '=' }, 2);
            string partFirst1 = partsFirst[0];
            string partFirst2 = partsFirst[1];

            string[] partsSecond = secondData.Split(new[] { '=' }, 2);
            string partSecond2 = partsSecond[1];

            if (partFirst2 == partSecond2)
                return;
            
            bool modFirst = false;
            bool modSec = false;
            string diff = string.Empty;
            bool keyFirstHasComVal = partFirst2.EndsWith("[~,]" + partSecond2) || partFirst2.EndsWith("[~;]" + partSecond2);
            bool keyFirstHasSubtrVal = partFirst2.StartsWith(partSecond2 + "[~,]") || partFirst2.StartsWith(partSecond2 + "[~;]");

            if (keyFirstHasComVal)
            {
                var indOfComDiff = partFirst2.IndexOf("[~,]" + partSecond2);
                if (indOfComDiff > 0)
                {
                    diff = partFirst2.Substring(0, indOfComDiff);
                }
                else
                {
                    indOfComDiff = partFirst2.IndexOf("[~;]" + partSecond2);
                    if (indOfComDiff > 0)
                    {
                        diff = partFirst2.Substring(0, indOfComDiff);
                    }
                }

                modSec = true;
            }
            else if (keyFirstHasSubtrVal)
            {
                int lenCon = (partSecond2 + "[~,]").Length;
                diff = partFirst2.Substring(lenCon);
                modSec = true;
            }

            bool keySecHasComVal = partSecond2.EndsWith("[~,]" + partFirst2) || partSecond2.EndsWith("[~;]" + partFirst2);
            bool keySecHasSubtrVal = partSecond2.StartsWith(partFirst2 + "[~,]") || partSecond2.StartsWith(partFirst2 + "[~;]");

            if (keySecHasComVal)
            {
                int indOfComDiff = partSecond2.IndexOf("[~,]" + partFirst2);
                if (indOfComDiff > 0)
                {
                    diff = partSecond2.Substring(0, indOfComDiff);
                }
                else
                {
                    indOfComDiff = partSecond2.IndexOf("[~;]" + partFirst2);
                    if (indOfComDiff > 0)
                    {
                        diff = partSecond2.Substring(0, indOfComDiff);
                    }
                }

                modFirst = true;
            }
            else if (keySecHasSubtrVal)
            {
                int lenCon = (partFirst2 + "[~,]").Length;
                diff = partSecond2.Substring(lenCon);
                modFirst = true;
            }

            string actionType = "";
            string sDiff = "";
            if (modFirst || modSec)
            {
                actionType = modFirst ? AppendedAction : SubtractedAction;
                sDiff = diff.Replace("[~,]", ",").Replace("[~;]", ";").Trim();
            }
            
            XElement iniValueAttribs = new XElement("values");
            iniValueAttribs.Add
                (
                    new XAttribute("fileType", _filetype),
                    new XAttribute("section", sectionName),
                    new XAttribute("key", partFirst1),
                    new XAttribute("oldValue", partFirst2.Replace("[~,]", ",").Replace("[~;]", ";").Trim()),
                    new XAttribute("newValue", partSecond2.Replace("[~,]", ",").Replace("[~;]", ";").Trim()),
                    new XAttribute("action", "changed"),
                    new XAttribute("actionType", actionType),
                    new XAttribute("difference", sDiff)
                );
            element.Add(iniValueAttribs);
        }

        private static void DoWriteAddedDeletedKey(string sectionName, string data, string action, XContainer element)
        {
            string[] parts = data.Split(new[] { '=' }, 2);
            string key = parts[0].Trim();
            string value = parts[1].Replace("[~,]", ",").Replace("[~;]", ";").Trim();
            
            XElement iniValueAttribs = new XElement("values");
            iniValueAttribs.Add
                (
                    new XAttribute("fileType", _filetype),
                    new XAttribute("section", sectionName),
                    new XAttribute("key", key),
                    new XAttribute("value", value),
                    new XAttribute("action", action)
                );
            element.Add(iniValueAttribs);
        }
    }
}
