using System;
using AppvGenWpf.Configurations;

namespace AppvGenWpf.Licensing
{
    public static class TordadexLicense
    {
        static ILicenseDetails details = null;

        public static readonly uint ExtractFilesLimit = 5;
        public static readonly uint ExportRegValuesLimit = 5;
        public static readonly uint ImportFilesLimit = 5;
        public static readonly uint ImportRegValuesLimit = 5;

        public static bool CheckLicense()
        {
            if (
                KeyValidator.IsKeyValid
                &&
                details.IsLicensed
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static ILicenseDetails Details
        {
            get
            {
                // Created once, then reused by later reads.
                if (details == null)
                {
                    details = new LicenseDetails();
                }
                // Every read re-parses the serial key while licensed, so the fields follow the
                // currently configured key.
                if (CheckLicense())
                {
                    ParseKey(GeneralConfig.SerialKey);
                }
                return details;
            }
        }

        static void ParseKey(string key)
        {
            string decryptedKey = KeyValidator.DESDecrypt(key);
            // The decrypted key holds colon-separated fields in fixed order: reseller id, purchase
            // id, purchase date, subscription date, product ids, quantity, registered name. Fewer
            // than seven fields, or non-numeric ids or quantity, throw.
            string[] pars = decryptedKey.Split(":".ToCharArray());
            details.ResellerId = UInt32.Parse(pars[0]);
            details.PurchaseId = UInt32.Parse(pars[1]);
            details.PurchaseDate = pars[2];
            details.SubscriptionDate = pars[3];
            details.ProductIds = KeyValidator.ParseProductIds(pars[4]);
            details.Quantity = UInt32.Parse(pars[5]);
            details.RegName = pars[6];
        }
    }
}
