/*
 * Edits the sales scale settings (model, COM port and baud rate), which are read from DBOperations
 * on load and written back on save. A test button toggles a live session: it starts a
 * SerialScaleReader on the chosen port, tells ScaleWeightBridge the port is open, and polls the
 * bridge every 200 ms to show the weight. StopTest undoes all of this in reverse and is called
 * before save, before cancel and when the window closes, so the test port is released before
 * settings are stored. The combos are filled before the saved values are applied, because
 * selection is done by looking items up in those lists.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using MelsaFen.utils;
using MelsaFen.utils.Scale;

namespace MelsaFen.Component.SalesPages
{
    /// <summary>
    /// Terazi ayarları — WpfToolWindowTheme ile.
    /// </summary>
    public partial class WpfScaleSettingsWindow : Window
    {
        /// <summary>
        /// Listed as invariant strings in cmbBaud. A value not in this list falls back to 9600 when
        /// loading and when reading the selection.
        /// </summary>
        private static readonly int[] BaudRates = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        private readonly DBOperations _dbo = new DBOperations();
        private SerialScaleReader _testReader;
        private DispatcherTimer _liveTimer;
        /// <summary>
        /// True only after Start succeeded and the bridge was told the port opened, so StopTest
        /// sends the matching close notice exactly once.
        /// </summary>
        private bool _testing;

        public WpfScaleSettingsWindow()
        {
            InitializeComponent();
            WpfToolWindowTheme.Prepare(this, true);
            Loaded += (_, __) =>
            {
                WpfWindowPlacementHelper.FitToWorkArea(this, 0.94, 0.92);
                PopulateCombos();
                LoadSavedSelection();
            };
            Closed += (_, __) => StopTest();
        }

        private void PopulateCombos()
        {
            foreach (var kv in ScaleModelCatalog.All())
                cmbModel.Items.Add(new ModelItem { Model = kv.Key, Display = kv.Value });
            cmbModel.DisplayMemberPath = "Display";

            // The placeholder sits at index 0. SelectedPort and LoadSavedSelection rely on that
            // index meaning "no port".
            cmbPort.Items.Add("Port Seçiniz");
            // The port list is a snapshot taken when the window loads; ports plugged in later do
            // not appear until it is reopened.
            foreach (var p in SerialPort.GetPortNames())
                cmbPort.Items.Add(p);

            foreach (var b in BaudRates)
                cmbBaud.Items.Add(b.ToString(CultureInfo.InvariantCulture));
        }

        private void LoadSavedSelection()
        {
            var savedModel = _dbo.GetSalesScaleModel();
            int modelIdx = 0;
            for (int i = 0; i < cmbModel.Items.Count; i++)
            {
                // Compares the stored integer with the enum value. If nothing matches, the first
                // catalog entry stays selected.
                if ((int)((ModelItem)cmbModel.Items[i]).Model == savedModel) { modelIdx = i; break; }
            }
            cmbModel.SelectedIndex = modelIdx;

            var savedBaud = _dbo.GetSalesScaleBaud();
            var baudIdx = cmbBaud.Items.IndexOf(savedBaud.ToString(CultureInfo.InvariantCulture));
            // A stored rate outside the list, for example 14400, selects 9600 instead.
            cmbBaud.SelectedIndex = baudIdx >= 0 ? baudIdx : cmbBaud.Items.IndexOf("9600");

            var savedPort = _dbo.GetSalesScaleComPort();
            if (!string.IsNullOrWhiteSpace(savedPort))
            {
                var idx = cmbPort.Items.IndexOf(savedPort.Trim());
                // A saved port that is no longer present, such as an unplugged adapter, selects
                // the placeholder instead.
                cmbPort.SelectedIndex = idx >= 0 ? idx : 0;
            }
            else
                cmbPort.SelectedIndex = 0;
        }

        private ScaleModel SelectedModel
        {
            get
            {
                var item = cmbModel.SelectedItem as ModelItem;
                return item == null ? ScaleModel.Standart_Fenrira : item.Model;
            }
        }

        private int SelectedBaud
        {
            get
            {
                int b;
                // A missing selection or unparsable text gives 9600, the same default
                // LoadSavedSelection uses.
                if (!int.TryParse(cmbBaud.SelectedItem as string, out b) || b <= 0)
                    return 9600;
                return b;
            }
        }

        private string SelectedPort
        {
            get
            {
                // Covers both the placeholder (0) and no selection (-1), and gives "" so save
                // stores an empty port.
                if (cmbPort.SelectedIndex <= 0) return "";
                return cmbPort.SelectedItem as string ?? "";
            }
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // One button acts as start/stop; _testing decides which.
            if (_testing)
            {
                StopTest();
                btnTest.Content = "Testi Başlat";
                lblLiveReading.Text = "— Test durduruldu —";
                return;
            }

            var port = SelectedPort;
            if (string.IsNullOrWhiteSpace(port))
            {
                lblLiveReading.Text = "Önce COM portu seçiniz.";
                return;
            }

            try
            {
                // If Start throws, the catch's StopTest disposes this reader, and because _testing
                // is still false, no close notice goes to the bridge.
                _testReader = new SerialScaleReader();
                _testReader.Start(port, SelectedModel, SelectedBaud);
                // Only after the port opened successfully; the order keeps the bridge's
                // open/closed state in step with the real port.
                ScaleWeightBridge.NotifyPortOpened(port);
                _testing = true;
                btnTest.Content = "Testi Durdur";
                lblLiveReading.Text = "— Tartı bekleniyor —";

                _liveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
                _liveTimer.Tick += LiveTimer_Tick;
                _liveTimer.Start();
            }
            catch (Exception ex)
            {
                StopTest();
                btnTest.Content = "Testi Başlat";
                lblLiveReading.Text = "Port açılamadı: " + ex.Message;
            }
        }

        private void LiveTimer_Tick(object sender, EventArgs e)
        {
            decimal g;
            // Reads through ScaleWeightBridge, not the reader directly, with the same zero check
            // and tr-TR format as the gram dialog.
            if (ScaleWeightBridge.TryGetReadingGrams(out g) && g > 0)
                lblLiveReading.Text = string.Format(CultureInfo.GetCultureInfo("tr-TR"), "{0:0} g ({1:0.###} kg)", g, g / 1000m);
            else
                lblLiveReading.Text = "— Tartı bekleniyor —";
        }

        private void StopTest()
        {
            if (_liveTimer != null)
            {
                _liveTimer.Stop();
                _liveTimer.Tick -= LiveTimer_Tick;
                _liveTimer = null;
            }
            if (_testReader != null)
            {
                // Errors from stopping or disposing are swallowed so teardown always reaches the
                // null-outs and the bridge notice.
                try { _testReader.Stop(); _testReader.Dispose(); } catch { }
                _testReader = null;
            }
            if (_testing)
            {
                ScaleWeightBridge.NotifyPortClosed();
                _testing = false;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Stops the test first, so the test port is closed before the new settings are stored.
            StopTest();
            _dbo.SetSalesScaleModel((int)SelectedModel);
            _dbo.SetSalesScaleBaud(SelectedBaud);
            // Stores "" when the placeholder is selected, which LoadSavedSelection reads back as
            // no port.
            _dbo.SetSalesScaleComPort(SelectedPort);
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            StopTest();
            DialogResult = false;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            BtnCancel_Click(sender, e);
        }

        private sealed class ModelItem
        {
            public ScaleModel Model { get; set; }
            public string Display { get; set; }
            /// <summary>
            /// Returns Display as a fallback to DisplayMemberPath wherever the item is turned into
            /// text.
            /// </summary>
            public override string ToString() { return Display; }
        }
    }
}
