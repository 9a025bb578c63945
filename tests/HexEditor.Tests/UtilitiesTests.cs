using System.Xml;
using Xunit;

namespace CydeRix.Tests
{
    public class UtilitiesTests
    {
        // Each literal must select the mode whose name it quotes, as the catalogue lookups do.
        [Theory]
        [InlineData("Rapid fire")]
        [InlineData("Dragon's breath")]
        [InlineData("Dragon's \"breath\"")]
        public void GetXpathString_QuotesANameThatXPathMatches(string name)
        {
            var catalogue = new XmlDocument();
            var root = catalogue.AppendChild(catalogue.CreateElement("root"));
            var mode = (XmlElement)root.AppendChild(catalogue.CreateElement("mode"));
            mode.SetAttribute("name", name);

            Assert.Same(mode, catalogue.SelectSingleNode("/root/mode[@name=" + Utilities.GetXpathString(name) + "]"));
        }
    }
}
