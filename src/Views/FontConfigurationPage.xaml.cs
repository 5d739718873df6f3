/*
 * Lets the user pick a font family and size, previews them on four letter labels, and stores the
 * choice in the application settings. On load it builds the letter lists and fills the font combo
 * box, then preselects the saved family and size. Clicking a label steps its text through the
 * consonant or vocal list, upper-cased for the first two labels. The font and size change handlers
 * apply the current choice to all four labels, and Save writes both values to settings before
 * navigating back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using log4net;
using FontStyle = System.Windows.FontStyle;
using Settings = Ixrero.Lesen.Properties.Settings;

namespace Ixrero.Lesen.Views
{
    public partial class FontConfigurationPage : Page
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FontConfigurationPage));

        /// <summary>
        /// Letter sequences the preview labels cycle through; both are built in the Loaded handler,
        /// which has to run before a label click reads them.
        /// </summary>
        private List<string> vocals;
        private List<string> consonants;

        public int NrOfLetters { set; get; }

        public FontConfigurationPage()
        {
            this.InitializeComponent();
            this.Loaded += this.FontConfigurationPage_Loaded;
        }

        private void FontConfigurationPage_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("PracticePage loaded.");

            // "sch" is one multi-letter entry, so it shows as one step in the cycle and
            // upper-cases to "SCH".
            this.consonants = new List<string>
            {
                "b",
                "c",
                "d",
                "f",
                "g",
                "h",
                "j",
                "k",
                "l",
                "m",
                "n",
                "p",
                "q",
                "r",
                "s",
                "t",
                "v",
                "w",
                "x",
                "z",
                "ß",
                "sch"
            };

            this.vocals = new List<string>
            {
                "a",
                "e",
                "i",
                "o",
                "u",
                "ä",
                "ö",
                "ü",
                "y"
            };

            var coll = this.cbeFont.Items;
            // BeginUpdate and EndUpdate batch the additions, and the finally block makes sure
            // EndUpdate runs even if reading the installed families throws.
            coll.BeginUpdate();
            try
            {
                // The "Standardschrift" entry sits at index 0, which is the fallback selection
                // below and maps to the embedded font in the selection handler.
                coll.Add("Standardschrift");
                Array.ForEach(System.Drawing.FontFamily.Families, f =>
                {
                    coll.Add(f.Name);
                });
            }
            finally { coll.EndUpdate(); }

            // A saved family that is no longer installed is not in the list, so the selection
            // falls back to index 0.
            if (this.cbeFont.Items.Contains(Settings.Default.FontFamily))
            {
                this.cbeFont.SelectedItem = Settings.Default.FontFamily;
            }
            else
            {
                this.cbeFont.SelectedIndex = 0;
            }
            this.seFontSize.Value = Settings.Default.FontSize;
        }

        private void lblField_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The default name covers lblField1 and any sender that matches none of the other
            // three labels.
            string fieldName = "ConsonantsUpper";
            var field = sender as Label;
            if (field == this.lblField2)
            {
                fieldName = "VocalsUpper";
            }
            else if (field == this.lblField3)
            {
                fieldName = "Consonants";
            }
            else if (field == this.lblField4)
            {
                fieldName = "Vocals";
            }
            SetFieldValue(field, fieldName);
        }

        private void SetFieldValue(Label field, string fieldName)
        {
            // Names starting with "Consonants" pick the consonants and every other name picks the
            // vocals; the upper-case variant is a fresh copy built on each click.
            List<string> lettersList = fieldName.StartsWith("Consonants") ? this.consonants : this.vocals;
            if (fieldName.Contains("Upper"))
            {
                lettersList =
                    lettersList.Select(l => l.ToUpper()).ToList();
            }
            // Example: content "sch" is at index 21 of the 22 consonants, so incrementing gives
            // 22, which wraps to 0 and shows "b". Content missing from the list gives -1, which
            // becomes 0 and shows the first letter.
            int curIndex = lettersList.IndexOf(field.Content as string);
            curIndex++;
            if (curIndex == lettersList.Count)
            {
                curIndex = 0;
            }
            field.Content = lettersList[curIndex];
        }

        private void Button_Click_MainMenu(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
                this.NavigationService.Navigate(new MainMenuPage());
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService != null)
                this.NavigationService.GoBack();
        }

        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            // The "Standardschrift" entry is stored as that text, so the Loaded handler can
            // reselect it.
            Settings.Default.FontFamily = this.cbeFont.SelectedItem as string;
            // Decimal.ToInt32 drops the fraction, so a value of 12.7 is saved as 12.
            Settings.Default.FontSize = Decimal.ToInt32(this.seFontSize.Value);
            Settings.Default.Save();
            if (this.NavigationService != null)
                this.NavigationService.GoBack();
        }

        private void cbeFont_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var selValue = this.cbeFont.SelectedItem as string;
            if (!string.IsNullOrEmpty(selValue))
            {
                var fontFamily = new System.Windows.Media.FontFamily(selValue);
                // This entry loads the font embedded in the application's resources instead of a
                // system family of that name.
                if (selValue.Equals("Standardschrift"))
                {
                    fontFamily = new System.Windows.Media.FontFamily(
                        new Uri("pack://application:,,,/"), "/Ixrero.Lesen;component/Data/#AaBbCc");
                }
                
                this.lblField1.FontFamily = fontFamily;
                this.lblField2.FontFamily = fontFamily;
                this.lblField3.FontFamily = fontFamily;
                this.lblField4.FontFamily = fontFamily;
            }
        }

        private void seFontSize_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            double fontSize = Decimal.ToDouble(this.seFontSize.Value);
            this.lblField1.FontSize = fontSize;
            this.lblField2.FontSize = fontSize;
            this.lblField3.FontSize = fontSize;
            this.lblField4.FontSize = fontSize;
        }
    }
}
