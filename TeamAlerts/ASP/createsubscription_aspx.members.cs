/*
 * Builds a TemplateField whose item template comes from BuildFieldsNameTemplate and whose header
 * and item styles are set by their build methods; its header text passes through the pass-through
 * StringDecoder.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ASP
{
    public partial class createsubscription_aspx
    {
        private TemplateField BuildFieldsNameField()
        {
            TemplateField field = new TemplateField();
            field.ItemTemplate = new CompiledBindableTemplateBuilder(new BuildTemplateMethod(BuildFieldsNameTemplate), null);
            field.HeaderText = StringDecoder.Default.Decode("");
            BuildFieldsNameHeaderStyle(field.HeaderStyle);
            BuildFieldsNameItemStyle(field.ItemStyle);
            return field;
        }
    }
}
