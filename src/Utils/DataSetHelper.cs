/*
 * Formats display strings from dataset rows and from a count of seconds, and reads an app setting
 * from the SQLite dataset. When the setting is absent, it creates the setting with a default value
 * and stores it.
 */
using Ixrero.Lesen.Data;
using System.Collections.Generic;
using System.Linq;

namespace Ixrero.Lesen.Utils
{
    public static class DataSetHelper
    {
        /// <summary>
        /// Adds a space between first and last name only when both are non-empty, so a missing part
        /// leaves no stray space. A null row yields the literal "Kind".
        /// </summary>
        public static string GetFullName(this Data.SQLiteDataSet.ChildRow child)
        {
            if (child == null)
            {
                return "Kind";
            }

            return string.Format("{0}{1}{2}", child.FirstName, string.IsNullOrEmpty(child.FirstName) || string.IsNullOrEmpty(child.LastName) ? string.Empty : " ", child.LastName);
        }
        /// <summary>
        /// The prefix is the referenced Fibel row's name, or the not-referenced resource text when
        /// that reference column is null.
        /// </summary>
        public static string GetFullName(this Ixrero.Lesen.Data.SQLiteDataSet.WordListRow wordList)
        {
            return string.Format("{0}: {1}", wordList.IsThis2FibelNull() ? Properties.Resources.General_NotReferenced : wordList.FibelRow.Name, wordList.Name);
        }

        /// <summary>
        /// Splits the value into whole minutes and remaining seconds, using the singular form for 1
        /// and dropping a zero part. For example, 125 gives "2 Minuten, 5 Sekunden" and 60 gives "1
        /// Minute". Zero is handled up front because both parts would be empty, and a negative
        /// value yields an empty string.
        /// </summary>
        public static string GetTimeString(long timeInSeconds)
        {
            if(timeInSeconds == 0)
            {
                return "0 Sekunden";
            }

            var min = timeInSeconds / 60;
            var sec = timeInSeconds % 60;

            return (min > 0 ? string.Format("{0} {1}", min, min == 1 ? "Minute" : "Minuten") : string.Empty) + (sec > 0 ? string.Format("{0}{1} {2}", min > 0 ? ", " : string.Empty, sec, sec == 1 ? "Sekunde" : "Sekunden") : string.Empty);
        }

        /// <summary>
        /// Returns every value stored under the key. If none exists, it adds a row with the
        /// default, writes it through Update and returns only the default, so the result always has
        /// at least one element.
        /// </summary>
        public static IEnumerable<string> GetAppSettingIfExists(string key, string defaultValue, DataProviderSQLite dataProvider)
        {
            if (dataProvider.IxreroDataSet.AppSettings.Any(s => s.Key.Equals(key)))
            {
                return dataProvider.IxreroDataSet.AppSettings.Where(s => s.Key.Equals(key)).Select(r => r.Value);
            }

            dataProvider.IxreroDataSet.AppSettings.AddAppSettingsRow(key, defaultValue);
            dataProvider.Update();
            return new List<string>() { defaultValue };
        }

    }
}
