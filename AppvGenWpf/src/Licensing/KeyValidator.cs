using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppvGenWpf.Configurations;

namespace AppvGenWpf.Licensing
{
    public static class KeyValidator
    {
        // Приватный "ключ"
        static readonly byte[] genKey = Encoding.ASCII.GetBytes("CHANGEME");

        // Список идентификаторов продутов
        static readonly List<UInt32> validProductIDs = new List<uint>();

        // Список идентификаторов реселлеров
        static readonly List<UInt32> validResellerIDs = new List<uint>();

        static readonly LicenseDetails details = new LicenseDetails();

        static KeyValidator()
        {
#if MSIEDITOR
            validProductIDs.Add((uint)Tordadex.MsiEditor.Wpf.Licensing.InternalProductId.MsiEditor);
#else
            validProductIDs.Add(0);
#endif

            validResellerIDs.Add(0);
            validResellerIDs.Add(1);
        }

        public static bool IsKeyValid
        {
            get
            {
                return IsValid(GeneralConfig.SerialKey);
            }
        }

        public static string DESDecrypt(string cryptedString)
        {
            try
            {
                /*Create New instance of DES*/
                DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
                MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
                /*Create Crypto Stream that transforms a stream using the decryption*/
                CryptoStream cryptoStream = new CryptoStream(memoryStream, desCrypto.CreateDecryptor(genKey, genKey), CryptoStreamMode.Read);
                /*Read the stream as StreamReader*/
                StreamReader reader = new StreamReader(cryptoStream);
                /*Return the string*/
                return reader.ReadToEnd();
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        public static bool IsValid(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            string decryptedKey = DESDecrypt(key);
            string[] pars = decryptedKey.Split(":".ToCharArray());
            if (pars.Length == 9)
            {
                try
                {
                    details.ResellerId = UInt32.Parse(pars[0]);
                    if (!ChekcResellerId(details.ResellerId))
                    {
                        return false;
                    }
                    details.PurchaseId = UInt32.Parse(pars[1]);
                    if (!CheckDate(pars[2]))
                    {
                        return false;
                    }
                    if (!CheckPurchaseDate(pars[2]))
                    {
                        return false;
                    }
                    details.PurchaseDate = pars[2];
                    details.SubscriptionDate = pars[3];

                    if (!string.IsNullOrEmpty(details.SubscriptionDate) && CheckDate(details.SubscriptionDate))
                    {
                        DateTime pDate = GetDateFromString(details.PurchaseDate);
                        DateTime sDate = GetDateFromString(details.SubscriptionDate);
                        if ((sDate - pDate).Ticks < 0)
                        {
                            return false;
                        }
                    }

                    if (details.DaysLeft <= 0)
                    {
                        return false;
                    }

                    details.ProductIds = ParseProductIds(pars[4]);

                    if (!CheckProductId(details.ProductIds))
                    {
                        return false;
                    }
                    details.Quantity = UInt32.Parse(pars[5]);
                    if (!CheckQuantity(details.Quantity))
                    {
                        return false;
                    }
                    details.RegName = pars[6];

                    details.Version = pars[7];
                    if (!CheckVersion(details.Version))
                    {
                        return false;
                    }
                    string checkSum = pars[8];
                    if (!CheckCheckSum(checkSum))
                    {
                        return false;
                    }
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            else
                return false;
        }

        public static List<uint> ParseProductIds(string idList)
        {
            List<uint> ids = new List<uint>();
            string[] idListRaw = idList.Split(new char[] { ',' });
            foreach (string item in idListRaw)
            {
                ids.Add(UInt32.Parse(item));
            }
            return ids;
        }

        static bool CheckVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return true;
            }
            string[] verArr = version.Split(new char[] { '.' });
            if (verArr.Length > 3)
            {
                return false;
            }

            Version myVer = Assembly.GetExecutingAssembly().GetName().Version;
            int major = myVer.Major;
            int minor = myVer.Minor;
            int build = myVer.Build;

            bool res = true;
            if (verArr.Length >= 1)
            {
                int majorL = Int32.Parse(verArr[0]);
                res = (majorL == major);
            }
            if (verArr.Length >= 2)
            {
                int minorL = Int32.Parse(verArr[1]);
                res = res && (minorL == minor);
            }
            if (verArr.Length == 3)
            {
                int buildL = Int32.Parse(verArr[2]);
                res = res && (buildL == build);
            }
            return res;
        }

        #region License Details Checks

        static bool CheckDate(string date)
        {
            DateTime lower = new DateTime(2011, 3, 1);
            DateTime upper = new DateTime(2025, 1, 1);

            string[] dateArr = date.Split("/".ToCharArray());
            if (dateArr.Length == 3)
            {
                try
                {
                    DateTime newDate = GetDateFromString(date);
                    if (newDate > lower && newDate < upper)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            else
                return false;
        }

        static bool CheckPurchaseDate(string date)
        {
            DateTime purchaseDate = GetDateFromString(date);
            DateTime presentDate = DateTime.Now;
            if (purchaseDate > presentDate)
            {
                return false;
            }
            return true;
        }

        public static DateTime GetDateFromString(string date)
        {
            string[] dateArr = date.Split("/".ToCharArray());
            if (dateArr.Length == 3)
            {
                int day = Int32.Parse(dateArr[0]);
                int month = Int32.Parse(dateArr[1]);
                int year = Int32.Parse(dateArr[2]);
                return new DateTime(year, month, day);
            }
            else
                throw new FormatException();
        }

        static bool CheckProductId(IEnumerable<UInt32> ids)
        {
            List<uint> validIds = validProductIDs.Intersect(ids).ToList();
            return (validIds.Count > 0);
        }

        static bool CheckQuantity(UInt32 num)
        {
            if (num > 0 && num <= 100)
            {
                return true;
            }
            else
                return false;
        }

        static bool CheckCheckSum(string sum)
        {
            string checkSource = details.ResellerId
                + ":" + details.PurchaseId
                + ":" + details.PurchaseDate
                + ":" + details.SubscriptionDate
                + ":" + GenerateProductIdList(details.ProductIds)
                + ":" + details.Quantity
                + ":" + details.RegName
                + ":" + details.Version;
            string checkHash = GetMd5Hash(checkSource).Substring(0, 5);
            if (sum.Equals(checkHash))
            {
                return true;
            }
            else
                return false;
        }

        static string GenerateProductIdList(List<UInt32> ids)
        {
            string result = string.Empty;
            for (int i = 0; i < ids.Count; i++)
            {
                result += (i != 0 ? "," : string.Empty) + ids[i];
            }
            return result;
        }

        static string GetMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();
            byte[] data = md5Hash.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        #endregion

        static bool ChekcResellerId(UInt32 id)
        {
            return validResellerIDs.Any(item => item == id);
        }
    }
}
