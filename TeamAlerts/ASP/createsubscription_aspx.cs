/*
 * Builds this subscription-creation page's control tree and renders it. On first construction, it
 * stores a string resource and six file-dependency paths in static fields shared by all instances.
 * FrameworkInitialize points each instance at that resource and calls BuildPageTree, which sets
 * the master page and registers two content templates. The main template creates the form
 * controls, stores them in page fields, and hooks some of their events to page handlers.
 * RenderMainContent then interleaves slices of the resource string with those controls by child
 * index, so the order in which BuildMainContent adds children must match the indexes the renderer
 * reads.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ASP {
    
    
    /// <summary> 
    ///createsubscription_aspx class.
    ///</summary>
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public partial class createsubscription_aspx : global::CreateSubscription, System.Web.IHttpHandler {

        /// <summary>
        /// Guards the one-time setup of the two static fields below. Because they are static, every
        /// instance of this page type shares them once the flag is set.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// Handle returned by ReadStringResource. FrameworkInitialize passes it to
        /// SetStringResourcePointer, and the offsets in RenderMainContent index into it.
        /// </summary>
        private static object stringResource;
        /// <summary>
        /// Wrapped form of the six dependency paths, registered on every instance in
        /// FrameworkInitialize. Entry 1 decodes from the same encoded text as the MasterPageFile
        /// set in BuildPageTree.
        /// </summary>
        private static object fileDependencies;

        /// <summary>
        /// Sets the app-relative virtual path on every instance. Only the first instance to see
        /// initialized as false reads the resource and builds the dependency list.
        /// </summary>
        public createsubscription_aspx() {
            this.AppRelativeVirtualPath = StringDecoder.Default.Decode("");
            if (!initialized) {
                stringResource = this.ReadStringResource();
                // The array length of 6 must match the six assignments below, indexes 0 through 5.
                string[] dependencies = new string[6];
                dependencies[0] = StringDecoder.Default.Decode("");
                dependencies[1] = StringDecoder.Default.Decode("fayVJ5v6x+XnM0reiywn/Yhp7w==");
                dependencies[2] = StringDecoder.Default.Decode("");
                dependencies[3] = StringDecoder.Default.Decode("fayHAJc4w77t/3h31EFcimSG8wLcUukSHLPfPg==");
                dependencies[4] = StringDecoder.Default.Decode("");
                dependencies[5] = StringDecoder.Default.Decode("faygLE7MMiEr9vF/lcXmHT7m47cdcZEOPK33Baw=");
                // Converts the plain path array into the wrapped object that
                // AddWrappedFileDependencies consumes later, in FrameworkInitialize.
                fileDependencies = GetWrappedFileDependencies(dependencies);
                // Set only after both static fields are assigned. If ReadStringResource or the
                // wrapping throws, the flag stays false and the next instance repeats the setup.
                initialized = true;
            }
            // Sets the request's script timeout, measured in seconds, again each time a page
            // instance is constructed.
            Server.ScriptTimeout = 30000000;
        }

        /// <summary>
        /// Template method for the first content placeholder registered in BuildPageTree. It adds a
        /// single literal control to the container it is given.
        /// </summary>
        private void BuildLiteralContent(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("6rFletGHE0JSCwvLpSO8HRI4aFooHLN9uYj25A56sSaxcJiWodEemUuEPuFeCRvKNZmWcR7pJrQldmbrTm8NczDowt47opCnuD97tJG5zrXHTLNEzFGbXmI=")));
        }

        /// <summary>
        /// Creates the query-builder user control and stores it in XPathBuilderControl1.
        /// InitializeAsUserControl runs against this page before the ID is set. BuildingCompleted
        /// is routed to GetGeneratedXPath, and SelectedProjectChanged is routed to
        /// SetCurrentProject.
        /// </summary>
        private xpathbuildercontrol_ascx BuildXPathBuilderControl1() {
            xpathbuildercontrol_ascx builder = new xpathbuildercontrol_ascx();
            this.XPathBuilderControl1 = builder;
            builder.InitializeAsUserControl(this.Page);
            builder.ID = StringDecoder.Default.Decode("l/2TbRmSVOkYEN6qF4yZn17GlI8=");
            builder.BuildingCompleted += new global::XPathBuilderControl.ButtonClickDelegate(GetGeneratedXPath);
            builder.SelectedProjectChanged += new global::XPathBuilderControl.ButtonClickDelegate(SetCurrentProject);
            return builder;
        }

        /// <summary>
        /// First option of the format drop-down. BuildFormatItems adds it first, so its selected
        /// index is 0.
        /// </summary>
        private ListItem BuildFormatItem1() {
            ListItem item = new ListItem();
            item.Value = StringDecoder.Default.Decode("ssriRkv91BiG");
            item.Text = StringDecoder.Default.Decode("sgruZvIHgRT7Y/k=");
            return item;
        }

        /// <summary>
        /// Second format option, at index 1. Both its Value and Text are set from decoded strings.
        /// </summary>
        private ListItem BuildFormatItem2() {
            ListItem item = new ListItem();
            item.Value = StringDecoder.Default.Decode("");
            item.Text = StringDecoder.Default.Decode("");
            return item;
        }

        /// <summary>
        /// Third format option, at index 2.
        /// </summary>
        private ListItem BuildFormatItem3() {
            ListItem item = new ListItem();
            item.Value = StringDecoder.Default.Decode("oOxkNw==");
            item.Text = StringDecoder.Default.Decode("oAyEtw==");
            return item;
        }

        /// <summary>
        /// Adds the three format options in a fixed order, and that order sets each option's index
        /// in ddlFormat.
        /// </summary>
        private void BuildFormatItems(ListItemCollection items) {
            items.Add(BuildFormatItem1());
            items.Add(BuildFormatItem2());
            items.Add(BuildFormatItem3());
        }

        /// <summary>
        /// Creates the format drop-down and stores it in ddlFormat. AutoPostBack is true, so a
        /// change of selection in the browser posts the form back. The server then raises
        /// SelectedIndexChanged, which is wired here to ddlFormat_SelectedIndexChanged.
        /// </summary>
        private DropDownList BuildDdlFormat() {
            DropDownList list = new DropDownList();
            ddlFormat = list;
            list.TemplateControl = this;
            list.ApplyStyleSheetSkin(this);
            list.CssClass = StringDecoder.Default.Decode("");
            list.ID = "ddlFormat";
            ((IAttributeAccessor)list).SetAttribute(StringDecoder.Default.Decode("jM1iRuk/NFE="), StringDecoder.Default.Decode("oOaFCE52I0UWLheEQuuTyBRWW4tO4hI="));
            ((IAttributeAccessor)list).SetAttribute(StringDecoder.Default.Decode(""), StringDecoder.Default.Decode("oOaFCE52I0UWLheEQuuTyBRWW4tO4hI="));
            list.AutoPostBack = true;
            BuildFormatItems(list.Items);
            list.SelectedIndexChanged += new EventHandler(ddlFormat_SelectedIndexChanged);
            return list;
        }

        /// <summary>
        /// Creates the service URL box and stores it in txtServiceUrl. It is 50 percent of its
        /// container's width. MaxLength 2000 is rendered as the single-line input's maxlength
        /// attribute, which limits typing in the browser.
        /// </summary>
        private TextBox BuildTxtServiceUrl() {
            TextBox textBox = new TextBox();
            txtServiceUrl = textBox;
            textBox.TemplateControl = this;
            textBox.ApplyStyleSheetSkin(this);
            textBox.ID = StringDecoder.Default.Decode("g91sZrOyVpTrcVEklg==");
            textBox.CssClass = StringDecoder.Default.Decode("g+dl6w==");
            textBox.Width = new Unit(50d, UnitType.Percentage);
            textBox.MaxLength = 2000;
            return textBox;
        }

        /// <summary>
        /// Recipient option with only Text set. A ListItem with no Value reports its Text as its
        /// Value.
        /// </summary>
        private ListItem BuildRecipientItem1() {
            ListItem item = new ListItem();
            item.Text = "By alert name";
            return item;
        }

        /// <summary>
        /// Second recipient option, also Text-only, so its value equals its displayed text.
        /// </summary>
        private ListItem BuildRecipientItem2() {
            ListItem item = new ListItem();
            item.Text = "By alert Id";
            return item;
        }

        /// <summary>
        /// Third recipient option, marked Selected, so the radio list starts with this choice
        /// checked.
        /// </summary>
        private ListItem BuildRecipientItem3() {
            ListItem item = new ListItem();
            item.Selected = true;
            item.Text = "Query Previewer";
            return item;
        }

        /// <summary>
        /// Adds the recipient options in order, so the choices occupy indexes 0, 1 and 2 in that
        /// order.
        /// </summary>
        private void BuildRecipientItems(ListItemCollection items) {
            items.Add(BuildRecipientItem1());
            items.Add(BuildRecipientItem2());
            items.Add(BuildRecipientItem3());
        }

        /// <summary>
        /// Creates the recipient radio list and stores it in rdlRecipients, fixed at 140 pixels
        /// wide. No AutoPostBack or change handler is set here, so choosing an option raises no
        /// postback of its own.
        /// </summary>
        private RadioButtonList BuildRdlRecipients() {
            RadioButtonList list = new RadioButtonList();
            rdlRecipients = list;
            list.TemplateControl = this;
            list.ApplyStyleSheetSkin(this);
            list.ID = StringDecoder.Default.Decode("geUy0+2GijUEFcpE7g==");
            list.CssClass = StringDecoder.Default.Decode("");
            list.Width = new Unit(140d, UnitType.Pixel);
            ((IAttributeAccessor)list).SetAttribute(StringDecoder.Default.Decode(""), StringDecoder.Default.Decode(""));
            BuildRecipientItems(list.Items);
            return list;
        }

        /// <summary>
        /// Header checkbox for the groups grid's selection column. It is not stored in a page
        /// field, and a new instance is made each time the header template is instantiated.
        /// </summary>
        private CheckBox BuildGroupsHeaderCheckBox() {
            CheckBox checkBox = new CheckBox();
            checkBox.TemplateControl = this;
            checkBox.ApplyStyleSheetSkin(this);
            checkBox.ID = StringDecoder.Default.Decode("");
            ((IAttributeAccessor)checkBox).SetAttribute(StringDecoder.Default.Decode(""), StringDecoder.Default.Decode(""));
            return checkBox;
        }

        /// <summary>
        /// Header template for the groups selection column: a literal, the checkbox, then another
        /// literal.
        /// </summary>
        private void BuildGroupsHeaderTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildGroupsHeaderCheckBox());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        /// <summary>
        /// Row checkbox for the groups grid, made once per row. Repeating the same ID on every row
        /// is allowed because each GridView row is its own naming container. This checkbox decodes
        /// from the same ID text as the fields grid's row checkbox.
        /// </summary>
        private CheckBox BuildGroupsItemCheckBox() {
            CheckBox checkBox = new CheckBox();
            checkBox.TemplateControl = this;
            checkBox.ApplyStyleSheetSkin(this);
            checkBox.ID = StringDecoder.Default.Decode("kMseG5Pi0YpjJMA=");
            return checkBox;
        }

        /// <summary>
        /// Item template for the groups selection column. The checkbox sits between two literals.
        /// </summary>
        private void BuildGroupsItemTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildGroupsItemCheckBox());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        private void BuildGroupsSelectHeaderStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Center;
        }

        private void BuildGroupsSelectItemStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Center;
        }

        /// <summary>
        /// Selection column for the groups grid. The header uses a plain compiled template. The
        /// item template is bindable, but its value extractor is null, so no two-way bound values
        /// are pulled back from the row.
        /// </summary>
        private TemplateField BuildGroupsSelectField() {
            TemplateField field = new TemplateField();
            field.HeaderTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildGroupsHeaderTemplate));
            field.ItemTemplate = new CompiledBindableTemplateBuilder(new BuildTemplateMethod(BuildGroupsItemTemplate), null);
            BuildGroupsSelectHeaderStyle(field.HeaderStyle);
            BuildGroupsSelectItemStyle(field.ItemStyle);
            return field;
        }

        /// <summary>
        /// Name label for each groups row. Its text is filled only when the row data-binds, through
        /// BindGroupsNameLabel.
        /// </summary>
        private Label BuildGroupsNameLabel() {
            Label label = new Label();
            label.TemplateControl = this;
            label.ApplyStyleSheetSkin(this);
            label.ID = StringDecoder.Default.Decode("i9ewUH41+HGZ/Qya");
            label.DataBinding += new EventHandler(BindGroupsNameLabel);
            return label;
        }

        /// <summary>
        /// Runs when a groups row binds. The label's binding container is the row, and the row's
        /// DataItem is cast to Identity. Every item bound to grdGroups must therefore be an
        /// Identity, or this cast throws InvalidCastException. The label shows the identity's
        /// DisplayName.
        /// </summary>
        public void BindGroupsNameLabel(object sender, EventArgs e) {
            Label label = (Label)sender;
            IDataItemContainer container = (IDataItemContainer)label.BindingContainer;
            label.Text = Convert.ToString(((Microsoft.TeamFoundation.Server.Identity)container.DataItem).DisplayName, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Item template for the groups name column. The label sits between two literals.
        /// </summary>
        private void BuildGroupsNameTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildGroupsNameLabel());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        private void BuildGroupsNameHeaderStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Left;
        }

        private void BuildGroupsNameItemStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Left;
        }

        /// <summary>
        /// Name column for the groups grid. It sets a sort expression, which the grid supplies in
        /// its sorting event when sorting is enabled and a user clicks that header.
        /// </summary>
        private TemplateField BuildGroupsNameField() {
            TemplateField field = new TemplateField();
            field.ItemTemplate = new CompiledBindableTemplateBuilder(new BuildTemplateMethod(BuildGroupsNameTemplate), null);
            field.HeaderText = StringDecoder.Default.Decode("");
            field.SortExpression = StringDecoder.Default.Decode("rvBo");
            BuildGroupsNameHeaderStyle(field.HeaderStyle);
            BuildGroupsNameItemStyle(field.ItemStyle);
            return field;
        }

        /// <summary>
        /// Column order is fixed here: the selection checkbox is column 0 and the name is column 1.
        /// Because AutoGenerateColumns is false in BuildGrdGroups, these are the grid's only
        /// columns.
        /// </summary>
        private void BuildGroupsColumns(DataControlFieldCollection columns) {
            columns.Add(BuildGroupsSelectField());
            columns.Add(BuildGroupsNameField());
        }

        /// <summary>
        /// Header background of light gray, from RGB 222, 222, 221. BuildFieldsGridHeaderStyle uses
        /// the same color.
        /// </summary>
        private void BuildGroupsGridHeaderStyle(TableItemStyle style) {
            style.BackColor = System.Drawing.Color.FromArgb(222, 222, 221);
        }

        /// <summary>
        /// Creates the groups grid and stores it in grdGroups. PageSize 5 only takes effect when
        /// paging is enabled, and this builder does not set AllowPaging. AutoGenerateColumns is
        /// false, so only the columns from BuildGroupsColumns appear.
        /// </summary>
        private GridView BuildGrdGroups() {
            GridView grid = new GridView();
            grdGroups = grid;
            grid.TemplateControl = this;
            grid.ApplyStyleSheetSkin(this);
            grid.ID = "grdGroups";
            grid.AutoGenerateColumns = false;
            grid.CellPadding = 1;
            grid.PageSize = 5;
            grid.BorderWidth = new Unit(0d, UnitType.Pixel);
            grid.CellSpacing = 2;
            grid.Width = new Unit(400d, UnitType.Pixel);
            BuildGroupsColumns(grid.Columns);
            BuildGroupsGridHeaderStyle(grid.HeaderStyle);
            return grid;
        }

        /// <summary>
        /// Header checkbox for the fields grid. Unlike the groups header checkbox, it carries a
        /// non-empty ID and a non-empty attribute pair.
        /// </summary>
        private CheckBox BuildFieldsHeaderCheckBox() {
            CheckBox checkBox = new CheckBox();
            checkBox.TemplateControl = this;
            checkBox.ApplyStyleSheetSkin(this);
            checkBox.ID = StringDecoder.Default.Decode("kMseG5Pi0YpjAMj2");
            ((IAttributeAccessor)checkBox).SetAttribute(StringDecoder.Default.Decode("jM1iQvm+rA=="), StringDecoder.Default.Decode("sMvEw9t1mDg7KWQDsZGtd6466zEv"));
            return checkBox;
        }

        /// <summary>
        /// Header template for the fields selection column: a literal, the checkbox, then another
        /// literal.
        /// </summary>
        private void BuildFieldsHeaderTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildFieldsHeaderCheckBox());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        /// <summary>
        /// Row checkbox for the fields grid, made once per row. Its ID matches the groups grid's
        /// row checkbox, which is allowed because the two grids and their rows are separate naming
        /// containers.
        /// </summary>
        private CheckBox BuildFieldsItemCheckBox() {
            CheckBox checkBox = new CheckBox();
            checkBox.TemplateControl = this;
            checkBox.ApplyStyleSheetSkin(this);
            checkBox.ID = StringDecoder.Default.Decode("kMseG5Pi0YpjJMA=");
            return checkBox;
        }

        /// <summary>
        /// Item template for the fields selection column, built with the same literal, checkbox,
        /// literal pattern as the groups grid.
        /// </summary>
        private void BuildFieldsItemTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildFieldsItemCheckBox());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        private void BuildFieldsSelectHeaderStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Center;
        }

        private void BuildFieldsSelectItemStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Center;
        }

        /// <summary>
        /// Selection column for the fields grid, with centered header and item cells. The bindable
        /// item template has a null extractor, as in the groups grid.
        /// </summary>
        private TemplateField BuildFieldsSelectField() {
            TemplateField field = new TemplateField();
            field.HeaderTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildFieldsHeaderTemplate));
            field.ItemTemplate = new CompiledBindableTemplateBuilder(new BuildTemplateMethod(BuildFieldsItemTemplate), null);
            BuildFieldsSelectHeaderStyle(field.HeaderStyle);
            BuildFieldsSelectItemStyle(field.ItemStyle);
            return field;
        }

        /// <summary>
        /// Name label for each fields row. Its text is set when the row binds, through
        /// BindFieldsNameLabel.
        /// </summary>
        private Label BuildFieldsNameLabel() {
            Label label = new Label();
            label.TemplateControl = this;
            label.ApplyStyleSheetSkin(this);
            label.ID = StringDecoder.Default.Decode("");
            label.DataBinding += new EventHandler(BindFieldsNameLabel);
            return label;
        }

        /// <summary>
        /// Runs when a fields row binds. Unlike the groups binder, it calls ToString on the row's
        /// DataItem, so any item type can be shown. A null item would throw NullReferenceException.
        /// </summary>
        public void BindFieldsNameLabel(object sender, EventArgs e) {
            Label label = (Label)sender;
            IDataItemContainer container = (IDataItemContainer)label.BindingContainer;
            label.Text = container.DataItem.ToString();
        }

        private void BuildFieldsNameTemplate(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildFieldsNameLabel());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        private void BuildFieldsNameHeaderStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Left;
        }

        private void BuildFieldsNameItemStyle(TableItemStyle style) {
            style.HorizontalAlign = HorizontalAlign.Left;
        }

        /// <summary>
        /// Fixes the fields grid's column order: selection checkbox first, name second.
        /// </summary>
        private void BuildFieldsColumns(DataControlFieldCollection columns) {
            columns.Add(BuildFieldsSelectField());
            columns.Add(BuildFieldsNameField());
        }

        private void BuildFieldsGridHeaderStyle(TableItemStyle style) {
            style.BackColor = System.Drawing.Color.FromArgb(222, 222, 221);
        }

        /// <summary>
        /// Creates the fields grid and stores it in grdFields. It has the same layout as the groups
        /// grid but no PageSize setting.
        /// </summary>
        private GridView BuildGrdFields() {
            GridView grid = new GridView();
            grdFields = grid;
            grid.TemplateControl = this;
            grid.ApplyStyleSheetSkin(this);
            grid.ID = "grdFields";
            grid.AutoGenerateColumns = false;
            grid.CellPadding = 1;
            grid.BorderWidth = new Unit(0d, UnitType.Pixel);
            grid.CellSpacing = 2;
            grid.Width = new Unit(400d, UnitType.Pixel);
            BuildFieldsColumns(grid.Columns);
            BuildFieldsGridHeaderStyle(grid.HeaderStyle);
            return grid;
        }

        /// <summary>
        /// Creates the e-mail box and stores it in txtEmail. MultiLine renders a textarea, 400 by
        /// 50 pixels, with a rows attribute of 50.
        /// </summary>
        private TextBox BuildTxtEmail() {
            TextBox textBox = new TextBox();
            txtEmail = textBox;
            textBox.TemplateControl = this;
            textBox.ApplyStyleSheetSkin(this);
            textBox.ID = StringDecoder.Default.Decode("g91sWM8XSeo=");
            textBox.CssClass = StringDecoder.Default.Decode("");
            textBox.Width = new Unit(400d, UnitType.Pixel);
            textBox.Height = new Unit(50d, UnitType.Pixel);
            textBox.TextMode = TextBoxMode.MultiLine;
            textBox.Rows = 50;
            return textBox;
        }

        /// <summary>
        /// Creates the error label and stores it in lblError. It starts hidden and red, so other
        /// code must set Visible to true, and usually Text as well, for it to appear.
        /// </summary>
        private Label BuildLblError() {
            Label label = new Label();
            lblError = label;
            label.TemplateControl = this;
            label.ApplyStyleSheetSkin(this);
            label.ID = StringDecoder.Default.Decode("i9ewUn4UeCQ=");
            label.Text = StringDecoder.Default.Decode("eNanydXxyg==");
            label.Visible = false;
            label.ForeColor = System.Drawing.Color.Red;
            return label;
        }

        /// <summary>
        /// Content template for UpdatePanel2. Because the error label sits inside it, the label can
        /// be refreshed by a partial postback.
        /// </summary>
        private void BuildUpdatePanel2Content(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildLblError());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        /// <summary>
        /// Creates the update panel that holds the error label and stores it in UpdatePanel2.
        /// </summary>
        private UpdatePanel BuildUpdatePanel2() {
            UpdatePanel panel = new UpdatePanel();
            UpdatePanel2 = panel;
            panel.TemplateControl = this;
            panel.ContentTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildUpdatePanel2Content));
            panel.ID = StringDecoder.Default.Decode("ote1P93mAl+JUAqW");
            return panel;
        }

        /// <summary>
        /// Creates a hidden input and stores it in clientSideIsPostBack. RenderMainContent writes
        /// clientSideIsPostBackID into the markup so client script can refer to it.
        /// </summary>
        private HtmlInputHidden BuildClientSideIsPostBack() {
            HtmlInputHidden hidden = new HtmlInputHidden();
            clientSideIsPostBack = hidden;
            hidden.TemplateControl = this;
            ((IAttributeAccessor)hidden).SetAttribute(StringDecoder.Default.Decode("g95y9w=="), StringDecoder.Default.Decode(""));
            hidden.ID = "clientSideIsPostBack";
            hidden.Name = StringDecoder.Default.Decode("");
            return hidden;
        }

        /// <summary>
        /// Image shown while an asynchronous postback is in progress. A new instance is made each
        /// time the progress template is instantiated.
        /// </summary>
        private Image BuildProgressImage() {
            Image image = new Image();
            image.TemplateControl = this;
            image.ApplyStyleSheetSkin(this);
            image.ID = StringDecoder.Default.Decode("psqGIEqY");
            image.ImageUrl = StringDecoder.Default.Decode("");
            return image;
        }

        /// <summary>
        /// Progress template: the container holds the progress image only.
        /// </summary>
        private void BuildProgressTemplate(Control container) {
            Image image = BuildProgressImage();
            IParserAccessor parser = container;
            parser.AddParsedSubObject(image);
        }

        /// <summary>
        /// Creates the progress indicator and stores it in UpdateProgress1. Its
        /// AssociatedUpdatePanelID decodes from the same text as UpdatePanel1's ID, so it shows
        /// during postbacks from that panel and not from UpdatePanel2.
        /// </summary>
        private UpdateProgress BuildUpdateProgress1() {
            UpdateProgress progress = new UpdateProgress();
            UpdateProgress1 = progress;
            progress.TemplateControl = this;
            progress.ProgressTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildProgressTemplate));
            progress.ID = "UpdateProgress1";
            progress.AssociatedUpdatePanelID = StringDecoder.Default.Decode("ote1P93mAl+JUAqX");
            return progress;
        }

        /// <summary>
        /// Creates the subscribe button and stores it in btnSubscribe. Because it sits inside
        /// UpdatePanel1, its click can run as a partial postback, which is handled by
        /// btnSubscribe_Click.
        /// </summary>
        private ImageButton BuildBtnSubscribe() {
            ImageButton button = new ImageButton();
            this.btnSubscribe = button;
            button.TemplateControl = this;
            button.ApplyStyleSheetSkin(this);
            button.Width = new Unit(75d, UnitType.Pixel);
            button.Height = new Unit(20d, UnitType.Pixel);
            ((IAttributeAccessor)button).SetAttribute(StringDecoder.Default.Decode("kcyaIMBI"), StringDecoder.Default.Decode("vw=="));
            button.ID = StringDecoder.Default.Decode("kdWAHDO25c4H2v7F");
            button.ImageUrl = StringDecoder.Default.Decode("hsrmgGo2PvVzir7j56SD2D2AdLsrKKFE");
            button.Click += new ImageClickEventHandler(btnSubscribe_Click);
            return button;
        }

        /// <summary>
        /// Content template for UpdatePanel1, with literals between its children: the hidden
        /// postback flag, the progress indicator, then the subscribe button.
        /// </summary>
        private void BuildUpdatePanel1Content(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildClientSideIsPostBack());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildUpdateProgress1());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
            parser.AddParsedSubObject(BuildBtnSubscribe());
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("")));
        }

        /// <summary>
        /// Creates the update panel that holds the subscribe button and stores it in UpdatePanel1.
        /// Its ID is the one UpdateProgress1 watches.
        /// </summary>
        private UpdatePanel BuildUpdatePanel1() {
            UpdatePanel panel = new UpdatePanel();
            UpdatePanel1 = panel;
            panel.TemplateControl = this;
            panel.ContentTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildUpdatePanel1Content));
            panel.ID = StringDecoder.Default.Decode("ote1P93mAl+JUAqX");
            return panel;
        }

        /// <summary>
        /// Creates the cancel button and stores it in btnCancel. Its click is routed to
        /// btnCancel_Click. It is added directly to the main container rather than inside either
        /// update panel.
        /// </summary>
        private ImageButton BuildBtnCancel() {
            ImageButton button = new ImageButton();
            btnCancel = button;
            button.TemplateControl = this;
            button.ApplyStyleSheetSkin(this);
            button.ID = StringDecoder.Default.Decode("kdWALD8KiQS9");
            button.Width = new Unit(55d, UnitType.Pixel);
            button.Height = new Unit(20d, UnitType.Pixel);
            ((IAttributeAccessor)button).SetAttribute(StringDecoder.Default.Decode("h+A6wVKO"), StringDecoder.Default.Decode("vg8="));
            ((IAttributeAccessor)button).SetAttribute(StringDecoder.Default.Decode("kcyaIMBI"), StringDecoder.Default.Decode("vw=="));
            button.ImageUrl = StringDecoder.Default.Decode("");
            button.Click += new ImageClickEventHandler(btnCancel_Click);
            return button;
        }

        /// <summary>
        /// The order of these calls sets the container's Controls indexes 0 through 9, which
        /// RenderMainContent reads by position. SetRenderMethodDelegate replaces the default child
        /// rendering, so the children appear only where that method writes them.
        /// </summary>
        private void BuildMainContent(Control container) {
            IParserAccessor parser = container;
            parser.AddParsedSubObject(BuildXPathBuilderControl1());
            parser.AddParsedSubObject(BuildDdlFormat());
            parser.AddParsedSubObject(BuildTxtServiceUrl());
            parser.AddParsedSubObject(BuildRdlRecipients());
            parser.AddParsedSubObject(BuildGrdGroups());
            parser.AddParsedSubObject(BuildGrdFields());
            parser.AddParsedSubObject(BuildTxtEmail());
            parser.AddParsedSubObject(BuildUpdatePanel2());
            parser.AddParsedSubObject(BuildUpdatePanel1());
            parser.AddParsedSubObject(BuildBtnCancel());
            container.SetRenderMethodDelegate(new RenderMethod(RenderMainContent));
        }

        /// <summary>
        /// Writes contiguous slices of the shared resource string with control IDs and child
        /// controls between them. Each slice begins where the previous one ended: 0 plus 2062 gives
        /// 2062, plus 749 gives 2811, plus 7265 gives 10076, and so on up to 11879 plus 438, which
        /// gives 12317. Changing one length means shifting every later offset.
        /// </summary>
        private void RenderMainContent(HtmlTextWriter writer, Control parameterContainer) {
            this.WriteUTF8ResourceString(writer, 0, 2062, true);
            writer.Write(ddlFormatID);
            this.WriteUTF8ResourceString(writer, 2062, 749, true);
            writer.Write(clientSideIsPostBackID);
            this.WriteUTF8ResourceString(writer, 2811, 7265, true);
            writer.Write(rdlRecipientsID);
            this.WriteUTF8ResourceString(writer, 10076, 846, true);
            // Controls 0 to 2 are the query builder, the format list and the service URL box, in
            // the order BuildMainContent added them.
            parameterContainer.Controls[0].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[1].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[2].RenderControl(writer);
            this.WriteUTF8ResourceString(writer, 10922, 549, true);
            // Index 3 is the recipient radio list.
            parameterContainer.Controls[3].RenderControl(writer);
            this.WriteUTF8ResourceString(writer, 11471, 408, true);
            // Indexes 4 to 6 are the groups grid, the fields grid and the e-mail box.
            parameterContainer.Controls[4].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[5].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[6].RenderControl(writer);
            this.WriteUTF8ResourceString(writer, 11879, 438, true);
            // Indexes 7 to 9 are UpdatePanel2, UpdatePanel1 and the cancel button.
            parameterContainer.Controls[7].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[8].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
            parameterContainer.Controls[9].RenderControl(writer);
            writer.Write(StringDecoder.Default.Decode(""));
        }

        /// <summary>
        /// Sets the master page before registering content templates, then calls InitializeCulture.
        /// The two AddContentTemplate calls pair placeholder names with the literal template and
        /// the main form template.
        /// </summary>
        private void BuildPageTree(createsubscription_aspx page) {
            page.MasterPageFile = StringDecoder.Default.Decode("fayVJ5v6x+XnM0reiywn/Yhp7w==");
            page.Title = StringDecoder.Default.Decode("");
            InitializeCulture();
            AddContentTemplate(StringDecoder.Default.Decode("h9JPYg=="), new CompiledTemplateBuilder(new BuildTemplateMethod(BuildLiteralContent)));
            AddContentTemplate(StringDecoder.Default.Decode("sMzbBalBX0yz99ZepeJMDNLOhQ=="), new CompiledTemplateBuilder(new BuildTemplateMethod(BuildMainContent)));
            IParserAccessor parser = page;
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("6rE=")));
            parser.AddParsedSubObject(new LiteralControl(StringDecoder.Default.Decode("6rE=")));
        }

        /// <summary>
        /// Order matters here. The base setup runs first, then the resource pointer is attached so
        /// later rendering can read slices from it. Next the tree is built, dependencies are
        /// registered, and finally request input validation is switched on.
        /// </summary>
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            this.SetStringResourcePointer(stringResource, 0);
            BuildPageTree(this);
            AddWrappedFileDependencies(fileDependencies);
            Request.ValidateInput();
        }

        /// <summary>
        /// Returns a fixed constant identifying this page type.
        /// </summary>
        public override int GetTypeHashCode() {
            return -676596809;
        }

        /// <summary>
        /// Passes the request straight to the base page's processing.
        /// </summary>
        public override void ProcessRequest(HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
