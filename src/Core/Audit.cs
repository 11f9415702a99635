/*
 * Keeps trace files, XML snapshots and two appended event logs under one root folder, which is
 * worked out again from the TraceFolder setting on every call. SaveXml, IsExist and FetchHotelXml
 * build paths the same way through PathOf, so a name saved with the default extension can be read
 * back by that same name. Add and HotelBookingLog build one Event element each and pass it to
 * Append, which writes it under a lock. InsertBookingDetail writes a file under
 * Bookings/fileBookingId, and CopyLogsByTraceId copies that booking's other files next to it while
 * skipping the Bookings folder itself.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Core
{
    /// <summary>
    /// The trace store: files under the folder of the TraceFolder setting ("Trace" where it is
    /// not set; a relative path is from the working folder). Events go to Logs/Events.log and the
    /// booking log to Logs/BookingLog.log, one Event element each.
    /// </summary>
    public static class Audit
    {
        /// <summary>
        /// The lock covers only appends made within this process; another process that writes the
        /// same log file is not held back by it.
        /// </summary>
        static readonly object Sync = new object();

        static string Root
        {
            // GetFullPath resolves a relative setting against the current working folder at the
            // moment of the call, so changing that folder between calls moves the root.
            get { return Path.GetFullPath(ConfigurationManager.AppSettings["TraceFolder"] ?? "Trace"); }
        }

        static string PathOf(string name, string extension = "")
        {
            // A given extension must include its dot, since it is appended as it stands:
            // ("Logs/Events", ".log") gives Root/Logs/Events.log, while ("Search_1") gives
            // Root/Search_1.xml.
            return Path.Combine(Root, name + (string.IsNullOrEmpty(extension) ? ".xml" : extension));
        }

        /// <summary>Writes the text under the name; extension is ".xml" where it is empty.</summary>
        public static void SaveXml(string name, string xml, string extension = "")
        {
            string path = PathOf(name, extension);
            // Names may hold subfolders, so the folder is created first; CreateDirectory does
            // nothing when it already exists, and WriteAllText replaces any earlier file of the
            // same name.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xml ?? string.Empty);
        }

        public static bool IsExist(string name)
        {
            // Only the .xml form of the name is checked, so a file saved with another extension is
            // never found here or by FetchHotelXml.
            return File.Exists(PathOf(name));
        }

        public static string FetchHotelXml(string name)
        {
            // A missing file gives an empty string rather than null.
            return IsExist(name) ? File.ReadAllText(PathOf(name)) : string.Empty;
        }

        public static void Add(string traceId, string eventType, string message, string detail, string supplier, bool success, string request, string response, int supplierCount, int parseCount)
        {
            // The request and response go in as element text, so XElement escapes any XML inside
            // them; a null value gives an empty element.
            Append("Events", traceId, eventType, message, detail, supplier, success,
                new XAttribute("SupplierCount", supplierCount), new XAttribute("ParseCount", parseCount),
                new XElement("Request", request), new XElement("Response", response));
        }

        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string supplier, bool success)
        {
            Append("BookingLog", traceId, eventType, message, detail, supplier, success);
        }

        static void Append(string log, string traceId, string eventType, string message, string detail, string supplier, bool success, params object[] more)
        {
            // XAttribute throws on a null value, so the attribute values are replaced with empty
            // strings, while element content may be null. The extra objects in more are added as
            // further children or attributes.
            XElement record = new XElement("Event",
                new XAttribute("Time", DateTime.Now.ToString("o")), new XAttribute("TraceId", traceId ?? string.Empty),
                new XAttribute("Type", eventType ?? string.Empty), new XAttribute("Supplier", supplier ?? string.Empty),
                new XAttribute("Success", success), new XElement("Message", message), new XElement("Detail", detail), more);
            // Creating the folder and appending happen under the same lock, so records from two
            // threads are never interleaved.
            lock (Sync)
            {
                string path = PathOf("Logs/" + log, ".log");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The record is written as indented XML followed by a newline, so the log is a run
                // of Event elements with no single root element.
                File.AppendAllText(path, record + Environment.NewLine);
            }
        }

        public static void InsertBookingDetail(string fileBookingId, string traceId, string supplier, string userName, string status, string request, string response, string bookRQ, string bookRS, string supplierName)
        {
            // The same empty-string rule for null attribute values applies here as in Append.
            XElement detail = new XElement("BookingDetail",
                new XAttribute("FileBookingId", fileBookingId ?? string.Empty), new XAttribute("TraceId", traceId ?? string.Empty),
                new XAttribute("Supplier", supplier ?? string.Empty), new XAttribute("SupplierName", supplierName ?? string.Empty),
                new XAttribute("UserName", userName ?? string.Empty), new XAttribute("Status", status ?? string.Empty),
                new XAttribute("Time", DateTime.Now.ToString("o")),
                new XElement("Request", request), new XElement("Response", response),
                new XElement("BookRQ", bookRQ), new XElement("BookRS", bookRS));
            // This gives Bookings/fileBookingId/BookingDetail.xml; a second call with the same id
            // overwrites it.
            SaveXml("Bookings/" + fileBookingId + "/BookingDetail", detail.ToString());
        }

        /// <summary>
        /// Copies every kept file whose path names the supplier and whose file name holds the
        /// trace id to Bookings/fileBookingId, keeping its path.
        /// </summary>
        public static void CopyLogsByTraceId(string traceId, string fileBookingId, string supplier)
        {
            string root = Root, target = Path.Combine(root, "Bookings", fileBookingId);
            // When nothing has been written yet there is no root folder and so nothing to copy.
            if (!Directory.Exists(root))
                return;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(root, file);
                // Both Contains checks are ordinal and case-sensitive, and the supplier may appear
                // anywhere in the relative path while the trace id must be in the file name. For
                // supplier "Travco" and trace "T1", Travco/Search_T1.xml is copied, but
                // Logs/Events.log is not. Any top-level entry whose name starts with "Bookings" is
                // skipped, so earlier copies are never copied again.
                if (relative.StartsWith("Bookings") || !relative.Contains(supplier) || !Path.GetFileName(file).Contains(traceId))
                    continue;
                string copy = Path.Combine(target, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // Overwrite is on, so calling this again refreshes copies that already exist.
                File.Copy(file, copy, true);
            }
        }

        public static string SerializeError(string message, string traceId)
        {
            // The result is the XML text of an Error element, with the same utf-16 declaration
            // that Serialize writes.
            return Common.Serialize(new Error { Message = message, TraceId = traceId });
        }
    }
}
