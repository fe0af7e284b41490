/*
 * Drives the printer settings tool part through the ToolPane helpers: Open binds it to a dashboard
 * with a posted paper list, Render gives its HTML, and Post submits form values and returns the
 * validators that failed. The first test checks the rendered form against the dashboard and that
 * posted values are written back. The second checks that a bad margin fails only its own validator
 * while the other fields still apply.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.WebPartPages;
using PrintDashboardWebPart;
using Xunit;

namespace PPSPrint.Tests
{
    public class PrinterSettingsToolPartTests
    {
        /// <summary>
        /// Each paper name ends in '$'; Envelope #10 is included to show that envelopes are left
        /// out of the rendered list.
        /// </summary>
        const string Papers = "Letter$A4$Envelope #10$Legal$";

        static PrintDashboard Dashboard()
        {
            PrintDashboard dashboard = new PrintDashboard();
            dashboard.TitlePrintButton = "Print";
            dashboard.Paper = "A4";
            dashboard.Portrait = true;
            dashboard.MarginTop = 0.75m;
            return dashboard;
        }

        [Fact]
        public void ShowsPostedPapersWithoutEnvelopesAndAppliesPostedSettings()
        {
            PrintDashboard dashboard = Dashboard();
            ToolPart toolPart = ToolPane.ToolPane.Open(dashboard, Papers);
            string html = ToolPane.ToolPane.Render(toolPart);

            Assert.Equal(new[] { "Letter", "A4", "Legal" }, Regex.Matches(html, "<option[^>]*>([^<]*)</option>")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
            Assert.Matches("<option selected=\"selected\" value=\"A4\">", html);
            Assert.Matches("value=\"Print\"", html);
            Assert.Matches("value=\"0.75\"[^>]*name=\"MarginTop\"", html);
            Assert.Matches("checked=\"checked\" /><label for=\"\\w+\">Portrait", html);
            Assert.DoesNotContain("requires", html);

            NameValueCollection form = new NameValueCollection();
            // The title text box and the paper list have generated names, so they are read from
            // the HTML; the orientation value is copied from the Landscape radio button.
            form[Regex.Match(html, "Title print button:.*?name=\"(\\w+)\"").Groups[1].Value] = "Print now";
            form[Regex.Match(html, "<select name=\"(\\w+)\"").Groups[1].Value] = "Legal";
            form["Orientation"] = Regex.Match(html, "value=\"(\\w+)\" /><label for=\"\\w+\">Landscape").Groups[1].Value;
            form["MarginLeft"] = "1.25";
            // A value with no leading digit must still parse, here to 0.5.
            form["MarginRight"] = ".5";
            form["MarginTop"] = "2";
            form["MarginBottom"] = "0";

            Assert.Empty(ToolPane.ToolPane.Post(toolPart, form));
            Assert.Equal("Print now", dashboard.TitlePrintButton);
            Assert.Equal("Legal", dashboard.Paper);
            Assert.False(dashboard.Portrait);
            Assert.Equal(new[] { 1.25m, 0.5m, 2m, 0m }, new[] { dashboard.MarginLeft, dashboard.MarginRight, dashboard.MarginTop, dashboard.MarginBottom });
        }

        [Fact]
        public void MarginThatIsNotDecimalFailsItsValidatorAndKeepsTheMargin()
        {
            PrintDashboard dashboard = Dashboard();
            ToolPart toolPart = ToolPane.ToolPane.Open(dashboard, Papers);
            NameValueCollection form = new NameValueCollection();
            form["MarginTop"] = "abc";
            form["MarginLeft"] = "1.5";

            var failing = ToolPane.ToolPane.Post(toolPart, form);

            Assert.Equal("MarginTop", Assert.Single(failing).ControlToValidate);
            Assert.Equal("This property requires a decimal value.", failing[0].ErrorMessage);
            // The unparseable top margin keeps the 0.75 set by Dashboard(), while the valid left
            // margin is still applied.
            Assert.Equal(0.75m, dashboard.MarginTop);
            Assert.Equal(1.5m, dashboard.MarginLeft);
        }
    }
}
