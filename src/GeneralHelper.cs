/*
 * Turns query results into markup. A page template is loaded once from page.htm and then receives
 * an encoded title and ready-made body HTML. Tables and tiles encode each cell value, and Xml
 * writes rows as elements named after their columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace RenreNix
{
    // Renders the pages, fragments and XML documents that the Manager builds from its queries.
    public static class GeneralHelper
    {
        /// <summary>
        /// Set by InitGeneralHelper. Page needs it loaded first, because Replace on a null template
        /// throws.
        /// </summary>
        private static string pageTemplate;

        public static string InitGeneralHelper(string templatePath)
        {
            // Any read error, such as a missing page.htm, is returned as its message instead of
            // thrown, so an empty string means success.
            try
            {
                pageTemplate = File.ReadAllText(Path.Combine(templatePath, "page.htm"));
                return String.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// The title is placed before the body goes in, so a %TITLE% inside body HTML stays
        /// untouched.
        /// </summary>
        public static string Page(string title, string body) =>
            pageTemplate.Replace("%TITLE%", Encode(title)).Replace("%BODY%", body);

        /// <summary>
        /// Header names are written as given; only cell values are encoded.
        /// </summary>
        public static string Table(string[] columns, IEnumerable<object[]> rows) =>
            "<table><tr>" + string.Concat(columns.Select(c => "<th>" + c + "</th>")) + "</tr>" +
            string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(v => "<td>" + Encode(v) + "</td>")) + "</tr>")) +
            "</table>";

        public static string Tiles(IEnumerable<object[]> rows, int image, int name) =>
            string.Concat(rows.Select(r => "<div class=\"tile\"><img src=\"" + Encode(r[image]) + "\"/><p>" + Encode(r[name]) + "</p></div>"));

        public static string Xml(string root, string row, string[] columns, IEnumerable<object[]> rows)
        {
            XDocument document = new XDocument(new XDeclaration("1.0", null, null),
                new XElement(root, rows.Select(r => new XElement(row, columns.Select((c, i) => new XElement(c, r[i]))))));
            // The declaration is prepended because XDocument.ToString leaves it out.
            return document.Declaration + document.ToString();
        }

        /// <summary>
        /// The invariant culture keeps numbers and dates the same on any locale; null and DBNull
        /// both give an empty string.
        /// </summary>
        public static string Encode(object value) => WebUtility.HtmlEncode(Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}
