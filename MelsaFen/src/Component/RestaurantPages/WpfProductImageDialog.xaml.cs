/*
 * Lets the user attach a picture to a product, identified by its barcode, cropped to the
 * product-card aspect ratio. On load the stored image, if any, is shown. Otherwise the user picks
 * a file. RecomputeLayout fits the bitmap into the CropHost canvas and sizes a crop frame from the
 * zoom slider. The mouse handlers move that frame, and the wheel changes the slider.
 * ComputeCropRect maps the frame back to source pixels, and both the live card preview and
 * SaveCroppedToTemp use it. On Save, the remove flag and the picked path decide whether
 * ProductImageStore drops the barcode, receives a new crop, or is left untouched.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using MelsaFen.Business;
using MelsaFen.utils;
using MelsaFen.utils.Restaurant;

namespace MelsaFen.Component.RestaurantPages
{
    /// <summary>
    /// POS'taki ürün kartlarında görünecek resmi atamak için kullanıcıya
    /// sunulan bir WPF dialog. Kullanıcı bir bilgisayar dosyası seçer;
    /// dialog seçilen resmi ürün-kartı oranında bir kesim alanıyla
    /// gösterir, kullanıcı sürükle/zoom ile resmin hangi bölümünün
    /// kullanılacağını belirleyebilir, ardından kaydedilince sadece
    /// o bölüm `ProductImageStore`'a yazılır.
    /// </summary>
    public partial class WpfProductImageDialog : Window
    {
        /// <summary>
        /// Ürün-kartı oranı (~1.354). Aynı oranı dialog'daki "kesim
        /// alanı" için kullanıyoruz — kullanıcı kesimi ne olarak görüyorsa
        /// POS'ta o şekilde görünür.
        /// </summary>
        private const double CARD_ASPECT = 1.353846153846154;

        // -----------------------------------------------------------
        // State
        // -----------------------------------------------------------
        private readonly string _barcode;
        private readonly string _productName;
        /// <summary>
        /// Set only by btnPick_Click and cleared by btnRemove_Click. Save checks it only to decide
        /// whether a removal still stands.
        /// </summary>
        private string _pickedSourcePath;       // bilgisayardan seçilen path
        /// <summary>
        /// Read once at load. Afterwards it only decides whether the remove button stays visible
        /// after a new file is picked.
        /// </summary>
        private string _currentSavedPath;       // mevcut ürünün resmi (varsa)
        /// <summary>
        /// Together with a null _pickedSourcePath, this makes Save remove the store entry instead
        /// of writing a crop.
        /// </summary>
        private bool _removedDuringSession;     // bu oturumda resim silindi mi
        /// <summary>
        /// Null means no image is shown. Layout, drag, wheel, reset and preview all return early on
        /// null, and Save writes nothing.
        /// </summary>
        private BitmapImage _sourceBitmap;      // kaynak BitmapImage (kaynak piksel boyutu)

        // ---- Drag state ----
        private bool _dragging;
        /// <summary>
        /// The mouse point and frame position are captured at mouse-down. Each move is measured
        /// from this start, not from the previous move, so clamping at an edge does not pile up
        /// drift.
        /// </summary>
        private Point _dragStartMouse;
        private double _dragStartFrameX;
        private double _dragStartFrameY;

        // ---- Koordinat / ölçülmüş değerler ----
        private double _dispOffX;     // kaynağın canvas üzerindeki X offset'i (px)
        private double _dispOffY;     // kaynağın canvas üzerindeki Y offset'i (px)
        private double _dispW;        // canvas üzerindeki kaynak genişlik (px)
        private double _dispH;        // canvas üzerindeki kaynak yükseklik (px)

        /// <summary>
        /// True only after Save has removed an entry or written a new crop. Cancel, and Save with
        /// no image shown, leave it false.
        /// </summary>
        public bool Changed { get; private set; }

        public WpfProductImageDialog(string barcode, string productName)
        {
            InitializeComponent();
            _barcode = barcode ?? "";
            _productName = productName ?? "";
            lblTitle.Text = "🖼  Ürün Resmi · " + _productName;
            lblSubtitle.Text = "Barkod: " + _barcode;
            lblCardName.Text = _productName;

            // The store lookup waits until the window is loaded. If CropHost is still unmeasured
            // then, RecomputeLayout returns early and CropHost_SizeChanged does the layout once
            // the canvas has a size.
            Loaded += (s, e) => LoadExistingImage();
        }

        #region Yükleme / state

        private void LoadExistingImage()
        {
            // A null or empty result and a path to a missing file are treated alike: the no-image
            // state is shown and removal is hidden.
            _currentSavedPath = ProductImageStore.Get(_barcode);
            if (!string.IsNullOrEmpty(_currentSavedPath) && File.Exists(_currentSavedPath))
            {
                LoadBitmap(_currentSavedPath);
                btnRemove.Visibility = Visibility.Visible;
            }
            else
            {
                ShowNoImage();
                btnRemove.Visibility = Visibility.Collapsed;
            }
        }

        private void LoadBitmap(string path)
        {
            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the source file is not held
                // open while the dialog shows it.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bmp.UriSource = new Uri(path, UriKind.Absolute);
                bmp.EndInit();
                bmp.Freeze(); // UI thread dışına taşılabilsin
                _sourceBitmap = bmp;

                imgPreview.Source = bmp;
                lblNoImage.Visibility = Visibility.Collapsed;
                CropHost.Visibility = Visibility.Visible;

                // İlk yüklemede zoom'u varsayılan değere getir + frame ortala
                if (Math.Abs(sliderZoom.Value - 80.0) > 0.01)
                {
                    sliderZoom.Value = 80.0; // ValueChanged tetiklenince yeniden hesaplanır
                }
                else
                {
                    RecomputeLayout(centerFrame: true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WpfProductImageDialog.LoadBitmap", ex.Message);
                ShowNoImage();
            }
        }

        /// <summary>
        /// Clearing _sourceBitmap turns every image-dependent handler into a no-op and makes Save
        /// skip the crop branch.
        /// </summary>
        private void ShowNoImage()
        {
            _sourceBitmap = null;
            imgPreview.Source = null;
            imgPreviewCard.Source = null;
            CropHost.Visibility = Visibility.Collapsed;
            lblNoImage.Visibility = Visibility.Visible;
        }

        #endregion

        #region Layout / koordinat hesabı

        /// <summary>
        /// Runs on the first real layout and on every resize. The frame is re-centred because its
        /// old canvas position no longer matches the new display scale.
        /// </summary>
        private void CropHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecomputeLayout(centerFrame: true);
        }

        /// <summary>
        /// A zoom change keeps the frame where it is. RecomputeLayout then clamps it so the resized
        /// frame stays inside the image.
        /// </summary>
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            RecomputeLayout(centerFrame: false);
        }

        /// <summary>
        /// Kaynak resmi canvas'a sığacak şekilde ortalar. Frame'in
        /// boyutu slider'dan okunur, kaynak resmin gösterim boyutu ise
        /// "Uniform" yöntemiyle canvas ortasına konur.
        /// </summary>
        private void RecomputeLayout(bool centerFrame)
        {
            if (_sourceBitmap == null) return;

            double cw = CropHost.ActualWidth;
            double ch = CropHost.ActualHeight;
            // Skips layout while the canvas has no real size yet. A later SizeChanged triggers it
            // again.
            if (cw <= 4 || ch <= 4) return; // henüz render edilmemiş

            double srcW = _sourceBitmap.PixelWidth;
            double srcH = _sourceBitmap.PixelHeight;
            if (srcW <= 0 || srcH <= 0) return;

            // Kaynak → canvas uniform fit
            double scale = Math.Min(cw / srcW, ch / srcH);
            _dispW = srcW * scale;
            _dispH = srcH * scale;
            _dispOffX = (cw - _dispW) / 2.0;
            _dispOffY = (ch - _dispH) / 2.0;

            // Image'ı yerleştir
            Canvas.SetLeft(imgPreview, _dispOffX);
            Canvas.SetTop(imgPreview, _dispOffY);
            imgPreview.Width = _dispW;
            imgPreview.Height = _dispH;

            // Frame boyutu zoom yüzdesi × gösterilen resim boyutu, oranı koru
            double zoomPct = Math.Max(20, Math.Min(100, sliderZoom.Value)) / 100.0;
            double maxW = _dispW;
            // Height times the aspect ratio is the frame width whose height would exactly equal
            // the displayed height. In the example, 200 × 1.3538 ≈ 270.8 < 400, so width 270.8 is
            // the limit. At 80 percent the frame is 216.6×160.
            double maxH = _dispH * CARD_ASPECT; // genişliğe göre normalize et
            double fitByW = Math.Min(maxW, maxH) * zoomPct;
            double frameW = fitByW;
            double frameH = frameW / CARD_ASPECT;

            // Frame konumu: mevcut X/Y'yi koru; centerFrame = true ise ortala
            double fx = Canvas.GetLeft(cropFrame);
            double fy = Canvas.GetTop(cropFrame);
            if (double.IsNaN(fx) || centerFrame) fx = _dispOffX + (_dispW - frameW) / 2.0;
            if (double.IsNaN(fy) || centerFrame) fy = _dispOffY + (_dispH - frameH) / 2.0;

            // Sınırla (kaynak dışı kalmasın)
            double minX = _dispOffX;
            double minY = _dispOffY;
            double maxX = _dispOffX + _dispW - frameW;
            double maxY = _dispOffY + _dispH - frameH;
            // If the frame were ever larger than the image, the allowed range collapses to a
            // single value and the frame is pinned to the image's top-left corner.
            if (maxX < minX) maxX = minX;
            if (maxY < minY) maxY = minY;
            fx = Math.Max(minX, Math.Min(maxX, fx));
            fy = Math.Max(minY, Math.Min(maxY, fy));

            Canvas.SetLeft(cropFrame, fx);
            Canvas.SetTop(cropFrame, fy);
            cropFrame.Width = frameW;
            cropFrame.Height = frameH;

            UpdateDimmers(fx, fy, frameW, frameH, cw, ch);
            UpdateCardPreview();
        }

        /// <summary>
        /// Four rectangles cover the canvas outside the frame. Top and bottom span the full width,
        /// while left and right only span the frame's height, so the strips never overlap.
        /// </summary>
        private void UpdateDimmers(double fx, double fy, double fw, double fh, double cw, double ch)
        {
            // Üst
            PositionRect(dimTop, 0, 0, cw, Math.Max(0, fy));
            // Alt
            PositionRect(dimBottom, 0, fy + fh, cw, Math.Max(0, ch - (fy + fh)));
            // Sol
            PositionRect(dimLeft, 0, fy, Math.Max(0, fx), fh);
            // Sağ
            PositionRect(dimRight, fx + fw, fy, Math.Max(0, cw - (fx + fw)), fh);
        }

        /// <summary>
        /// Widths and heights are clamped to zero because WPF rejects negative sizes, which can
        /// happen when the frame sits against a canvas edge.
        /// </summary>
        private static void PositionRect(System.Windows.Shapes.Rectangle r, double x, double y, double w, double h)
        {
            Canvas.SetLeft(r, x);
            Canvas.SetTop(r, y);
            r.Width = Math.Max(0, w);
            r.Height = Math.Max(0, h);
        }

        #endregion

        #region Sürükle / zoom / cropping

        /// <summary>
        /// A drag starts only when the press lands inside the frame. Capturing the mouse keeps move
        /// and up events coming even if the pointer leaves the canvas.
        /// </summary>
        private void CropHost_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_sourceBitmap == null) return;
            Point p = e.GetPosition(CropHost);
            double fx = Canvas.GetLeft(cropFrame);
            double fy = Canvas.GetTop(cropFrame);
            double fw = cropFrame.Width;
            double fh = cropFrame.Height;
            if (p.X < fx || p.X > fx + fw || p.Y < fy || p.Y > fy + fh) return;

            _dragging = true;
            _dragStartMouse = p;
            _dragStartFrameX = fx;
            _dragStartFrameY = fy;
            CropHost.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Only the frame position changes while dragging, not its size. It is clamped to the
        /// displayed image with the same bounds RecomputeLayout uses.
        /// </summary>
        private void CropHost_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging || _sourceBitmap == null) return;
            Point p = e.GetPosition(CropHost);
            double dx = p.X - _dragStartMouse.X;
            double dy = p.Y - _dragStartMouse.Y;

            double fw = cropFrame.Width;
            double fh = cropFrame.Height;
            double fx = _dragStartFrameX + dx;
            double fy = _dragStartFrameY + dy;

            double minX = _dispOffX;
            double minY = _dispOffY;
            double maxX = _dispOffX + _dispW - fw;
            double maxY = _dispOffY + _dispH - fh;
            if (maxX < minX) maxX = minX;
            if (maxY < minY) maxY = minY;
            fx = Math.Max(minX, Math.Min(maxX, fx));
            fy = Math.Max(minY, Math.Min(maxY, fy));

            Canvas.SetLeft(cropFrame, fx);
            Canvas.SetTop(cropFrame, fy);
            UpdateDimmers(fx, fy, fw, fh, CropHost.ActualWidth, CropHost.ActualHeight);
            UpdateCardPreview();
        }

        /// <summary>
        /// Ends the drag and releases the capture taken at mouse-down. A release with no drag in
        /// progress is ignored.
        /// </summary>
        private void CropHost_MouseUp(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;
                CropHost.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Each wheel event moves the slider by a fixed 4, whatever the size of the delta. The
        /// value is clamped to the slider's own limits, and ValueChanged then redoes the layout.
        /// </summary>
        private void CropHost_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (_sourceBitmap == null) return;
            double step = e.Delta > 0 ? 4 : -4;
            double next = Math.Max(sliderZoom.Minimum, Math.Min(sliderZoom.Maximum, sliderZoom.Value + step));
            sliderZoom.Value = next;
            e.Handled = true;
        }

        /// <summary>
        /// The cropped preview is rebuilt on every layout and drag step. It uses the same
        /// ComputeCropRect as Save, so the card shows exactly the pixels that will be written.
        /// </summary>
        private void UpdateCardPreview()
        {
            if (_sourceBitmap == null)
            {
                imgPreviewCard.Source = null;
                return;
            }

            try
            {
                Int32Rect rect = ComputeCropRect();
                // ComputeCropRect returns Int32Rect.Empty, which has zero width, when no layout
                // exists yet. Such a rect and a 1-pixel-wide crop both clear the card preview.
                if (rect.Width <= 1 || rect.Height <= 1)
                {
                    imgPreviewCard.Source = null;
                    return;
                }

                CroppedBitmap cropped = new CroppedBitmap(_sourceBitmap, rect);
                cropped.Freeze();
                imgPreviewCard.Source = cropped;
            }
            catch (Exception ex)
            {
                Logger.Error("WpfProductImageDialog.UpdateCardPreview", ex.Message);
            }
        }

        /// <summary>
        /// Şu anki frame koordinatları → kaynak bitmap pixel rect.
        /// Önizleme ve kaydetme sırasında 'CroppedBitmap' ile işlemek için.
        /// </summary>
        private Int32Rect ComputeCropRect()
        {
            // Canvas coordinates are divided by the display scale to get source pixels. One scale
            // serves both axes because the fit is uniform. In the example, (91.7, 70, 216.6, 160)
            // at scale 0.4 becomes a rect of about (229, 50, 542, 400).
            if (_sourceBitmap == null || _dispW <= 0 || _dispH <= 0)
                return Int32Rect.Empty;
            double fx = Canvas.GetLeft(cropFrame);
            double fy = Canvas.GetTop(cropFrame);
            double fw = cropFrame.Width;
            double fh = cropFrame.Height;
            double scale = _dispW / _sourceBitmap.PixelWidth;
            if (scale <= 0) return Int32Rect.Empty;
            double cropX = (fx - _dispOffX) / scale;
            double cropY = (fy - _dispOffY) / scale;
            double cropW = fw / scale;
            double cropH = fh / scale;

            int srcW = _sourceBitmap.PixelWidth;
            int srcH = _sourceBitmap.PixelHeight;
            // Each value is rounded and then clamped: the origin lies inside the bitmap, and the
            // width and height are at least 1 and end at the bitmap edge. This keeps CroppedBitmap
            // from receiving a rect outside the source.
            int px = Math.Max(0, Math.Min(srcW - 1, (int)Math.Round(cropX)));
            int py = Math.Max(0, Math.Min(srcH - 1, (int)Math.Round(cropY)));
            int pw = Math.Max(1, Math.Min(srcW - px, (int)Math.Round(cropW)));
            int ph = Math.Max(1, Math.Min(srcH - py, (int)Math.Round(cropH)));
            return new Int32Rect(px, py, pw, ph);
        }

        #endregion

        #region Buton tıklamaları

        /// <summary>
        /// If the slider really changes, its handler lays out first. The explicit call afterwards
        /// then centres the frame in either case.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (_sourceBitmap == null) return;
            sliderZoom.Value = 80;
            RecomputeLayout(centerFrame: true);
        }

        /// <summary>
        /// Cancelling the file dialog leaves all state unchanged. A successful pick overrides any
        /// earlier removal in this session.
        /// </summary>
        private void btnPick_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Ürün resmi seç",
                Filter = "Resim dosyaları|*.png;*.jpg;*.jpeg;*.webp;*.gif;*.bmp|Tüm dosyalar|*.*",
                CheckFileExists = true,
                Multiselect = false
            };

            bool? ok = dlg.ShowDialog(this);
            if (ok != true) return;

            _pickedSourcePath = dlg.FileName;
            _removedDuringSession = false; // yeni resim, kaldırma kararı iptal
            LoadBitmap(_pickedSourcePath);
            // Visibility follows whether a stored image existed when the dialog opened, not the
            // newly picked file.
            btnRemove.Visibility = string.IsNullOrEmpty(_currentSavedPath)
                ? Visibility.Collapsed
                : Visibility.Visible;
            btnSave.IsEnabled = true;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult confirm = ThemedMessageBox.Show(
                "Bu ürünün resmi silinecek. Devam edilsin mi?",
                "Resmi Kaldır",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            // Hiçbir dosya cache'ten silinmedi — sadece ürünü dictionary'den
            // çıkaracağız (Kaydet'te). Bu, kullanıcı vazgeçerse mevcut resmin
            // dokunulmamış olmasını sağlar.
            _pickedSourcePath = null;
            _removedDuringSession = true;
            ShowNoImage();
            btnRemove.Visibility = Visibility.Collapsed;
            btnSave.IsEnabled = true;
        }

        /// <summary>
        /// The removal branch applies only when the user removed the image and picked nothing
        /// afterwards. Otherwise any shown bitmap is cropped and stored; if no bitmap is shown, the
        /// store is untouched. Note that the shown bitmap may be either a newly picked file or the
        /// existing stored image loaded at open.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_removedDuringSession && string.IsNullOrEmpty(_pickedSourcePath))
                {
                    int removed = ProductImageStore.Remove(_barcode);
                    Logger.Info("WpfProductImageDialog.Save", string.Format("removed={0} barcode={1}", removed, _barcode));
                    Changed = true;
                    DialogResult = true;
                    Close();
                    return;
                }

                // Yeni resim seçildi → kaydetmeden önce kırp
                if (_sourceBitmap != null)
                {
                    string cropped;
                    // On a cropping or store failure the error is shown and the dialog stays open,
                    // so the user can try again.
                    if (!SaveCroppedToTemp(out cropped))
                    {
                        ThemedMessageBox.Show(
                            "Resim kırpılırken bir hata oluştu.",
                            "Hata",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    string saved;
                    if (!ProductImageStore.Set(_barcode, cropped, out saved))
                    {
                        ThemedMessageBox.Show(
                            "Resim kaydedilemedi. Lütfen başka bir dosya deneyin.",
                            "Hata",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        return;
                    }
                    // The temporary crop is deleted only after the store call succeeds, and any
                    // error while deleting it is ignored.
                    try { if (File.Exists(cropped)) File.Delete(cropped); } catch { }
                    Logger.Info("WpfProductImageDialog.Save", "cropped+saved=" + saved + " barcode=" + _barcode);
                    Changed = true;
                }

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error("WpfProductImageDialog.Save", ex.Message);
                ThemedMessageBox.Show(
                    "Beklenmedik hata: " + ex.Message,
                    "Hata",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mevcut kaynak bitmap ve frame konumundan yeni bir geçici
        /// dosya üretir. Sadece 'kırpılmış kısmı' içerir — kullanıcı
        /// dialog'ta ne gördüyse aynısı POS'ta görünür.
        /// </summary>
        private bool SaveCroppedToTemp(out string outPath)
        {
            outPath = null;
            if (_sourceBitmap == null) return false;

            try
            {
                Int32Rect crop = ComputeCropRect();
                // A crop of 1 pixel or less in either dimension is treated as a failure rather
                // than written.
                if (crop.Width <= 1 || crop.Height <= 1) return false;

                CroppedBitmap cropped = new CroppedBitmap(_sourceBitmap, crop);

                // 600px'ten dar kesimler 600px genişliğe büyütülür;
                // daha geniş olanlar olduğu gibi kalır.
                double scale = 600.0 / cropped.PixelWidth;
                // Traced: a 542-pixel-wide crop gets scale 600/542 ≈ 1.107 and becomes about
                // 600×443. A 1200-pixel crop would get 0.5, which is raised to 1, so it is kept at
                // its original size.
                if (scale < 1.0) scale = 1.0; // küçültme yok sadece
                ScaleTransform st = new ScaleTransform(scale, scale);
                TransformedBitmap tb = new TransformedBitmap(cropped, st);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 92;
                encoder.Frames.Add(BitmapFrame.Create(tb));

                // The name combines a fixed prefix with the first 12 hex digits of a new GUID,
                // placed in the user's temp folder. FileMode.Create overwrites any file that
                // already has that name.
                string temp = Path.Combine(Path.GetTempPath(),
                    "tbm_crop_" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".jpg");
                using (FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(fs);
                }
                outPath = temp;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("WpfProductImageDialog.SaveCroppedToTemp", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Nothing is written on cancel. A pending removal or a newly picked file from this session
        /// is simply discarded, and Changed stays false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion
    }
}
