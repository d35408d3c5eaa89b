/*
 * Replaces the texts of WinForms and MetroFramework controls with resource entries for the
 * language in the LANGUAGE setting, using each text as the resource key. The static constructor
 * loads two resource sets and reads the setting once. It defaults to "TR" when the setting is
 * missing or the database read fails. Translate walks one control collection and passes each
 * supported text through checkAndTranslate, keeping the old text when nothing is returned. With
 * "TR" or an empty language nothing is changed.
 */
using MelsaFen.Business;
using MetroFramework.Controls;
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace MelsaFen.utils
{
    public class TranslateHelper
    {
        /// <summary>
        /// Loads the "MelsaFen.en_local" resources. It is used for "EN" and as the second lookup
        /// for "AR".
        /// </summary>
        static ResourceManager resourceManagerTR;
        static ResourceManager resourceManagerAR;
        /// <summary>
        /// Public and writable, so a new value affects later calls. The resource sets themselves
        /// are fixed when the type is initialized.
        /// </summary>
        public static string choosenLanguage;

        /// <summary>
        /// Runs once, before the first use of the type. Any exception from the database read is
        /// swallowed and the language stays "TR".
        /// </summary>
        static TranslateHelper()
        {
            resourceManagerTR = new ResourceManager("MelsaFen.en_local", Assembly.GetExecutingAssembly());
            resourceManagerAR = new ResourceManager("MelsaFen.ar_local", Assembly.GetExecutingAssembly());
            choosenLanguage = "TR";
            try
            {
                DBOperations dbOperations = new DBOperations();
                var setting = dbOperations.GetSetting("LANGUAGE");
                if (!string.IsNullOrEmpty(setting))
                    choosenLanguage = setting;
            }
            catch { }
        }

        public static void Translate(Control.ControlCollection controls, Form page = null)
        {
            /*Eğer seçilen dil TR ise hiç bir şeyi değiştirmemize gerek kalmıyor*/
            if (choosenLanguage != "TR" && choosenLanguage != "")
            {
                // One try covers the whole walk. An exception on any control is logged, and the
                // controls after it keep their texts.
                try
                {
                    /*Eğer Form verilmiş ise ki gönderilmediği durumlarda da geliyor Translate methodu */
                    if (page != null)
                    {
                        page.Text = checkAndTranslate(page.Text) ?? page.Text;
                    }
                    /*bu gelen liste tune forma açılan tüm tablarda ve formlarda ki kontrollerin kendi attributelarını değiştirebilmek için*/
                    for (int i = 0; i < controls.Count; i++)
                    {
                        string type = controls[i].GetType().FullName;//controlün type attributei çok öğretici değil
                        string type2 = controls[i].GetType().Name;//controlün kendi type la gelen class adı
                        // Controls from any namespace other than System or MetroFramework are
                        // skipped. Children nested in containers or tab pages are not visited
                        // unless their own collection is passed in.
                        string nameSpace = type.Substring(0, type.IndexOf("."));//Kontrolün Type Namespaceı sonucu ya System yada Metroframework oluyor.
                        if (nameSpace == "System")
                        {
                            // Menus are translated three levels deep: top items, their drop-down
                            // items and one further level. Deeper items keep their text.
                            if (type2 == "MenuStrip")
                            {
                                MenuStrip menus = (MenuStrip)controls[i];
                                for (int j = 0; j < menus.Items.Count; j++)
                                {
                                    var translatedMenuItem = checkAndTranslate(menus.Items[j].Text.ToString());
                                    menus.Items[j].Text = translatedMenuItem ?? menus.Items[j].Text;

                                    ToolStripDropDownItem ddmenu = (ToolStripDropDownItem)menus.Items[j];
                                    for (int j2 = 0; j2 < ddmenu.DropDownItems.Count; j2++)
                                    {
                                        var translatedDropDownMenuItem = checkAndTranslate(ddmenu.DropDownItems[j2].Text.ToString());
                                        ddmenu.DropDownItems[j2].Text = translatedDropDownMenuItem ?? ddmenu.DropDownItems[j2].Text;

                                        // A second-level item that is not a drop-down item has no
                                        // further level to walk.
                                        ToolStripDropDownItem ddmenu2 = ddmenu.DropDownItems[j2] as ToolStripDropDownItem;
                                        if (ddmenu2 == null)
                                            continue;
                                        for (int z = 0; z < ddmenu2.DropDownItems.Count; z++)
                                        {
                                            var translatedDeepDropDownMenuItem = checkAndTranslate(ddmenu2.DropDownItems[z].Text.ToString());
                                            ddmenu2.DropDownItems[z].Text = translatedDeepDropDownMenuItem ?? ddmenu2.DropDownItems[z].Text;
                                        }
                                    }

                                }

                            }
                            else
                            {
                                // Every other System control, containers included, has only its
                                // Text translated.
                                var translatedWord = checkAndTranslate(controls[i].Text);
                                controls[i].Text = translatedWord ?? controls[i].Text;
                            }
                        }
                        else if (nameSpace == "MetroFramework")
                        {
                            if (type2 == "MetroTextBox")
                            {
                                MetroTextBox mtBox = (MetroTextBox)controls[i];
                                // Only a non-empty watermark is looked up. The typed text of the
                                // box is left alone.
                                if (mtBox.WaterMark != "")
                                {
                                    var translatedWatermark = checkAndTranslate(mtBox.WaterMark);
                                    mtBox.WaterMark = translatedWatermark ?? mtBox.WaterMark;
                                }
                            }
                            else if (type2 == "MetroLabel" ||
                                type2 == "MetroTile" ||
                                type2 == "MetroCheckBox" ||
                                type2 == "MetroButton" ||
                                type2 == "MetroRadioButton" ||
                                type2 == "MetroTabPage")
                            {
                                var translatedWord = checkAndTranslate(controls[i].Text);
                                controls[i].Text = translatedWord ?? controls[i].Text;
                            }
                            else if (type2 == "MetroComboBox")
                            {
                                MetroComboBox mCombo = (MetroComboBox)controls[i];

                                var translatedPromptText = checkAndTranslate(mCombo.PromptText);
                                mCombo.PromptText = translatedPromptText ?? mCombo.PromptText;

                                // Items are translated only when the prompt, after its own
                                // translation, is non-empty. An item whose text contains '{', such
                                // as "{0}", is looked up but kept unchanged.
                                if (mCombo.PromptText != "")
                                {
                                    for (int j = 0; j < mCombo.Items.Count; j++)
                                    {
                                        var translatedItemString = checkAndTranslate(mCombo.Items[j].ToString());
                                        if (mCombo.Items[j].ToString().IndexOf('{') <= -1)
                                            mCombo.Items[j] = translatedItemString ?? mCombo.Items[j];
                                    }
                                }
                            }
                            else if (type2 == "MetroGrid")
                            {
                                // Only column header texts are translated; cell contents are
                                // untouched.
                                MetroGrid Grid = (MetroGrid)controls[i];
                                for (int j = 0; j < Grid.Columns.Count; j++)
                                {
                                    var translatedColumn = checkAndTranslate(Grid.Columns[j].HeaderText.ToString());
                                    Grid.Columns[j].HeaderText = translatedColumn ?? Grid.Columns[j].HeaderText;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Translate Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the text unchanged for TR, and for EN or AR when no resource holds the key. Throws on a null
        /// value in EN or AR because Trim is called first.
        /// </summary>
        public static string checkAndTranslate(string value)
        {
            // An empty language counts as Turkish, matching the guard in Translate.
            if (choosenLanguage == "TR" || choosenLanguage == "")
                return value;

            string stringResult;
            // Languages other than EN and AR also get resourceManagerTR, but they return at the
            // last line without using it.
            ResourceManager rManager = choosenLanguage == "EN" ? resourceManagerTR : choosenLanguage == "AR" ? resourceManagerAR : resourceManagerTR;

            if (choosenLanguage == "EN")
                return rManager.GetString(value.Trim()) ?? value;
            else if (choosenLanguage == "AR")
            {
                // Example with "AR": " Kaydet " is trimmed to "Kaydet" and looked up in ar_local,
                // then in en_local. If both miss, the untrimmed original is returned.
                stringResult = rManager.GetString(value.Trim());
                if (stringResult != null)
                    return stringResult;

                rManager = resourceManagerTR;
                return rManager.GetString(value.Trim()) ?? value;
            }

            // Any other language code gets no lookup at all, only the trimmed text.
            return value.Trim();
        }
    }
}
