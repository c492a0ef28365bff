using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

using Microsoft.Win32;

using Numerics;

namespace Fenvitro.Briverel.Graphics
{
    /// <summary>
    /// Graphic container
    /// It contains a graphic partial
    /// </summary>
    public partial class GraphicContainer: UserControl
    {		
        #region Attributes

        // Saves visibilities of the graphic for the "saveImage" command
        Visibility upButtonVisibility;
        Visibility downButtonVisibility;
        Visibility closeButtonVisibility;
        Visibility extraButtonVisibility;
        Visibility settingsButtonVisibility;
        Visibility saveImageButtonVisibility;

        #endregion

        #region Routed Events

        /// <summary>
        /// The event bubbles, so the parent that hosts this container can handle it and remove the
        /// chart.
        /// </summary>
        public static readonly RoutedEvent CloseGraphicEvent = EventManager.RegisterRoutedEvent("CloseGraphic", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphicContainer));
        public event RoutedEventHandler CloseGraphic
        {
            add { AddHandler(CloseGraphicEvent, value); }
            remove { RemoveHandler(CloseGraphicEvent, value); }
        }

        /// <summary>
        /// This bubbles to the parent, which decides how the chart moves up among its siblings.
        /// </summary>
        public static readonly RoutedEvent UpEvent = EventManager.RegisterRoutedEvent("Up", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphicContainer));
        public event RoutedEventHandler Up
        {
            add { AddHandler(UpEvent, value); }
            remove { RemoveHandler(UpEvent, value); }
        }

        public static readonly RoutedEvent DownEvent = EventManager.RegisterRoutedEvent("Down", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphicContainer));
        public event RoutedEventHandler Down
        {
            add { AddHandler(DownEvent, value); }
            remove { RemoveHandler(DownEvent, value); }
        }

        #endregion

        #region Constructors

        public GraphicContainer()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        #region buttons_events
        /// <summary>
        /// Called when save image button is clicked
        /// It shows the export settings, then saves the image to a file or copies it to the clipboard
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void SaveImageButton_Click(object sender, RoutedEventArgs e)
        {
            ExportSettingsWindow saveImageToolWindow = new ExportSettingsWindow();
            // The main window is set as owner, so the modal dialog centers over it and stays above
            // it.
            saveImageToolWindow.Owner = Application.Current.MainWindow;
            saveImageToolWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            saveImageToolWindow.customWidth = 600;
            saveImageToolWindow.customHeight = 300;
            saveImageToolWindow.ShowDialog();

            // If the dialog closes without either command, nothing is exported.
            if (saveImageToolWindow.command == ExportSettingsWindow.ExportCommand.SaveImageCommand)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = "image";
                dlg.DefaultExt = ".png";
                dlg.Filter = "Bitmap|*.bmp|Gif|*.gif|Jpeg|*.jpg;*.jpeg|Png|*.png|Tiff|*.tif;*.tiff";
                // FilterIndex is 1-based, so 4 selects the Png entry and matches DefaultExt.
                dlg.FilterIndex = 4;
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    // The buttons are hidden before the render and shown again after it, so they
                    // never appear in the saved image.
                    // A file that can't be written is reported, and the buttons come back either way.
                    ModifyGraphicForExport(true);
                    try
                    {
                        SaveToPng(this, dlg.FileName, saveImageToolWindow.size);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        ModifyGraphicForExport(false);
                    }
                }
            }
            else if (saveImageToolWindow.command == ExportSettingsWindow.ExportCommand.CopyImageToClipboardCommand)
            {
                // The bitmap is captured while the buttons are hidden. The clipboard is set after
                // the restore, because the bitmap no longer depends on the control.
                ModifyGraphicForExport(true);
                RenderTargetBitmap bmp = Render(this, saveImageToolWindow.size);
                ModifyGraphicForExport(false);
                Clipboard.SetImage(bmp);
            }
        }
        
        /// <summary>
        /// Called when settings button is clicked
        /// It shows the settings menu
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The menu opens only when the button has a ContextMenu set; otherwise the click does
            // nothing.
            if (button.ContextMenu != null)
            {
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Called when close button is clicked
        /// It force the container to raise the "CloseGraphic" event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(GraphicContainer.CloseGraphicEvent);
            RaiseEvent(newEventArgs);
        }
        
        /// <summary>
        /// Called when arrow up button is clicked
        /// It force the container to raise the "Up" event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(GraphicContainer.UpEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Called when arrow down button is clicked
        /// It force the container to raise the "Down" event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(GraphicContainer.DownEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion

        /// <summary>
        /// Saves the image
        /// </summary>
        /// <param name="obj">FrameworkElement</param>
        /// <param name="filename">File path</param>
        /// <param name="imgSize">Size of the saved image</param>
        private void SaveToPng(FrameworkElement obj, string filename, Size imgSize)
        {
            // The extension is lowercased, so "chart.PNG" picks the PNG encoder.
            string extName = Path.GetExtension(filename).ToLower();

            BitmapEncoder encoder;
            if (extName == ".bmp")
            {
                encoder = new BmpBitmapEncoder();
            }
            else if (extName == ".gif")
            {
                encoder = new GifBitmapEncoder();
            }
            else if (extName == ".jpg")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (extName == ".jpeg")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (extName == ".png")
            {
                encoder = new PngBitmapEncoder();
            }
            else if (extName == ".tif")
            {
                encoder = new TiffBitmapEncoder();
            }
            else if (extName == ".tiff")
            {
                encoder = new TiffBitmapEncoder();
            }
            else
            {
                // A name whose extension is not in this list stops the export before anything is
                // rendered or written.
                MessageBox.Show("File type not supported");
                return;
            }
            
            RenderTargetBitmap bmp = Render(obj, imgSize);
			
			BitmapFrame outputFrame = BitmapFrame.Create(bmp);
			// Each encoder here gets a single frame, so a GIF or TIFF is written as one image.
			encoder.Frames.Add(outputFrame);

			// File.Create overwrites an existing file of the same name.
			using (FileStream file = File.Create(filename))
			{
				encoder.Save(file);
			}
        }
        
        /// <summary>
        /// Render a framework element
        /// </summary>
        /// <param name="obj">FrameworkElement</param>
        /// <param name="imgSize">Size of the rendered image</param>
        /// <returns>Rendered image</returns>
        public RenderTargetBitmap Render(FrameworkElement obj, Size imgSize)
        {
            // Can not render if size is NULL
            if (imgSize == new Size(0,0))
            {
                // A zero size means "use the size on screen": an element laid out at 640 by 480 is
                // captured at 640 by 480.
                imgSize.Width = obj.ActualWidth;
                imgSize.Height = obj.ActualHeight;
            }

            // Remove LayoutTransform for the extract; it and the margin are put back after the render
            Transform transform = obj.LayoutTransform;
            obj.LayoutTransform = null;

            // Margin should be a closed rectangle
            Thickness m = obj.Margin;
            // The left and top margins become zero and their amounts are taken off the right and
            // bottom, so the element is drawn from the bitmap's origin. For example, a margin of
            // 5,10,15,20 becomes 0,0,10,10.
            obj.Margin = new Thickness(0, 0, m.Right - m.Left, m.Bottom - m.Top);

            // Measure and arrange the surface
            obj.Measure(new Size(imgSize.Width, imgSize.Height));
            // Measure and Arrange must both run at the target size before rendering, or the bitmap
            // shows the on-screen layout.
            obj.Arrange(new Rect(imgSize));

            // The casts truncate, so a width of 600.7 gives 600 pixels; at 96 dpi one
            // device-independent unit maps to exactly one pixel.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)imgSize.Width, (int)imgSize.Height, 96d, 96d, PixelFormats.Pbgra32);
            bmp.Render(obj);

            obj.LayoutTransform = transform;
            obj.Margin = m;
            obj.Measure(new Size(0d, 0d));

            return bmp;
        }

        /// <summary>
        /// When we copy/save the graphic, the window bar and toolbar buttons must be hidden
        /// </summary>
        /// <param name="isSaveImageMode">Mode to use for copy (true) or standard (false)</param>
        public void ModifyGraphicForExport(bool isSaveImageMode)
        {
            // Calls must come in pairs, true then false. A false call with no true call before it
            // restores the fields' default value, which is Visible.
            if (isSaveImageMode)
            {
                // Keep current values
                upButtonVisibility = UpButton.Visibility;
                downButtonVisibility = DownButton.Visibility;
                closeButtonVisibility = CloseButton.Visibility;
                extraButtonVisibility = ExtraButton.Visibility;
                settingsButtonVisibility = SettingsButton.Visibility;
                saveImageButtonVisibility = SaveImageButton.Visibility;

                // Hide windows bar and toolbar items
                UpButton.Visibility = Visibility.Hidden;
                DownButton.Visibility = Visibility.Hidden;
                CloseButton.Visibility = Visibility.Hidden;
                ExtraButton.Visibility = Visibility.Hidden;
                SettingsButton.Visibility = Visibility.Hidden;
                SaveImageButton.Visibility = Visibility.Hidden;
                
                // Export note
                ExportNoteTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                // Restore
                UpButton.Visibility = upButtonVisibility;
                DownButton.Visibility = downButtonVisibility;
                CloseButton.Visibility = closeButtonVisibility;
                ExtraButton.Visibility = extraButtonVisibility;
                SettingsButton.Visibility = settingsButtonVisibility;
                SaveImageButton.Visibility = saveImageButtonVisibility;
                
                // Export note
                ExportNoteTextBlock.Visibility = Visibility.Hidden;
            }
        }

        #endregion
	}
}
