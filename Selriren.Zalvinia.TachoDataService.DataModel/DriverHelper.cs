using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using drv2;
using Selriren.Zalvinia.CardReport.Server;

namespace Selriren.Zalvinia.TachoDataService.DataModel
{
    /// <summary>
    /// The .ddd parser as the reports, uploads and plug-ins use it.
    /// </summary>
    public static class DriverHelper
    {
        /// <summary>
        /// The XML of the first length bytes (DddParser.WriteTachoXml), or an empty string when
        /// nothing in them can be read as a card file or a vehicle unit file.
        /// </summary>
        public static string ParseBuffer(byte[] buffer, int length)
        {
            var elements = DddParser.ParseToObjects(Prefix(buffer, length));
            return elements == null || elements.Count == 0 ? string.Empty : DddParser.WriteTachoXml(elements);
        }

        public static void GetBufferRange(byte[] buffer, int length, out DateTime timeFrom, out DateTime timeTo)
        {
            DddParser.GetBufferRange(Prefix(buffer, length), out timeFrom, out timeTo);
        }

        private static byte[] Prefix(byte[] buffer, int length)
        {
            return length >= buffer.Length ? buffer : buffer.Take(length).ToArray();
        }

        /// <summary>
        /// Drops the characters XML 1.0 does not allow; surrogate pairs stay.
        /// </summary>
        public static string RemoveXmlInvalidCharacters(string s)
        {
            var result = new StringBuilder(s.Length);
            for (var i = 0; i < s.Length; i++)
            {
                if (XmlConvert.IsXmlChar(s[i])) result.Append(s[i]);
                else if (i + 1 < s.Length && XmlConvert.IsXmlSurrogatePair(s[i + 1], s[i])) result.Append(s[i]).Append(s[++i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// One card report for the period: the oldest download's Report holds the newer ones as
        /// nested Reports, and CardDataReport.CorrectXml merges them so that each day appears
        /// once, taken from the newest download that has it. Null when no download is a card.
        /// </summary>
        public static string MergeCardDddFiles(List<byte[]> files, DateTime timeFrom, DateTime timeTo)
        {
            var reports = Reports(files, "Card");
            if (reports.Count == 0) return null;
            reports[0].Add(reports.Skip(1));
            return CardDataReport.CorrectXml(reports[0].ToString(), timeFrom, timeTo);
        }

        /// <summary>
        /// The newest vehicle unit download with, under VU/Activities, the days of all downloads
        /// from timeFrom up to (not including) timeTo, each once (from the newest download that
        /// has it) and in order. Null when no download is a vehicle unit file or no day is in the
        /// period.
        /// </summary>
        public static string MergeDeviceDddFiles(List<byte[]> files, DateTime timeFrom, DateTime timeTo)
        {
            var reports = Reports(files, "VU");
            var days = new SortedDictionary<DateTime, XElement>();
            foreach (var day in reports.SelectMany(r => r.Element("VU").Elements("Activities").Elements("Activity")))
            {
                DateTime date;
                if (DateTime.TryParseExact((string)day.Element("TimeReal"), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out date) && date >= timeFrom && date < timeTo)
                    days[date] = day;
            }
            if (days.Count == 0) return null;
            var result = reports.Last();
            result.Element("VU").Element("Activities").ReplaceNodes(days.Values);
            return result.ToString();
        }

        /// <summary>
        /// The parsed downloads that hold the given part, oldest (by last activity day) first.
        /// </summary>
        private static List<XElement> Reports(List<byte[]> files, string part)
        {
            var result = new List<XElement>();
            foreach (var file in files.OrderBy(f =>
            {
                DateTime from, to;
                GetBufferRange(f, f.Length, out from, out to);
                return to;
            }))
            {
                var xml = ParseBuffer(file, file.Length);
                if (xml.Length == 0) continue;
                var report = XElement.Parse(xml);
                if (report.Element(part) != null) result.Add(report);
            }
            return result;
        }
    }
}
