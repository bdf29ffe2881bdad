/*
 * Checks how PluginObjectNode.ConvertStringToXML splits a Reply element into node, parent, item
 * and item texts, and how APACommon.ReverseSpecialCharter turns marker characters back into
 * markup.
 */
using Automation.PluginAccessibility;
using Xunit;

namespace PluginAccessibility.Tests
{
    public class PluginObjectNodeTests
    {
        /// <summary>
        /// A single PluginObject with one id property, used as the node in both reply tests.
        /// </summary>
        const string Node = "<PluginObject><Properties><PluginObjectProperty Name=\"id\" Value=\"list\" /></Properties></PluginObject>";

        [Fact]
        public void ReplyGivesNodeParentItemAndItems()
        {
            string parent = "<PluginObject><Properties><PluginObjectProperty Name=\"id\" Value=\"form\" /></Properties></PluginObject>";
            string item = "<PluginObject><Properties><PluginObjectProperty Name=\"text\" Value=\"First\" /></Properties></PluginObject>";
            PluginObjectNode node = new PluginObjectNode();
            // The three PluginObject children are expected in order as node, parent and item. The
            // Text attributes of the Item elements become Items, in document order.
            node.ConvertStringToXML("<Reply>" + Node + parent + item + "<Items><Item Text=\"First\" /><Item Text=\"Second\" /></Items></Reply>");
            Assert.Equal("list", node.objNode.Properties[0].Value);
            Assert.Equal("form", node.objParent.Properties[0].Value);
            Assert.Equal("text", node.objItem.Properties[0].Name);
            Assert.Equal(new[] { "First", "Second" }, node.Items);
        }

        [Fact]
        public void ReplyWithOnlyANodeLeavesTheRestNull()
        {
            PluginObjectNode node = new PluginObjectNode();
            // A reply that holds only the node leaves the parent, the item and Items null rather
            // than empty.
            node.ConvertStringToXML("<Reply>" + Node + "</Reply>");
            Assert.Equal("id", node.objNode.Properties[0].Name);
            Assert.Null(node.objParent);
            Assert.Null(node.objItem);
            Assert.Null(node.Items);
        }

        [Fact]
        public void ReverseSpecialCharterRestoresMarkup()
        {
            // Traced character by character: ~ becomes <, ! becomes (, @ becomes ), # becomes >
            // and $ becomes a double quote, while a and b are unchanged.
            Assert.Equal("<a(b)>\"", new APACommon().ReverseSpecialCharter("~a!b@#$"));
        }
    }
}
