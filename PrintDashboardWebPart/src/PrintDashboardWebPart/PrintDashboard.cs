/*
 * A SharePoint web part that holds print settings (button title, paper, orientation, four decimal
 * margins), which its PrinterSettingsToolPart edits, and adds a text box named papers as a child
 * control.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace PrintDashboardWebPart
{
    public class PrintDashboard : WebPart
    {
		#region Members

		internal TextBox papers;

		#endregion Members

		#region Properties

		public string TitlePrintButton { get; set; }

		public string Paper { get; set; }

		public bool Portrait { get; set; }

		public decimal MarginLeft { get; set; }

		public decimal MarginRight { get; set; }

		public decimal MarginTop { get; set; }

		public decimal MarginBottom { get; set; }

		#endregion Properties

		#region WebPart overrides

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			papers = new TextBox();
			// The fixed ID gives the box a predictable name within the web part's naming
			// container.
			papers.ID = "papers";
			Controls.Add(papers);
		}

		public override ToolPart[] GetToolParts()
		{
			return new ToolPart[] { new PrinterSettingsToolPart() };
		}

		#endregion WebPart overrides
	}
}
