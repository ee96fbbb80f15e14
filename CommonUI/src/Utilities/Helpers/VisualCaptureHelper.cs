/*
 * Renders a visual into a bitmap and writes that bitmap to disk as PNG, either to a path chosen in
 * a save dialog or to a given path. GetCapture produces the frozen bitmap that both SaveCapture
 * overloads encode.
 */
namespace CommonUI.Utilities.Helpers
{
    using System.IO;
    using System.Security.AccessControl;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;

    /// <summary>
    /// 视觉标记帮助。
    /// </summary>
    public class VisualCaptureHelper
    {
        /// <summary>
        /// 获取截屏。
        /// </summary>
        /// <param name="target">要求截屏的对象。</param>
        /// <returns>截屏。</returns>
        public static RenderTargetBitmap GetCapture(Visual target)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            // At 96 dpi one device-independent unit is one pixel. The casts truncate, so bounds of
            // 200.6 by 100 give a 200 by 100 bitmap.
            var renderTarget = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();

            using (DrawingContext context = visual.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(target);
                // The target is painted through a VisualBrush over its own descendant bounds into
                // a separate DrawingVisual, and that drawing is what gets rendered.
                context.DrawRectangle(visualBrush, null, bounds);
            }

            renderTarget.Render(visual);
            // Freezing makes the bitmap read-only, which also lets it be used from other threads.
            renderTarget.Freeze();

            return renderTarget;
        }

        /// <summary>
        /// 保存截屏图。
        /// 会弹出保存文件的对话框。
        /// </summary>
        /// <param name="bitmap">截屏图。</param>
        public static void SaveCapture(RenderTargetBitmap bitmap)
        {
            // Save to File
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "PNG|*.png";
            bool? b = saveFile.ShowDialog();
            // ShowDialog returns a nullable bool, and comparing it with true treats both cancel
            // and null as no save.
            if (b == true)
            {
                // FileMode.Create replaces any existing file with the chosen name.
                using (FileStream stream5 = new
                    FileStream(saveFile.FileName, FileMode.Create))
                {
                    FileSecurity fs = new FileSecurity(saveFile.FileName, AccessControlSections.None);
                    stream5.SetAccessControl(fs);
                    PngBitmapEncoder encoder3 = new PngBitmapEncoder();
                    // The encoder writes a single frame built from the captured bitmap.
                    encoder3.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder3.Save(stream5);
                }
            }
        }

      /// <summary>
      /// 保存截屏图。
      /// 将图保存到指定路径。
      /// </summary>
      /// <param name="bitmap">截屏图。</param>
      /// <param name="filePath">保存路径。</param>
      public static void SaveCapture(RenderTargetBitmap bitmap, string filePath)
    {
      // Uses the same encoding as the dialog overload, but the caller supplies the path and no
      // prompt is shown.
      using (FileStream stream5 = new
        FileStream(filePath, FileMode.Create))
      {
        FileSecurity fs = new FileSecurity(filePath, AccessControlSections.None);
        stream5.SetAccessControl(fs);
        PngBitmapEncoder encoder3 = new PngBitmapEncoder();
        encoder3.Frames.Add(BitmapFrame.Create(bitmap));
        encoder3.Save(stream5);
      }
    }
    }
}
