using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelsaFen.DesktopClient;
using MelsaFen.utils;
using MelsaFen.utils.Register;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// İlk kurulum kayıt formu (RegisterPage içinde barındırılır). Alan değerlerini RegisterPage okur;
    /// doğrulama sonucunu <see cref="ShowFieldProblems"/> ile geri verir. Kaydet'te telefonlar SMS koduyla
    /// doğrulanır (servis yoksa atlanır).
    /// </summary>
    public partial class WpfRegisterView : UserControl
    {
        public event EventHandler FieldChangedEvent;
        public event EventHandler CancelClicked;
        public event EventHandler SaveClicked;
        public event EventHandler EkKullaniciPairSucceeded;
        public event EventHandler EkHqSetupFinished;

        private string _contractHtml;
        private string _contractTempPath;
        private string _verifiedOwnerPhone;
        private string _verifiedInstallerPhone;

        public WpfRegisterView()
        {
            InitializeComponent();
            WpfToolWindowTheme.ApplyRegisterFormLightPalette(this);
            foreach (var province in TurkishAddressData.Provinces)
                cmbProvince.Items.Add(province);
            // The contract is drawn on Loaded. SetContractText before load only stores the text
            // and relies on this handler.
            Loaded += (s, e) => ShowContract();
        }

        /// <summary>"MARKET", "RESTAURANT" ya da seçim yoksa null.</summary>
        public string SelectedAppMode =>
            rbMarket.IsChecked == true ? "MARKET" : rbRestaurant.IsChecked == true ? "RESTAURANT" : null;

        public string SelectedProvinceName => SelectedName(cmbProvince);
        public string SelectedDistrictName => SelectedName(cmbDistrict);
        public string SelectedNeighbourhoodName => SelectedName(cmbNeighbourhood);

        public bool IsContractChecked => chkContract.IsChecked == true;

        /// <summary>Listeden seçilen öğenin adı, yoksa elle yazılan metin.</summary>
        private static string SelectedName(ComboBox combo)
        {
            // A selected item wins over typed text. A null Text becomes an empty string.
            return combo.SelectedItem != null ? combo.SelectedItem.ToString() : (combo.Text ?? "").Trim();
        }

        public string GetActualText(TextBox textBox)
        {
            return (textBox?.Text ?? "").Trim();
        }

        public void SetContractText(string html)
        {
            _contractHtml = html;
            if (IsLoaded)
                ShowContract();
        }

        private void ShowContract()
        {
            // Nothing is shown while the text is empty or the panel is collapsed, so
            // HideContractPanel also stops later calls.
            if (string.IsNullOrEmpty(_contractHtml) || ContractPanel.Visibility != Visibility.Visible)
                return;
            try
            {
                // The previous temp path is passed in, and the returned path is kept for the next
                // call.
                _contractTempPath = WpfHtmlDocumentTheming.NavigateBrowserToPreparedHtml(browserContract,
                    WpfHtmlDocumentTheming.PrepareThemedHtml(_contractHtml), _contractTempPath);
            }
            catch
            {
                // Tarayıcı bileşeni yoksa sözleşme metni gösterilemez; onay kutusu yine çalışır.
            }
        }

        public void HideContractPanel()
        {
            ContractPanel.Visibility = Visibility.Collapsed;
        }

        public void NotifyFieldsChanged()
        {
            FieldChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void Field_Changed(object sender, RoutedEventArgs e)
        {
            NotifyFieldsChanged();
        }

        /// <summary>
        /// Zorunlu alan sorunlarını gösterir. Sözleşme onayı yalnız sorun yokken açılır; Kaydet, sözleşme
        /// onaylandığında (sözleşme gizliyse hemen) etkinleşir.
        /// </summary>
        public void ShowFieldProblems(IList<string> problems)
        {
            bool ok = problems == null || problems.Count == 0;
            // With three problems the line shows the first one followed by "  (+2)". An empty or
            // null list clears it.
            txtProblems.Text = ok ? "" : problems[0] + (problems.Count > 1 ? "  (+" + (problems.Count - 1) + ")" : "");
            chkContract.IsEnabled = ok;
            // A tick given while the fields were valid is removed, so the contract must be
            // accepted again after every new problem.
            if (!ok)
                chkContract.IsChecked = false;
            // With the contract panel hidden, Save depends only on the problem list.
            btnSave.IsEnabled = ok && (IsContractChecked || ContractPanel.Visibility != Visibility.Visible);
        }

        /// <summary>Lisans reddinde düzeltilmesi istenen alanları kırmızı çerçeveyle işaretler.</summary>
        public void MarkRejectedFields(LicenseRejection.RejectionInfo info)
        {
            // Keys are matched case-insensitively. The street and door boxes appear under more
            // than one key, so either key marks them.
            var map = new Dictionary<string, Control[]>(StringComparer.OrdinalIgnoreCase)
            {
                { LicenseRejection.FieldKeys.CompanyName, new Control[] { txtCompanyName } },
                { LicenseRejection.FieldKeys.CompanyType, new Control[] { cmbType } },
                { LicenseRejection.FieldKeys.Address, new Control[] { txtStreet, txtNo } },
                { LicenseRejection.FieldKeys.Province, new Control[] { cmbProvince } },
                { LicenseRejection.FieldKeys.District, new Control[] { cmbDistrict } },
                { LicenseRejection.FieldKeys.Neighbourhood, new Control[] { cmbNeighbourhood } },
                { LicenseRejection.FieldKeys.Street, new Control[] { txtStreet } },
                { LicenseRejection.FieldKeys.DoorNo, new Control[] { txtNo } },
                { LicenseRejection.FieldKeys.ContactName, new Control[] { txtName, txtSurname } },
                { LicenseRejection.FieldKeys.Phone, new Control[] { txtPhone } },
                { LicenseRejection.FieldKeys.InstallerPhone, new Control[] { txtInstallerPhone } },
                { LicenseRejection.FieldKeys.Installer, new Control[] { txtInstaller } },
                { LicenseRejection.FieldKeys.Email, new Control[] { txtEmail } },
                { LicenseRejection.FieldKeys.TaxNo, new Control[] { txtTaxNo } },
                { LicenseRejection.FieldKeys.TapdkCigarette, new Control[] { txtCigaretteTapdk } },
                { LicenseRejection.FieldKeys.TapdkAlcohol, new Control[] { txtAlcoholTapdk } },
            };
            foreach (var pair in map)
            {
                if (!LicenseRejection.Marks(info, pair.Key))
                    continue;
                foreach (var control in pair.Value)
                {
                    // Marks are only added here; nothing in this class restores the original
                    // border.
                    control.BorderBrush = Brushes.IndianRed;
                    control.BorderThickness = new Thickness(2);
                }
            }
        }

        private void CmbProvince_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both lower lists are emptied on every province change, so districts and
            // neighbourhoods of the previous province never remain.
            cmbDistrict.Items.Clear();
            cmbNeighbourhood.Items.Clear();
            if (cmbProvince.SelectedItem is TurkishAddressData.Province province)
                foreach (var district in province.Districts)
                    cmbDistrict.Items.Add(district);
        }

        private void CmbDistrict_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbNeighbourhood.Items.Clear();
            if (cmbDistrict.SelectedItem is TurkishAddressData.District district)
                foreach (var neighbourhood in TurkishAddressData.NeighbourhoodsOf(district))
                    cmbNeighbourhood.Items.Add(neighbourhood);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string fullName = GetActualText(txtName) + " " + GetActualText(txtSurname);
            // The owner phone is checked first. If it fails, the installer phone is not asked for
            // and SaveClicked is not raised.
            if (!VerifyPhone(RegistrationOtpService.Target.Owner, fullName, txtPhone, ref _verifiedOwnerPhone))
                return;
            // Bireysel kurulumda kurulumcu telefonu boş kalır ve doğrulanmaz.
            if (GetActualText(txtInstallerPhone).Length > 0
                && !VerifyPhone(RegistrationOtpService.Target.Installer, GetActualText(txtInstaller), txtInstallerPhone, ref _verifiedInstallerPhone))
                return;
            SaveClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Numara daha önce doğrulanmadıysa SMS kodu penceresini açar; servis yoksa doğrulama atlanır.</summary>
        private bool VerifyPhone(RegistrationOtpService.Target target, string fullName, TextBox box, ref string verifiedPhone)
        {
            string phone = PhoneDisplayFormat.ToRaw(box.Text);
            // Numbers are compared in raw form, so a reformatted copy of the same number does not
            // ask for a new code, while any other number does.
            if (phone == verifiedPhone || RegistrationOtpService.IsServiceUnavailable)
                return true;
            var window = new WpfOtpVerifyWindow(target, RegistrationOtpService.ProvisionalCompanyId, fullName, phone)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.ShowDialog();
            // Closing the code window without success keeps the old verified number, so the next
            // Save asks again.
            if (!window.Verified)
                return false;
            verifiedPhone = phone;
            return true;
        }

        /// <summary>Bu bilgisayarı ana kasaya ek kasa olarak eşleştirir; eşleşme kaydedilince olay yükselir.</summary>
        private void BtnEkKasa_Click(object sender, RoutedEventArgs e)
        {
            var pair = new WpfDesktopClientPairWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            if (pair.ShowDialog() != true || pair.ResultConfig == null || !pair.ResultConfig.IsPaired)
                return;
            var cfg = pair.ResultConfig;
            // Enabled is set before Save so the stored config is active.
            cfg.Enabled = true;
            cfg.Save();
            // Exactly one of the two events is raised, chosen by whether the paired config is a
            // head office with branches.
            if (cfg.IsHqWithBranches)
                EkHqSetupFinished?.Invoke(this, EventArgs.Empty);
            else
                EkKullaniciPairSucceeded?.Invoke(this, EventArgs.Empty);
        }
    }
}
