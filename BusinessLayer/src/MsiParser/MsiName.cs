/*
 * Wraps a name written as short and long parts joined by a bar, splitting it once when built;
 * implicit conversions let a plain string be used as an MsiName and turn one back into its long
 * part.
 */
using System;
using System.Linq;

namespace BusinessLayer.MsiParser
{
    public class MsiName
    {
        // takes a name in the format of "SHORTNAME|LongName"
        private MsiName(string msiName)
        {
            CompositeName = msiName;
            if (msiName.Contains("|"))
            {
                // Splitting into at most two pieces keeps any later bars in Long: "AB|C|D" gives
                // Short "AB" and Long "C|D".
                Long = CompositeName.Split(new char[] { '|' }, 2)[1];
                Short = CompositeName.Split(new char[] { '|' }, 2)[0];
            }
            else
            {
                Long = CompositeName;
                Short = CompositeName;
            }
        }

        public string CompositeName { get; private set; }
        public string Short { get; private set; }
        public string Long { get; private set; }

        public static implicit operator MsiName(string msiName)
        {
            return new MsiName(msiName);
        }

        public static implicit operator string(MsiName msiName)
        {
            return msiName.ToString();
        }

        public override string ToString()
        {
            return Long;
        }
    }
}
