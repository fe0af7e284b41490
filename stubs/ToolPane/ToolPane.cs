// Plays SharePoint's tool pane (Debian's mono-xsp4 cannot start here): it shows the PrintDashboard
// web part's tool part as a page would, and posts name=value pairs back to it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using PrintDashboardWebPart;

namespace ToolPane
{
    public static class ToolPane
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: ToolPane.exe PAPERS [name=value ...]");
                return 1;
            }
            PrintDashboard dashboard = new PrintDashboard();
            ToolPart toolPart = Open(dashboard, args[0]);
            Console.WriteLine(Render(toolPart));
            if (args.Length == 1)
            {
                return 0;
            }

            NameValueCollection form = new NameValueCollection();
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new char[] { '=' }, 2);
                form[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            foreach (BaseValidator validator in Post(toolPart, form))
            {
                Console.WriteLine(validator.ControlToValidate + ": " + validator.ErrorMessage);
            }
            Console.WriteLine("TitlePrintButton: " + dashboard.TitlePrintButton);
            Console.WriteLine("Paper: " + dashboard.Paper);
            Console.WriteLine("Portrait: " + dashboard.Portrait);
            Console.WriteLine("MarginLeft: " + dashboard.MarginLeft);
            Console.WriteLine("MarginRight: " + dashboard.MarginRight);
            Console.WriteLine("MarginTop: " + dashboard.MarginTop);
            Console.WriteLine("MarginBottom: " + dashboard.MarginBottom);
            return 0;
        }

        // Puts the web part on a page with the browser's paper list posted into it, and hands its tool part the web part.
        public static ToolPart Open(WebPart webPart, string papers)
        {
            Page page = new Page();
            page.EnableEventValidation = false;
            HtmlForm form = new HtmlForm();
            page.Controls.Add(form);
            form.Controls.Add(webPart);

            Control papersBox = webPart.FindControl("papers");
            NameValueCollection post = new NameValueCollection();
            post[papersBox.UniqueID] = papers;
            ((IPostBackDataHandler)papersBox).LoadPostData(papersBox.UniqueID, post);

            ToolPart toolPart = webPart.GetToolParts()[0];
            toolPart.WebPartToEdit = webPart;
            form.Controls.Add(toolPart);
            toolPart.SyncChanges();
            // the page's PreRender step: until it has run, Mono renders every validator's message
            typeof(Control).GetMethod("PreRenderRecursiveInternal", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);
            return toolPart;
        }

        // Loads the posted form into the tool part's controls, runs its validators and applies the changes; returns the failing validators.
        public static List<BaseValidator> Post(ToolPart toolPart, NameValueCollection form)
        {
            List<BaseValidator> validators = new List<BaseValidator>();
            LoadPostData(toolPart, form, validators);
            List<BaseValidator> failing = new List<BaseValidator>();
            foreach (BaseValidator validator in validators)
            {
                // Validators run one by one here instead of through Page.Validate, so the page is
                // never marked validated; in ASP.NET, reading Page.IsValid before validation
                // throws.
                validator.Validate();
                if (!validator.IsValid)
                {
                    failing.Add(validator);
                }
            }
            toolPart.ApplyChanges();
            return failing;
        }

        public static string Render(Control control)
        {
            StringWriter writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        static void LoadPostData(Control control, NameValueCollection form, List<BaseValidator> validators)
        {
            if (control is BaseValidator)
            {
                validators.Add((BaseValidator)control);
            }
            IPostBackDataHandler handler = control as IPostBackDataHandler;
            if (handler != null)
            {
                // LoadPostData's return value is ignored here, so RaisePostDataChangedEvent is
                // never called, unlike ASP.NET's page, which raises it for each control that
                // reports a change; TextChanged or CheckedChanged handlers in the tool part do not
                // run.
                handler.LoadPostData(control.UniqueID, form);
            }
            foreach (Control child in control.Controls)
            {
                LoadPostData(child, form, validators);
            }
        }
    }
}
