/*
 * Plain settings object for a style. It holds a name, a type and a priority, then three optional
 * parts (background, border and foreground). Each part has an Enabled flag, a brush and an
 * opacity, and the border also has a thickness. A list of triggers follows, and there is no logic.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class CustomStyle
    {
        //Style name
        public CustomStyleName Name { get; set; }
        //Style Type
        public CustomStyleType StyleType { get; set; }
        //Style Priority
        public int Priority { get; set; }

        //Style Background
        public Boolean EnabledBackground { get; set; }
        public Brush Background { get; set; }
        public double BackgroundOpacity { get; set; }

        //Style Border
        public Boolean EnabledBorder { get; set; }
        public Brush BorderBrush { get; set; }
        /// <summary>
        /// An int, so only whole-unit thicknesses can be stored.
        /// </summary>
        public int BorderThickness { get; set; }
        public double BorderOpacity { get; set; }

        //Style Font
        public Boolean EnabledForeground { get; set; }
        public Brush Foreground { get; set; }
        public double ForegroundOpacity { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<Trigger> Triggers { get; set; }
    }
}
