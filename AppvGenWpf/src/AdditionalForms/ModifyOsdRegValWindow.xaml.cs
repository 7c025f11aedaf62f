/*
 * Edits one registry value, its name and data, in a modal dialog whose text boxes hold all of its
 * state. Callers construct it with the data type and edit mode, optionally seed the name and data
 * through RegName, RegValue or ValueData, show it, and on a true DialogResult read the properties
 * back. The OK handler checks the text against the type given at construction. For binary data it
 * also rewrites the box into normalized hex before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.Sft.Process;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// Interaction logic for ModifyOsdRegValWindow.xaml: the value editor of the virtual registry
    /// and of the OSD registry.
    /// </summary>
    public partial class ModifyOsdRegValWindow : Window, IDisposable
    {
        /// <summary>
        /// The type decides both the layout here and the check the OK handler applies later. In
        /// edit mode the name box is read-only, so only the data can change.
        /// </summary>
        public ModifyOsdRegValWindow(RegistryDataType valueDataType, bool isEdit)
        {
            InitializeComponent();

            this.ValueDataType = valueDataType;
            if (isEdit)
            {
                this.nameTb.IsReadOnly = true;
            }
            // A multi-string is edited one string a line.
            if (valueDataType == RegistryDataType.REG_MULTI_SZ)
            {
                this.valueTb.AcceptsReturn = true;
                this.valueTb.Height = 60;
            }
        }

        /// <summary>
        /// The chained constructor runs first, so InitializeComponent has already created the text
        /// boxes before the name and value are written into them.
        /// </summary>
        public ModifyOsdRegValWindow(string name, string value, bool isEdit, RegistryDataType valueDataType)
            : this(valueDataType, isEdit)
        {
            this.RegName = name;
            this.RegValue = value;
        }

        public string RegName
        {
            get { return this.ValueName; }
            set { this.ValueName = value; }
        }

        /// <summary>
        /// The data as text, in the form SftValueEntity.ValueStr reads it.
        /// </summary>
        public string RegValue
        {
            // The getter returns the text box contents, so this cast does not fail. The setter
            // goes through ValueData's conversion to text.
            get { return (string)this.ValueData; }
            set { this.ValueData = value; }
        }

        /// <summary>
        /// Nothing to release: ShowDialog has closed the window. Callers scope the dialog with
        /// using.
        /// </summary>
        public void Dispose()
        {
        }

        public String ValueName
        {
            get
            {
                return this.nameTb.Text;
            }

            set
            {
                this.nameTb.Text = value;
            }
        }

        /// <summary>
        /// Reading gives the text currently in the data box. Writing converts the value to text for
        /// display.
        /// </summary>
        public Object ValueData
        {
            get
            {
                return this.valueTb.Text;
            }

            set
            {
                string valueString = string.Empty;
                // Each byte becomes two upper-case hex digits, so {0x0A, 0xBC} shows as "0ABC",
                // the same form the OK handler parses.
                if (value is byte[])
                {
                    byte[] val = (byte[])value;

                    foreach (byte v in val)
                    {
                        valueString += v.ToString("X2");
                    }
                    this.valueTb.Text = valueString;
                }
                else if (value is string[])
                {
                    string[] val = (string[])value;

                    foreach (string v in val)
                    {
                        valueString += v;
                    }
                    this.valueTb.Text = valueString;
                }
                else
                {
                    // Any other non-null value must be a string, or the cast throws
                    // InvalidCastException. A null clears the box.
                    this.valueTb.Text = (value != null ? (string)value : null);
                }
            }
        }

        private RegistryDataType valueDataType;

        public RegistryDataType ValueDataType
        {
            get { return valueDataType; }
            set { valueDataType = value; }
        }
        
        /// <summary>
        /// An empty name keeps the dialog open with an error, and nothing is validated or stored.
        /// DialogResult is set to true only after the type check passes, which closes a dialog
        /// shown with ShowDialog.
        /// </summary>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.nameTb.Text))
            {
                MessageBox.Show("Please enter 'Value Name'", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                if (this.ValueDataType == RegistryDataType.REG_DWORD)
                {
                    uint iTemp;
                    // Only an unsigned 32-bit decimal passes, so "-1", "4294967296" and an empty
                    // box are rejected. On success the text itself stays as the value.
                    if (!uint.TryParse(this.valueTb.Text, out iTemp))
                    {
                        MessageBox.Show("Please enter  the correct 'Value Data'", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        return;
                    }
                }
                else if (this.ValueDataType == RegistryDataType.REG_BINARY)
                {
                    // Binary data is read as hex digit pairs. An odd length gets a leading zero,
                    // so "ABC" becomes "0ABC" and gives bytes 0x0A, 0xBC. A pair that is not hex
                    // keeps the dialog open with an error.
                    int l = this.valueTb.Text.Length;
                    if (l % 2 > 0)
                    {
                        // The padded text stays in the box even if a later pair fails to parse.
                        this.valueTb.Text = "0" + this.valueTb.Text;
                        l++;
                    }
                    byte[] bval = new byte[l / 2];
                    int bctr = 0;
                    try
                    {
                        for (int temp = 0; temp < l; temp += 2)
                        {
                            bval[bctr++] = Convert.ToByte(this.valueTb.Text.Substring(temp, 2), 16);
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
                    {
                        MessageBox.Show("Please enter  the correct 'Value Data'", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        return;
                    }
                    // Storing the bytes rewrites the box through ValueData, so "abc" ends as
                    // "0ABC". Empty input gives an empty array and an empty box.
                    this.ValueData = bval;
                }
                else if (this.ValueDataType == RegistryDataType.REG_MULTI_SZ)
                {
                    // Multi-string and all remaining types pass with no check. Reassigning the
                    // text leaves it unchanged.
                    this.ValueData = this.valueTb.Text;
                }
                else
                {
                    this.ValueData = this.valueTb.Text;
                }

                this.DialogResult = true;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel reports false, so the caller discards whatever was typed.
            this.DialogResult = false;
            this.Close();
        }
    }
}
