using System;
using Docu_Generator.Common.Model;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Carries the screenshot added to or removed from ScreenshotRepository.
    /// </summary>
    public class ScreenshotArgs : EventArgs
    {
        public ScreenshotItem Item { get; set; }
    }
}
