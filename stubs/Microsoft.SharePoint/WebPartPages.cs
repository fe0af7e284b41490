// Stand-in for SharePoint's web part classes: only the WebPart and ToolPart members that the project calls.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : Panel, INamingContainer
    {
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[0];
        }
    }

    public abstract class ToolPart : WebControl
    {
        public string Title { get; set; }

        public WebPart WebPartToEdit { get; set; }

        public abstract void ApplyChanges();

        public abstract void SyncChanges();
    }
}
