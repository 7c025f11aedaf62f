/*
 * Models one registry value whose Value is held as an object matching ValueType, with ValueStr
 * turning it into display text and parsing edited text back. Name stores an empty or null name as
 * "(Default)", and the ValueStr setter refuses any type other than REG_SZ for that name. Invalid
 * numeric input and the default-name rule are reported through WPF message boxes and leave Value
 * unchanged. A successful edit raises a ValueStr change notification.
 */
namespace Tordadex.Sft.Process
{
    public class SftValueEntity : SftRegisterEntity
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public RegistryDataType ValueType { get; set; }
        public string Name {
            get {
                return base.Name;
            }
            set {
                // The comparison happens before the substitution, so setting an empty name while
                // the name is already "(Default)" still rewrites it and raises the event.
                if (base.Name != value)
                {
                    base.Name = string.IsNullOrEmpty(value) ? "(Default)" : value;
                    RaisePropertyChanged("Name");
                }
            } 
        }       
        public object Value { get; set; }
        public string ValueStr 
        {
            get {
                // A null Value shows as an empty string for every type.
                if (Value == null)
                    return string.Empty;
                string res = string.Empty;
                switch (this.ValueType)
                {
                    case RegistryDataType.REG_BINARY: res = Helpers.StringHelper.ByteArrayToHexString((byte[])this.Value); break;
                    // Multi-string values are joined with the "[~]" separator after their brackets
                    // are escaped, so {"a","b"} gives "a[~]b". A plain string Value is escaped as
                    // a single item.
                    case RegistryDataType.REG_MULTI_SZ: if (this.Value is string[])
                                                        {
                                                            foreach (string a in (string[])this.Value)
                                                                if (string.IsNullOrEmpty(res))
                                                                    res = a.Replace("[", "[\\[]").Replace("]", "[\\]]");
                                                                else
                                                                    res += "[~]" + a.Replace("[", "[\\[]").Replace("]", "[\\]]");
                                                        }
                                                        else
                                                            if (string.IsNullOrEmpty(res))
                                                                res = (this.Value as string).Replace("[", "[\\[]").Replace("]", "[\\]]");
                                                            else
                                                                res = string.Empty; break;
                    // Numbers show as fixed-width hex followed by decimal; for example, a DWORD of
                    // 255 gives "0x000000FF (255)".
                    case RegistryDataType.REG_DWORD: res = string.Format("0x{0:X8} ({1})", System.Convert.ToUInt32(this.Value), System.Convert.ToUInt32(this.Value)); break;
                    case RegistryDataType.REG_QWORD: res = string.Format("0x{0:X16} ({1})", System.Convert.ToUInt64(this.Value), System.Convert.ToUInt64(this.Value)); break;
                    case RegistryDataType.REG_SZ:
                    case RegistryDataType.REG_EXPAND_SZ: res = this.Value.ToString(); break;
                    // Unrecognised types are logged and shown through ToString.
                    default:
                        Log.Info(base.Name + BusinessLayer.Common.Messaging.Messages.GetText("UNU_REG_TYP_DET"));
                        res = this.Value.ToString(); break;
                }
                return res;
            }
            set {
                string str = value;
                // ToLower makes the "(default)" check case-insensitive, and the edit is dropped
                // before Value changes.
                if (this.Name.ToLower().Equals("(default)") && this.ValueType != RegistryDataType.REG_SZ)
                {
                    System.Windows.MessageBox.Show(BusinessLayer.Common.Messaging.Messages.GetText("DEF_VAL_DAT_TYP_MUS_BE_REG"));
                    return;
                }
                switch (ValueType)
                {
                    // The edited text is split on CRLF, and empty lines are dropped.
                    case RegistryDataType.REG_MULTI_SZ: Value = value.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries); break;
                    // Convert.ToUInt32 parses the trimmed text as decimal. A format or overflow
                    // error, such as 4294967296, shows an error box and leaves Value unchanged.
                    case RegistryDataType.REG_DWORD:    uint qb;
                                                        try
                                                        {
                                                            qb = System.Convert.ToUInt32(value.Trim());
                                                        }
                                                        catch (System.Exception) { System.Windows.MessageBox.Show("Please enter  the correct 'Value Data'", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); return; }
                                                        Value = qb;
                                                        break;
                    case RegistryDataType.REG_QWORD:    ulong qd;
                                                        try
                                                        {
                                                            qd = System.Convert.ToUInt64(value.Trim());
                                                        }
                                                        catch (System.Exception) { System.Windows.MessageBox.Show("Please enter  the correct 'Value Data'", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); return; }
                                                        Value = qd;
                                                        break;
                    case RegistryDataType.REG_BINARY:
                        // Hex digits are read two at a time, and an odd count gets a leading zero,
                        // so "ABC" becomes the bytes 0x0A and 0xBC.
                        int tempLength = value.Length;
                        if ((tempLength % 2) > 0)
                        {
                            value = "0" + value;
                            tempLength++;
                        }
                        byte[] binaryValue = new byte[tempLength / 2];
                        int index = 0;
                        for (int i = 0; i < tempLength; i += 2)
                            binaryValue[index++] = System.Convert.ToByte(value.Substring(i, 2), 16);
                        Value = binaryValue;
                        break;
                    default:
                        // Other types store the text exactly as entered.
                        this.Value = str;
                        break;
                }
                // Raised only after a successful change; the early returns above skip it.
                RaisePropertyChanged("ValueStr");
            }
        }       
    }
}
