/*
 * Parses a slash-separated day/month/year string into a DateTime, and rejects null or empty input.
 */
using System;

namespace AppvGenWpf.Licensing
{
    public static class DateTimeHelper
    {
        public static DateTime getInFixedFormat(string current)
        {
            if(String.IsNullOrEmpty(current))
                throw new ArgumentException("Argument shouldn't be null or empty");

            string[] fullDate = current.Split(new char[] {'/'});

            // Missing parts or non-numeric text throw from indexing or int.Parse, and extra parts
            // are ignored.
            int day = int.Parse(fullDate[0]);
            int month = int.Parse(fullDate[1]);
            int year = int.Parse(fullDate[2]);

            return new DateTime(year, month, day);
        }
    }
}
