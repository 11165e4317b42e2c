/*
 * Tests for MetadataDiff, which compares an old and a new XML element and writes each difference
 * as an HTML table row or as plain text. The shared Load helper returns the document element of
 * parsed XML. The tests check exact output text and that the returned row count matches the rows
 * written.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ObjectDiffLib;
using Xunit;

namespace Tests.ObjectDiffLib
{
    public class MetadataDiffTests
    {
        private const string OldObject =
            "<Sound name=\"S1\" folder=\"A\"><Volume value=\"0\"/><Pitch>1</Pitch>" +
            "<Items><Item>a</Item><Item>b</Item></Items><Gone>x</Gone></Sound>";
        private const string NewObject =
            "<Sound name=\"S1\" folder=\"B\"><Volume value=\"-3\"/><Pitch>2 &amp; 3</Pitch>" +
            "<Items><Item>a</Item><Item>c</Item><Item>d</Item></Items><Added>y</Added></Sound>";

        private static XmlNode Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void CompareXmlObjects_WritesOneRowPerDifference()
        {
            var sb = new StringBuilder();
            // Attribute differences come first and are named by attribute name alone, so Volume's
            // value change shows as value. Element rows use a slash path, list items are compared
            // by position, and the text is HTML-escaped, as 2 &amp; 3 shows.
            var rows = MetadataDiff.CompareXmlObjects(Load(OldObject), Load(NewObject), sb, string.Empty);

            // A removed element gets one value cell and a name ending in removed; an added one or
            // an extra list item gets Not Available in the old column.
            Assert.Equal(
                "<tr><td>folder</td><td>A</td><td>B</td></tr>" +
                "<tr><td>value</td><td>0</td><td>-3</td></tr>" +
                "<tr><td>Pitch</td><td>1</td><td>2 &amp; 3</td></tr>" +
                "<tr><td>Items/Item</td><td>b</td><td>c</td></tr>" +
                "<tr><td>Items/Item</td><td>Not Available</td><td>d</td></tr>" +
                "<tr><td>Gone removed</td><td>x</td></tr>" +
                "<tr><td>Added</td><td>Not Available</td><td>y</td></tr>", sb.ToString());
            Assert.Equal(7, rows);
        }

        [Fact]
        public void CompareAttributes_ChangedRemovedAndAddedRows_KeepValuesInTheirColumns()
        {
            var sb = new StringBuilder();
            // Attribute a is unchanged and writes no row; b changed, c removed and d added give
            // three rows.
            var rows = MetadataDiff.CompareAttributes(Load("<S a=\"1\" b=\"2\" c=\"3\"/>"), Load("<S a=\"1\" b=\"5\" d=\"4\"/>"), sb);

            Assert.Equal(
                "<tr><td>b</td><td>2</td><td>5</td></tr>" +
                "<tr><td>c removed</td><td>3</td></tr>" +
                "<tr><td>d</td><td>Not Available</td><td>4</td></tr>", sb.ToString());
            Assert.Equal(3, rows);
        }

        [Fact]
        public void CompareAttributes_PrefixedAttributeOnBothSides_IsOneChangedRow()
        {
            var sb = new StringBuilder();
            // A prefixed attribute is matched and named by its local name, so the same attribute
            // on both sides gives one changed row headed a.
            var rows = MetadataDiff.CompareAttributes(Load("<S xmlns:x=\"urn:x\" x:a=\"1\"/>"), Load("<S xmlns:x=\"urn:x\" x:a=\"2\"/>"), sb);

            Assert.Equal("<tr><td>a</td><td>1</td><td>2</td></tr>", sb.ToString());
            Assert.Equal(1, rows);
        }

        [Fact]
        public void GetChangedValues_ListsLatestValuesAndTheLastChangedParent()
        {
            XmlNode parent = null;
            // GetChangedValues writes plain, unescaped name = value lines with the newest value. A
            // blank line follows the list items and ends the text.
            var text = MetadataDiff.GetChangedValues(
                Load("<S><Pitch>1</Pitch><Items><Item>a</Item><Item>b</Item></Items><Gone>x</Gone></S>"),
                Load("<S><Pitch>2 &amp; 3</Pitch><Items><Item>a</Item><Item>c</Item><Item>d</Item></Items><Added>y</Added></S>"), ref parent);

            Assert.Equal(new[] { "Pitch = 2 & 3", "Item = c", "Item = d", "", "Gone removed", "Added = y", "" }, Regex.Split(text, "\r?\n"));
            // The ref parameter comes back as Items, the element whose children changed, not the
            // root.
            Assert.Equal("Items", parent.Name);
        }
    }
}
