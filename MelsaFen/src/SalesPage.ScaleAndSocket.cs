/*
 * Handles the sales form's scale readings, its idle self-exit check and forwarding barcodes over
 * TCP. Scale weight arrives by two routes. A serial DataReceived handler parses a raw line and
 * hands display work to the UI thread. A SerialScaleReader is started when a port is chosen, and a
 * 200 ms timer polls its readings through ScaleWeightBridge. Picking a port always closes any
 * previous reader and timer first, then stores the chosen port through dbo; combo index 0 means no
 * scale. The settings dialog closes the port and then reselects the stored port so it reopens with
 * the new settings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Component.SalesPages;
using MelsaFen.utils;
using MelsaFen.utils.Scale;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        private void checkOneWeekControlAndClose()
        {
            // Returns early while any form is active, a barcode is being typed, the grid has rows
            // or any cart holds items, so the process never exits in the middle of a sale.
            if (Form.ActiveForm != null || barcodeTextBox.Text != "" || salesGrid.Rows.Count > 0 || (cart.Where(x => x.cartList.Count > 0).Count() != 0))
                return;
            // Process uptime decides the exit: more than seven days of running and a true
            // CheckUpdate result end the application.
            TimeSpan timeSpan = DateTime.Now.Subtract(Process.GetCurrentProcess().StartTime);
            if (timeSpan.TotalDays > 7.0 && new Update().CheckUpdate())
                Environment.Exit(0);
        }

        private void SalesPage_Deactivate(object sender, EventArgs e)
        {
        }

        private void notificationPcitureBox_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on the serial port's thread. An IO or invalid-operation error, such as a closed
        /// port, leaves Gelen empty, which later parses to zero.
        /// </summary>
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;
            try
            {
                this.Gelen = serialPort.ReadLine();
            }
            catch (System.IO.IOException)
            {
                this.Gelen = "";
            }
            catch (InvalidOperationException)
            {
                this.Gelen = "";
            }
            try
            {
                // BeginInvoke queues DisplayText on the UI thread because WinForms controls must
                // not be touched from the serial thread.
                BeginInvoke(new EventHandler(this.DisplayText));
            }
            catch (FormatException)
            {

            }
            catch (InvalidOperationException)
            {

            }
            catch (IndexOutOfRangeException)
            {

            }
        }

        private void DisplayText(object sender, EventArgs e)
        {
            // The parsed value is taken as grams: 1250 becomes "1.250 KG", and the raw grams go to
            // the bridge.
            decimal num;
            parseFromString(Gelen, out num);
            string wStr = (num / 1000m).ToString("0.000") + " KG";
            txtAgirlik.Text = wStr;
            utils.ScaleWeightBridge.UpdateReadingGrams(num);
            if (_wpfView != null)
            {
                _wpfView.WeightText = wStr;
            }
        }

        private void parseFromString(string str, out decimal sbkontrol)
        {
            // Splitting on S, space, k and g leaves empty pieces around the digits. For "S 1250kg"
            // the pieces are "", "", "1250", "", "", and joining the first four gives "1250".
            // Fewer than four pieces or unparsable text yields 0.
            string[] temp = str.Split(new char[] { 'S', ' ', 'k', 'g' });
            if (temp.Length >= 4 && decimal.TryParse((temp[0] + temp[1] + temp[2] + temp[3]), out sbkontrol))
                return;
            sbkontrol = 0;
        }

        private void CloseScaleSerialPort()
        {
            // The timer is stopped before the reader so no tick polls a disposed reader. Errors
            // are swallowed so teardown always reaches the reset below, and nulling the fields
            // makes repeated calls harmless.
            if (_scaleUiTimer != null)
            {
                try
                {
                    _scaleUiTimer.Stop();
                    _scaleUiTimer.Tick -= ScaleUiTimer_Tick;
                    _scaleUiTimer.Dispose();
                }
                catch
                {
                }
                _scaleUiTimer = null;
            }

            if (_scaleReader != null)
            {
                try
                {
                    _scaleReader.Stop();
                    _scaleReader.Dispose();
                }
                catch
                {
                }
                _scaleReader = null;
            }

            utils.ScaleWeightBridge.NotifyPortClosed();
            if (_wpfView != null)
            {
                _wpfView.WeightText = "0.00";
            }
            txtAgirlik.Text = "0.00";
        }

        private void OpenScaleSettingsDialog()
        {
            // The port stays closed while the settings dialog is shown.
            CloseScaleSerialPort();

            try
            {
                var dlg = new MelsaFen.Component.SalesPages.WpfScaleSettingsWindow();
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Terazi ayar dialog hatası: " + ex.Message);
            }

            // A stored port that is blank or not in the list falls back to index 0, meaning no
            // scale.
            string dbPort = this.dbo.GetSalesScaleComPort();
            int selectIndex = 0;
            if (!string.IsNullOrWhiteSpace(dbPort))
            {
                int i = this.cmbTeraziPortu.Items.IndexOf(dbPort.Trim());
                selectIndex = (i >= 0 ? i : 0);
            }

            // Assigning the current index raises no SelectedIndexChanged, so the handler is called
            // directly to reopen with the possibly changed model and baud.
            if (this.cmbTeraziPortu.SelectedIndex == selectIndex)
                this.cmbTeraziPortu_SelectedIndexChanged(null, null);
            else
                this.cmbTeraziPortu.SelectedIndex = selectIndex;
        }

        private void cmbTeraziPortu_SelectedIndexChanged(object sender, EventArgs e)
        {
            CloseScaleSerialPort();

            // Index 0, or -1 when nothing is selected, clears the stored port and leaves the scale
            // closed.
            if (this.cmbTeraziPortu.SelectedIndex <= 0)
            {
                this.dbo.SetSalesScaleComPort(string.Empty);
                return;
            }

            string selectedPort = this.cmbTeraziPortu.Text;
            try
            {
                ScaleModel model = (ScaleModel)this.dbo.GetSalesScaleModel();
                int baud = this.dbo.GetSalesScaleBaud();
                _scaleReader = new SerialScaleReader();
                _scaleReader.Start(selectedPort, model, baud);

                utils.ScaleWeightBridge.NotifyPortOpened(selectedPort);
                // The port is saved only after Start succeeded.
                this.dbo.SetSalesScaleComPort(selectedPort);

                _scaleUiTimer = new Timer();
                _scaleUiTimer.Interval = 200;
                _scaleUiTimer.Tick += ScaleUiTimer_Tick;
                _scaleUiTimer.Start();
            }
            catch (Exception ex)
            {
                // On failure any partly created reader or timer is torn down and the stored port
                // keeps its previous value.
                this.CloseScaleSerialPort();
                System.Console.WriteLine("An error occurred: " + ex.Message);
            }
        }

        private void ScaleUiTimer_Tick(object sender, EventArgs e)
        {
            if (!utils.ScaleWeightBridge.IsScaleOpen)
                return;

            decimal grams;
            string wStr;
            // A missing or non-positive reading shows as zero. The text is written only when it
            // changes, to avoid needless redraws.
            if (utils.ScaleWeightBridge.TryGetReadingGrams(out grams) && grams > 0m)
                wStr = (grams / 1000m).ToString("0.000") + " KG";
            else
                wStr = "0.000 KG";

            if (txtAgirlik.Text != wStr)
                txtAgirlik.Text = wStr;
            if (_wpfView != null && _wpfView.WeightText != wStr)
                _wpfView.WeightText = wStr;
        }

        private void sendToSocketOctopus(string barcode)
        {
            try
            {
                // Each barcode opens a new connection, sends its bytes in the system default
                // encoding and closes. Failures are logged, not rethrown.
                TcpClient client = new TcpClient(IpNumber, Port);
                NetworkStream stream = client.GetStream();
                if (stream.CanWrite)
                {
                    byte[] sendbytes = Encoding.Default.GetBytes(barcode);
                    stream.Write(sendbytes, 0, sendbytes.Length);
                    stream.Close();
                    client.Close();
                }
                else
                {
                    client.Close();     //bir sıkıntı olduğunda client nesnesini kapat
                }
            }
            catch (Exception e)
            {
                Logger.Error(":Socket Octopus Error", e.Message);
            }
        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {
            // The new address and port apply only when the dialog returns true; the port text is
            // parsed with invariant culture.
            if (WpfOctopusSocketSettingWindow.ShowDialogFromWinForms(this) != true) return;
            this.IpNumber = WpfOctopusSocketSettingWindow.IpNumber;
            this.Port = Convert.ToInt32(WpfOctopusSocketSettingWindow.Port, CultureInfo.InvariantCulture);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
