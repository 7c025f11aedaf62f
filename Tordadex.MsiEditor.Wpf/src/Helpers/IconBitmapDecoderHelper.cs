/*
 * Loads an icon resource and picks its 32 by 32 frame if one exists, otherwise the first frame. It
 * returns null when decoding fails or there are no frames, and logs failures at Info level.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using Tordadex.Common.Logging;

namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public static class IconBitmapDecoderHelper
    {
        private const int BestIconsWidthHeigth = 32;
        public static BitmapFrame DecodeIconBitmap(Uri uriIcon)
        {
            BitmapFrame bitmapFrame = null;
            try
            {
                var iconBitmapDecoder = new IconBitmapDecoder(uriIcon, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                var bitmapFramesList = iconBitmapDecoder.Frames;
                // Convert.ToInt16 rounds the size, so a frame 31.6 wide counts as 32.
                bitmapFrame = bitmapFramesList.FirstOrDefault(x => Convert.ToInt16(x.Width) == BestIconsWidthHeigth && Convert.ToInt16(x.Height) == BestIconsWidthHeigth)
                              ?? bitmapFramesList.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Info, ex, "Can't load icon");
            }
            return bitmapFrame;
        }
    }
}
