/*
 * Moves ink between a WinRT InkStrokeContainer and a WPF InkCanvas, with the system clipboard or a
 * direct conversion as the bridge. On the WinRT side, a GIF or ISF file is loaded into
 * _inkStrokeContainer, a marker stroke is added and all of it is copied to the clipboard. On the
 * WPF side, the clipboard ink is pasted into WPFInkCanvas, inspected through its last stroke, and
 * saved as ISF or an image. The container field and WPFInkCanvas.Strokes are the state the
 * handlers share. The shortcut handlers chain the steps, so the container must be filled before
 * the copy, and the clipboard before the paste.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Input.Inking;
using Windows.UI.Popups;
using Microsoft.Win32;
using System.Numerics;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace UseUwpApiWPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and shared by load, marker, copy and convert, so strokes
        /// from several marker clicks build up here until a load fails and clears it.
        /// </summary>
        InkStrokeContainer _inkStrokeContainer;
        public MainWindow()
        {
            InitializeComponent();
            _inkStrokeContainer = new InkStrokeContainer();
            // With EditingMode None the user cannot draw or erase on the canvas, so strokes reach
            // it only through paste or conversion.
            WPFInkCanvas.EditingMode = System.Windows.Controls.InkCanvasEditingMode.None;
            // These run after InitializeComponent, so they override any visibility set in XAML;
            // the shortcuts and their progress bar start collapsed.
            Shortcut123Button.Visibility = Visibility.Collapsed;
            Shortcut45Button.Visibility = Visibility.Collapsed;
            WorkingProgressBar.Visibility = Visibility.Collapsed;
        }

        async private void LoadToInkStrokeContainerButton_Click(object sender, RoutedEventArgs e) => await LoadToInkStrokeContainerAsync();

        // Returns a task, so that Shortcut 1-3 can wait for the load to finish.
        async private System.Threading.Tasks.Task LoadToInkStrokeContainerAsync()
        {
            // The bar is reset at the end even when the dialog is cancelled, because the reset
            // sits outside the if.
            MyProgressBar.IsIndeterminate = true;
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "GIF with embedded ISF(*gif,*.gifmss)|*.gif;*.gifmss" };
            // ShowDialog returns bool?, and comparing it to true treats both a cancel and null as
            // no selection.
            if (openFileDialog.ShowDialog() == true)
            {
                // The path comes from the Win32 dialog, but the file is opened through WinRT
                // storage so that LoadAsync can receive a WinRT input stream.
                StorageFile file = await StorageFile.GetFileFromPathAsync(openFileDialog.FileName);
                IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
                // The input stream starts at offset 0 so that the whole file is parsed; the using
                // disposes it, while the outer stream is disposed separately below.
                using (var inputStream = stream.GetInputStreamAt(0))
                {
                    try
                    {
                        await _inkStrokeContainer.LoadAsync(inputStream);
                    }
                    catch (Exception)
                    {
                        // Clear removes every stroke, including markers or strokes from earlier
                        // loads, so an unreadable file leaves the container empty.
                        _inkStrokeContainer.Clear();
                    }
                }
                stream.Dispose();
            }
            MyProgressBar.IsIndeterminate = false;
        }




        private void CopyToClipboardFromInkStrokeContainerButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            // CopySelectedToClipboard copies only selected strokes, so every stroke is selected
            // first; the strokes stay selected afterwards.
            foreach (var stroke in _inkStrokeContainer.GetStrokes())
            {
                stroke.Selected = true;
            }
            // This clipboard content is what PasteFromClipboardButton_Click later reads through
            // the InkCanvas paste API.
            _inkStrokeContainer.CopySelectedToClipboard();
            MyProgressBar.IsIndeterminate = false;
        }

        private void PasteFromClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            // The canvas is cleared first so that after the paste it holds only clipboard content,
            // and the last stroke comes from the clipboard.
            WPFInkCanvas.Strokes.Clear();
            if (WPFInkCanvas.CanPaste())
            {
                // (0, 0) is the paste position; AnalyzeMarkerButton_Click passes a computed
                // position instead.
                WPFInkCanvas.Paste(new System.Windows.Point(0, 0));
            }
            // The clipboard may hold text or XAML instead of ink, so the last stroke is read only
            // when the paste added one.
            if (WPFInkCanvas.Strokes.Count > 0)
            {
                var stroke = WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1];
                // After Shortcut 1-3 the marker was added after the loaded strokes, so it is
                // normally the last stroke, and its point and 20 by 20 size appear here as the
                // paste placed them.
                PasteFromClipboardTextBox.Text = stroke.GetBezierStylusPoints()[0].X.ToString() + " " + stroke.GetBezierStylusPoints()[0].Y.ToString() + " " + stroke.DrawingAttributes.Width.ToString() + " " + stroke.DrawingAttributes.Height.ToString() + " last stroke's information";
                var strokes = new StrokeCollection();
                strokes.Add(WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1]);
                // Selecting only the last stroke shows on the canvas which stroke the text box
                // describes.
                WPFInkCanvas.Select(strokes);
            }
            MyProgressBar.IsIndeterminate = false;
        }


        private void SaveAsISFButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            // With an empty canvas no dialog opens and nothing is written.
            if (WPFInkCanvas.Strokes.Count > 0)
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Filter = "ISF(*.isf,*.isfmss)|*.isf;*.isfmss" };
                if ((bool)saveFileDialog.ShowDialog())
                {
                    // FileMode.Create overwrites an existing file of the same name.
                    using (var fileStream = new System.IO.FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        // StrokeCollection.Save writes the canvas strokes in Ink Serialized
                        // Format.
                        WPFInkCanvas.Strokes.Save(fileStream);
                    }
                }
            }
            MyProgressBar.IsIndeterminate = false;
        }



        /// <summary>
        /// Builds a one-point stroke at (10, 10) with pressure 0.5 and a 20 by 20 rectangular tip,
        /// and appends it to the container. Each click adds another identical stroke.
        /// </summary>
        private void MarkerButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            double startX = 10;
            double startY = 10;
            double size = 20;
            InkStrokeBuilder builder = new InkStrokeBuilder();
            InkDrawingAttributes attributes = new InkDrawingAttributes();
            var point = new InkPoint(new Windows.Foundation.Point(startX, startY), 0.5f);
            List<InkPoint> points = new List<InkPoint> { point };
            // The identity transform keeps the point at (10, 10).
            var stroke = builder.CreateStrokeFromInkPoints(points, Matrix3x2.Identity);
            attributes.Size = new Windows.Foundation.Size(size, size);
            attributes.PenTip = PenTipShape.Rectangle;
            stroke.DrawingAttributes = attributes;
            _inkStrokeContainer.AddStroke(stroke);
            // For this marker the text reads "10 10 20 20 Marker's point and pensize".
            MarkerTextBox.Text = stroke.GetInkPoints()[0].Position.X.ToString() + " " + stroke.GetInkPoints()[0].Position.Y.ToString() + " " + stroke.DrawingAttributes.Size.Width.ToString() + " " + stroke.DrawingAttributes.Size.Height.ToString() + " Marker's point and pensize";
            MyProgressBar.IsIndeterminate = false;
        }

        async private void Shortcut123Button_Click(object sender, RoutedEventArgs e)
        {
            // This uses WorkingProgressBar; each step inside still toggles MyProgressBar itself.
            WorkingProgressBar.IsIndeterminate = true;
            // These three calls run in the order of steps 1 to 3 on the same container. The load
            // is awaited, so the marker is added after the loaded strokes.
            await LoadToInkStrokeContainerAsync();
            // The handlers never read their sender or arguments, so placeholder objects are
            // enough.
            MarkerButton_Click(new object(), new RoutedEventArgs());
            CopyToClipboardFromInkStrokeContainerButton_Click(new object(), new RoutedEventArgs());
            WorkingProgressBar.IsIndeterminate = false;
        }

        private void Shortcut45Button_Click(object sender, RoutedEventArgs e)
        {
            WorkingProgressBar.IsIndeterminate = true;
            // Both steps are synchronous; Save opens its dialog only if the paste left strokes on
            // the canvas.
            PasteFromClipboardButton_Click(new object(), new RoutedEventArgs());
            SaveAsISFButton_Click(new object(), new RoutedEventArgs());
            WorkingProgressBar.IsIndeterminate = false;
        }

        /// <summary>
        /// The filter offers PNG, but the extension typed by the user chooses the output: ".isf"
        /// writes ISF, ".png" PNG, ".jpg" JPEG, and any other extension BMP.
        /// </summary>
        private void SaveAsPngButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "PNG(.png)|*.png";
            if (dlg.ShowDialog() == true)
            {
                var fileName = dlg.FileName;
                // Lowercasing lets ".PNG" or ".Jpg" match the cases below.
                var extension = System.IO.Path.GetExtension(fileName).ToLower();
                if (extension == ".isf")
                {
                    var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                    WPFInkCanvas.Strokes.Save(stream);
                    stream.Close();
                }
                else
                {
                    // targetをビットマップに変換
                    var targetSize = new System.Windows.Rect(0, 0, WPFInkCanvas.ActualWidth, WPFInkCanvas.ActualHeight);
                    // At 96 DPI one pixel equals one device-independent unit; the int casts drop
                    // fractional widths and heights.
                    var rtb = new RenderTargetBitmap((int)targetSize.Width, (int)targetSize.Height, 96, 96, PixelFormats.Default);
                    var dg = new DrawingVisual();
                    var dc = dg.RenderOpen();

                    // Painting the canvas background first keeps the image from being transparent
                    // where there is no ink; the null pen means no outline.
                    dc.DrawRectangle(WPFInkCanvas.Background, null, targetSize);
                    WPFInkCanvas.Strokes.Draw(dc);
                    dc.Close();
                    // Render comes after dc.Close because the drawing content is committed only
                    // when the context closes.
                    rtb.Render(dg);

                    // png等の出力フォーマットに変換
                    BitmapEncoder encoder = null;
                    switch (extension)
                    {
                        case ".png":
                            encoder = new PngBitmapEncoder();
                            break;
                        case ".jpg":
                            encoder = new JpegBitmapEncoder();
                            break;
                        default:
                            encoder = new BmpBitmapEncoder();
                            break;

                    }
                    // One frame is added from the rendered bitmap, and each encoder writes that
                    // single image.
                    encoder.Frames.Add(BitmapFrame.Create(rtb));

                    // ファイルに出力
                    var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                    encoder.Save(stream);
                    stream.Close();
                }
            }
            MyProgressBar.IsIndeterminate = false;
        }

        private void AnalyzeMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            var strokeCollection = WPFInkCanvas.Strokes;
            if (strokeCollection.Count > 0)
            {
                // The last stroke is treated as the marker; its first Bézier point and tip size
                // decide the paste position.
                var marker = strokeCollection[strokeCollection.Count - 1];

                StylusPointCollection stylusPointCollection = marker.GetBezierStylusPoints();

                double positionX = stylusPointCollection[0].X;
                double positionY = stylusPointCollection[0].Y;
                double width = marker.DrawingAttributes.Width;
                double height = marker.DrawingAttributes.Height;

                WPFInkCanvas.Select(strokeCollection);
                WPFInkCanvas.CopySelection();
                // The strokes are copied before they are cleared, so the paste replaces the canvas
                // content and does not duplicate it.
                WPFInkCanvas.Strokes.Clear();
                if (WPFInkCanvas.CanPaste())
                {
                    // The position is (width/2 - x, height/2 - y); for the marker at (10, 10) with
                    // size 20 this is (10 - 10, 10 - 10) = (0, 0).
                    WPFInkCanvas.Paste(new System.Windows.Point(width / 2 - positionX, height / 2 - positionY));
                }

                var movedMarker = WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1];
                // The text shows the marker's point and size after the move, for comparison with
                // MarkerTextBox.
                AnalyzeMarkerButtonTextBox.Text = movedMarker.GetBezierStylusPoints()[0].X.ToString() + " " + movedMarker.GetBezierStylusPoints()[0].Y.ToString() + " " + movedMarker.DrawingAttributes.Width.ToString() + " " + movedMarker.DrawingAttributes.Height.ToString() + " last stroke's information";
                var strokes = new StrokeCollection();
                strokes.Add(WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1]);
                WPFInkCanvas.Select(strokes);
            }
            MyProgressBar.IsIndeterminate = false;
        }

        /// <summary>
        /// Converts the container's strokes straight into WPF strokes, without the clipboard. Each
        /// InkPoint becomes a StylusPoint with the same X, Y and pressure, and color, size, tip,
        /// curve fitting and tip transform are copied across.
        /// </summary>
        private void ConvertStrokesButton_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            WPFInkCanvas.Strokes.Clear();
            // If the container is empty, the canvas stays cleared and the text box is not changed.
            if (_inkStrokeContainer.GetStrokes().Count > 0)
            {
                foreach (var stroke in _inkStrokeContainer.GetStrokes())
                {
                    var points = stroke.GetInkPoints();
                    var stylusPointCollection = new StylusPointCollection();
                    foreach (var point in points)
                    {
                        stylusPointCollection.Add(new StylusPoint(point.Position.X, point.Position.Y, point.Pressure));
                    }
                    var attributes = new DrawingAttributes();
                    attributes.Color = System.Windows.Media.Color.FromArgb(stroke.DrawingAttributes.Color.A, stroke.DrawingAttributes.Color.R, stroke.DrawingAttributes.Color.G, stroke.DrawingAttributes.Color.B);
                    attributes.Width = stroke.DrawingAttributes.Size.Width;
                    attributes.Height = stroke.DrawingAttributes.Size.Height;
                    // Only the Circle and Rectangle tips are mapped; any other tip keeps the WPF
                    // default StylusTip.
                    if (stroke.DrawingAttributes.PenTip == PenTipShape.Circle)
                    {
                        attributes.StylusTip = StylusTip.Ellipse;
                    }
                    else if (stroke.DrawingAttributes.PenTip == PenTipShape.Rectangle)
                    {
                        attributes.StylusTip = StylusTip.Rectangle;
                    }
                    attributes.FitToCurve = stroke.DrawingAttributes.FitToCurve;
                    // The WinRT Matrix3x2 maps field by field to the WPF Matrix, with M31 and M32
                    // becoming the translation offsets.
                    attributes.StylusTipTransform = new System.Windows.Media.Matrix(stroke.DrawingAttributes.PenTipTransform.M11, stroke.DrawingAttributes.PenTipTransform.M12, stroke.DrawingAttributes.PenTipTransform.M21, stroke.DrawingAttributes.PenTipTransform.M22, stroke.DrawingAttributes.PenTipTransform.M31, stroke.DrawingAttributes.PenTipTransform.M32);
                    WPFInkCanvas.Strokes.Add(new System.Windows.Ink.Stroke(stylusPointCollection, attributes));
                }
                var lastStroke = WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1];
                // This writes to the same text box as the paste handler, so the clipboard route
                // and the direct route can be compared.
                PasteFromClipboardTextBox.Text = lastStroke.GetBezierStylusPoints()[0].X.ToString() + " " + lastStroke.GetBezierStylusPoints()[0].Y.ToString() + " " + lastStroke.DrawingAttributes.Width.ToString() + " " + lastStroke.DrawingAttributes.Height.ToString() + " last stroke's information";
                var strokes = new StrokeCollection();
                strokes.Add(WPFInkCanvas.Strokes[WPFInkCanvas.Strokes.Count - 1]);
                WPFInkCanvas.Select(strokes);
            }
            MyProgressBar.IsIndeterminate = false;
        }

        private void CopyToClipboardFromWPFInkCanvas_Click(object sender, RoutedEventArgs e)
        {
            MyProgressBar.IsIndeterminate = true;
            var strokeCollection = WPFInkCanvas.Strokes;
            if (strokeCollection.Count > 0)
            {
                // Every canvas stroke is selected because CopySelection copies only the selection,
                // and the strokes stay selected afterwards.
                WPFInkCanvas.Select(strokeCollection);
                WPFInkCanvas.CopySelection();
            }
            MyProgressBar.IsIndeterminate = false;
        }
    }

}
