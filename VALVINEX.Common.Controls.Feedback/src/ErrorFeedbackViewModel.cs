/*
 * Crash-report variant of the feedback view model. It supplies the bug image and the translated
 * crash-specific texts, and names the archive after the product and the base class's time stamp.
 * Its constructor preselects Send and collects the log and screenshot into the folder the base
 * constructor has already created.
 */
using System;

using VALVINEX.Common.Adapters;
using Tordadex.Common.Logging;
using TranslationByMarkupExtension;

namespace VALVINEX.Common.Controls.Feedback
{
    public class ErrorFeedbackViewModel
        : BaseFeedbackViewModel
    {
        /// <summary>
        /// Takes the product name, then the stamp; for example, "App" gives
        /// "App_CrashReport_&lt;stamp&gt;.zip".
        /// </summary>
        const string Name = "{0}_CrashReport_{1}.zip";
        readonly string _fileName;
        
        public override string DisplayedImage {
            // Relative path to the bug icon shown by this variant.
            get { return "../Resources/Images/bug.png"; }
        }

        public override string MainMessage1
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashMainMessage1"); }
        }

        public override string MainMessage2
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashMainMessage2"); }
        }

        public override string SaveOptionDescription1
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashSaveOptionDescription1"); }
        }

        public override string SaveOptionDescription2
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashSaveOptionDescription2"); }
        }

        public override string SaveOptionTitle
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashSaveOptionTitle"); }
        }

        public override string SendOptionTitle
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashSendOptionTitle"); }
        }

        public override string SendOptionDescription
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashSendOptionDescription"); }
        }

        public override string WindowTitle
        {
            get { return ResxTranslationProvider.TranslateFromResource("FeedbackCrashWindowTitle"); }
        }

        /// <summary>
        /// Null until the constructor assigns it; the base constructor does not read it.
        /// </summary>
        protected override string FeedbackFileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Errors in the body are logged rather than thrown, and the base constructor behaves the
        /// same way.
        /// </summary>
        public ErrorFeedbackViewModel(string tempMsiFilePath, string pathToLog, string supportEmailAddress, string productName, ZendeskCredentials credentials)
            : base(tempMsiFilePath, pathToLog, supportEmailAddress, credentials)
        {
            try
            {
                // Starting on Send means Submit stays disabled until the email and subject are
                // valid.
                SelectedFeedbackOption = FeedbackOptoions.Send;
                // FeedbackTimeStamp was set by the base constructor, which runs before this body.
                _fileName = String.Format(Name, productName, FeedbackTimeStamp);
                // Fills the folder the base constructor created with the newest log and a
                // screenshot.
                CollectFeedbackData();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "ErrorFeedbackViewModel failed");
            }
        }
    }
}
