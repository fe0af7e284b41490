/*
 * Lets a SharePoint editor view and change a PrintDashboard web part's print button title, page
 * size, orientation and four page margins. CreateChildControls builds the whole panel through the
 * Create* helpers, which also give the control fields their instances. It then calls SyncChanges,
 * which copies the part's current values into those controls. ApplyChanges copies edited values
 * back to the part. Both call EnsureChildControls first because they read fields that exist only
 * after the panel is built. Margins are written and parsed with en-US number formatting, so the
 * decimal separator is always a dot.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.WebPartPages;
using System.Globalization;

namespace PrintDashboardWebPart
{
    public class PrinterSettingsToolPart : ToolPart 
    {
		#region Const definitions

		/// <summary>
		/// Both radio buttons get this group name, so checking one unchecks the other.
		/// </summary>
		protected const string Orientation = "Orientation";
		/// <summary>
		/// Accepts unsigned decimals with at most one dot and at least one digit, such as "2",
		/// "0.5", ".5" or "5.". Signs, commas and exponents are rejected.
		/// </summary>
		protected const string RegEx = @"^((\d*\.?\d+)|(\d+\.?\d*))$";
		protected const string ErrorMessage = "This property requires a decimal value.";

		#endregion Const definitions

		#region Protected Members

		/// <summary>
		/// These fields stay null until the matching Create* method runs during
		/// CreateChildControls.
		/// </summary>
		protected TextBox titlePrintButton;
		protected DropDownList papers;

		protected RadioButton portrait;
		protected RadioButton landscape;

		protected TextBox marginLeft;
		protected TextBox marginRight;
		protected TextBox marginTop;
		protected TextBox marginBottom;

		#endregion Protected Members

		#region Constructors

        public PrinterSettingsToolPart()
        {
            // Heading shown above this tool part in the tool pane.
            Title = "Settings";
		}

		#endregion Constructors

		#region ToolPart overrides

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			Controls.Add(GetToolPanel());
			// Fills the newly created controls from the web part so the pane opens with its stored
			// settings.
			SyncChanges();
		}
		
		/// <summary>
		/// Writes the control values back to the edited part and does nothing when the part is not
		/// a PrintDashboard.
		/// </summary>
		public override void ApplyChanges()
		{
			EnsureChildControls();

			PrintDashboard dashboard = this.WebPartToEdit as PrintDashboard;
			if (dashboard != null)
			{
				dashboard.TitlePrintButton = titlePrintButton.Text;
				// A DropDownList's Text is its selected value, so the chosen paper name is stored.
				dashboard.Paper = papers.Text;
				dashboard.Portrait = portrait.Checked;
				
				CultureInfo enUs = new CultureInfo("en-US");

				// Each margin is parsed independently. A box whose text does not parse, including
				// an empty one, leaves that margin at its previous value.
				decimal margin;
				if (decimal.TryParse(marginLeft.Text, NumberStyles.Number, enUs, out margin))
					dashboard.MarginLeft = margin;
				if (decimal.TryParse(marginRight.Text, NumberStyles.Number, enUs, out margin))
					dashboard.MarginRight = margin;
				if (decimal.TryParse(marginTop.Text, NumberStyles.Number, enUs, out margin))
					dashboard.MarginTop = margin;
				if (decimal.TryParse(marginBottom.Text, NumberStyles.Number, enUs, out margin))
					dashboard.MarginBottom = margin;
			}
		}

		public override void SyncChanges()
		{
			EnsureChildControls();

			PrintDashboard dashboard = this.WebPartToEdit as PrintDashboard;
			if (dashboard != null)
			{
				// The list is rebuilt on every sync, so earlier items are cleared first to avoid
				// duplicates.
				papers.Items.Clear();

				if (dashboard.papers != null)
				{
					// The paper names come as one '$'-separated string, and the loop stops before
					// the last piece. For example, "A4$Letter$" splits into {"A4","Letter",""},
					// and only "A4" and "Letter" are offered.
					string[] tmpPapers = dashboard.papers.Text.Split('$');
					for(int i=0; i < tmpPapers.Length-1; i++)
					{
						// Envelope sizes are not offered as page sizes.
						if (!IsEnvelopePaper(tmpPapers[i]))
							papers.Items.Add(tmpPapers[i]);
					}
				}
				
				// Selects the list item whose value equals the stored paper name.
				papers.Text = dashboard.Paper;
				titlePrintButton.Text = dashboard.TitlePrintButton;
				
				CultureInfo enUs = new CultureInfo("en-US");

				// en-US formatting gives a dot separator, for example 0.5m becomes "0.5". That
				// matches both RegEx and the en-US parse in ApplyChanges.
				marginLeft.Text = dashboard.MarginLeft.ToString(enUs);
				marginRight.Text = dashboard.MarginRight.ToString(enUs);
				marginTop.Text = dashboard.MarginTop.ToString(enUs);
				marginBottom.Text = dashboard.MarginBottom.ToString(enUs);

				// Both buttons are set explicitly because CreateOrientationControl checks portrait
				// by default.
				if (dashboard.Portrait)
				{
					portrait.Checked = true;
					landscape.Checked = false;
				}
				else
				{
					portrait.Checked = false;
					landscape.Checked = true;
				}
			} 
		}

		#endregion ToolPart overrides

		#region Private methods

        private bool IsEnvelopePaper(string paperName)
        {
            // Matches "envelope" or "env." anywhere in the name, ignoring case. For example,
            // "Envelope DL" and "Env. #10" count as envelopes, while "A4" does not.
            Regex checkForEnvelopePapers = new Regex(@"envelope|env\.",RegexOptions.IgnoreCase);
            if (checkForEnvelopePapers.IsMatch(paperName))
                return true;

            return false;
        }

		/// <summary>
		/// Stacks the four settings sections in a full-width table with a dotted separator row
		/// between each pair.
		/// </summary>
		private Control GetToolPanel()
		{
			Panel panel = new Panel();
			panel.CssClass = "ms-ToolPartSpasing";

            Table toolsTable = new Table();
            toolsTable.CellPadding = 0;
            toolsTable.CellSpacing = 0;
            toolsTable.Style[HtmlTextWriterStyle.BorderCollapse] = "collapse";
            toolsTable.Attributes.Add("width", "100%");

			toolsTable.Rows.Add(CreateTextPrintButtonControl());
			toolsTable.Rows.Add(CreateSeparator());
			toolsTable.Rows.Add(CreatePapersControl());
			toolsTable.Rows.Add(CreateSeparator());
			toolsTable.Rows.Add(CreateOrientationControl());
			toolsTable.Rows.Add(CreateSeparator());
			toolsTable.Rows.Add(CreateMarginsControl()); 

			panel.Controls.Add(toolsTable);

			return panel;
		}

		private TableRow CreateTextPrintButtonControl()
		{
			TableRow titleRow = new TableRow();
			TableCell titleCell = new TableCell();
			
			titleCell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Title print button:</b></div>"));
			titleCell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));
			// Creates the field that SyncChanges fills and ApplyChanges reads.
			titlePrintButton = new TextBox();
			titlePrintButton.CssClass = "UserInput";

			titleCell.Controls.Add(titlePrintButton);
			titleCell.Controls.Add(new LiteralControl("</nobr></div></div>"));

			titleRow.Cells.Add(titleCell);

			return titleRow;
		}

		private TableRow CreatePapersControl()
		{
			TableRow papersRow = new TableRow();
			TableCell papersCell = new TableCell();

			papersCell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Page size:</b></div>"));
			papersCell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));
			// Starts empty and gets its items in SyncChanges from the part's paper list.
			papers = new DropDownList();

			papersCell.Controls.Add(papers);
			papersCell.Controls.Add(new LiteralControl("</nobr></div></div>"));

			papersRow.Cells.Add(papersCell);

			return papersRow;
		}

		private TableRow CreateOrientationControl()
		{
			TableRow orientationRow = new TableRow();
			TableCell orientationCell = new TableCell();

			orientationCell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Orientation:</b></div>"));
			orientationCell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));
			portrait = new RadioButton();
			portrait.GroupName = Orientation;
			// Portrait is the default until SyncChanges applies the part's stored orientation.
			portrait.Checked = true;
			portrait.Text = "Portrait";

			orientationCell.Controls.Add(portrait);
			orientationCell.Controls.Add(new LiteralControl("</br>"));

			landscape = new RadioButton();
			landscape.GroupName = Orientation;
			landscape.Text = "Landscape";

			orientationCell.Controls.Add(landscape);

			orientationCell.Controls.Add(new LiteralControl("</nobr></div></div>"));

			orientationRow.Cells.Add(orientationCell);

			return orientationRow;
		}

		private TableRow CreateMarginsControl()
		{
			TableRow marginsRow = new TableRow();
			TableCell marginsCell = new TableCell();

			marginsCell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Margins:</b></div>"));
			marginsCell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));
			
			marginsCell.Controls.Add(new LiteralControl("<div>Left: </div>"));
			marginLeft = new TextBox();
			// The ID is required because the validator below finds its target through
			// ControlToValidate.
			marginLeft.ID = "MarginLeft";
			marginLeft.CssClass = "UserInput";
			marginLeft.Attributes["size"] = "5";
			// Five characters allow values up to a form like "12.25".
			marginLeft.MaxLength = 5;
			marginLeft.Style[HtmlTextWriterStyle.TextAlign] = "right";

			marginsCell.Controls.Add(marginLeft);
			marginsCell.Controls.Add(new LiteralControl(" inch(es)<br/>"));

			// Checks the box against RegEx and shows ErrorMessage in place when the text does not
			// match.
			RegularExpressionValidator rvLeft = new RegularExpressionValidator();
			rvLeft.ControlToValidate = marginLeft.ID;
			rvLeft.ValidationExpression = RegEx;
			rvLeft.Display = ValidatorDisplay.Dynamic;
			rvLeft.ErrorMessage = ErrorMessage;
			// Client script is off, so this check runs only on the server after postback.
			rvLeft.EnableClientScript = false;

			marginsCell.Controls.Add(rvLeft);

			marginsCell.Controls.Add(new LiteralControl("<div>Right: </div>"));
			marginRight = new TextBox();
			marginRight.ID = "MarginRight";
			marginRight.CssClass = "UserInput";
			marginRight.Attributes["size"] = "5";
			marginRight.MaxLength = 5;
			marginRight.Style[HtmlTextWriterStyle.TextAlign] = "right";

			marginsCell.Controls.Add(marginRight);
			marginsCell.Controls.Add(new LiteralControl(" inch(es)<br/>"));

			RegularExpressionValidator rvRight = new RegularExpressionValidator();
			rvRight.ControlToValidate = marginRight.ID;
			rvRight.ValidationExpression = RegEx;
			rvRight.Display = ValidatorDisplay.Dynamic;
			rvRight.ErrorMessage = ErrorMessage;
			rvRight.EnableClientScript = false;

			marginsCell.Controls.Add(rvRight);

			marginsCell.Controls.Add(new LiteralControl("<div>Top: </div>"));
			marginTop = new TextBox();
			marginTop.ID = "MarginTop";
			marginTop.CssClass = "UserInput";
			marginTop.Attributes["size"] = "5";
			marginTop.MaxLength = 5;
			marginTop.Style[HtmlTextWriterStyle.TextAlign] = "right";

			marginsCell.Controls.Add(marginTop);
			marginsCell.Controls.Add(new LiteralControl(" inch(es)<br/>"));

			RegularExpressionValidator rvTop = new RegularExpressionValidator();
			rvTop.ControlToValidate = marginTop.ID;
			rvTop.ValidationExpression = RegEx;
			rvTop.Display = ValidatorDisplay.Dynamic;
			rvTop.ErrorMessage = ErrorMessage;
			rvTop.EnableClientScript = false;

			marginsCell.Controls.Add(rvTop);

			marginsCell.Controls.Add(new LiteralControl("<div>Bottom: </div>"));
			marginBottom = new TextBox();
			marginBottom.ID = "MarginBottom";
			marginBottom.CssClass = "UserInput";
			marginBottom.Attributes["size"] = "5";
			marginBottom.MaxLength = 5;
			marginBottom.Style[HtmlTextWriterStyle.TextAlign] = "right";

			marginsCell.Controls.Add(marginBottom);
			marginsCell.Controls.Add(new LiteralControl(" inch(es)<br/>"));

			RegularExpressionValidator rvBottom = new RegularExpressionValidator();
			rvBottom.ControlToValidate = marginBottom.ID;
			rvBottom.ValidationExpression = RegEx;
			rvBottom.Display = ValidatorDisplay.Dynamic;
			rvBottom.ErrorMessage = ErrorMessage;
			rvBottom.EnableClientScript = false;

			marginsCell.Controls.Add(rvBottom);

			marginsCell.Controls.Add(new LiteralControl("</nobr></div></div>"));

			marginsRow.Cells.Add(marginsCell);

			return marginsRow;
		}

		private TableRow CreateSeparator()
		{
			TableRow menuSeparatorRow = new TableRow();
			TableCell menuSeparatorCell = new TableCell();
			
			// Empty div whose CSS class draws the dotted dividing line between sections.
			menuSeparatorCell.Controls.Add(new LiteralControl("<div class=\"UserDottedLine\"></div>"));
			menuSeparatorRow.Cells.Add(menuSeparatorCell);

			return menuSeparatorRow;
		}

		#endregion Private methods
	}
}
