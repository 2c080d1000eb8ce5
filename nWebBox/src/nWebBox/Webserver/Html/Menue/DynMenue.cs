using System;

namespace nWebBox.Webserver.Html.Menue
{
    /// <summary>
    /// DynamicMenue, if you want to add a new page to the menu (and the webserver)
    /// you only need to add the link here!
    /// </summary>
    public class DynMenue
    {
        /// <summary>
        /// MAX_LEVEL is not read by the code shown here; both constructors build three rows
        /// directly.
        /// </summary>
        public const Int32 MAX_LEVEL = 3;
        /// <summary>
        /// Every row always holds exactly this many item slots, and MenueTable renders one cell per
        /// slot.
        /// </summary>
        public const Int32 MAX_ITEMS = 10;

        int homeCol;

        public int HomeCol
        {
            get { return homeCol; }
            private set { homeCol = value; }
        }
        string location;

        public string Location
        {
            get { return location; }
            set { location = value; }
        }
        MenueRow[] menueItems;

        public MenueRow[] MenuRows
        {
            get { return menueItems; }
            private set { menueItems = value; }
        }

        #region menuerow
        /// <summary>
        /// One menu line: a fixed set of MAX_ITEMS items, the index of the highlighted item, and
        /// the CSS class for the whole row.
        /// </summary>
        public class MenueRow
        {
            MenueItem[] items;
            public MenueItem[] Items
            {
                get { return items; }
                private set { items = value; }
            }

            int selectedItem;
            public int SelectedItem
            {
                get { return selectedItem; }
                set { selectedItem = value; }
            }

            string cssClass;

            public string CssClass
            {
                get { return cssClass; }
                set { cssClass = value; }
            }

            public MenueRow(string CssClass)
            {
                // MAX_ITEMS is one past the last index, so no column matches in MenueTable and
                // nothing is highlighted until the indexer stores a selected item.
                SelectedItem = MAX_ITEMS;
                this.CssClass = CssClass;
                Items = new MenueItem[MAX_ITEMS];
                for (Int32 i = 0; i < MAX_ITEMS; i++)
                {
                    // Slots are filled with empty items rather than left null, so an unused slot
                    // still renders as a cell with no content.
                    Items[i] = new MenueItem();
                }
            }
        }
        #endregion
        #region menueline
        public class MenueItem
        {
            string cssClass;

            public string CssClass
            {
                get { return cssClass; }
                set { cssClass = value; }
            }
            bool selected;

            public bool Selected
            {
                get { return selected; }
                set { selected = value; }
            }
            string content;

            public string Content
            {
                get { return content; }
                private set { content = value; }
            }
            public MenueItem()
            {
            }
            public MenueItem(string content)
            {
                this.Content = content;
            }
            public MenueItem(string content, string cssClass)
            {
                this.Content = content;
                this.CssClass = cssClass;
            }
            public MenueItem(string content, bool selected)
            {
                this.Content = content;
                this.Selected = selected;
            }
        }
        #endregion

        /// <summary>
        /// Set the menu items !!
        /// </summary>
        public DynMenue()
        {
            this.Location = string.Empty;
            this.HomeCol = 6;
            // Exactly three rows. MenueTable builds the highlight class as "level{i}_selected", so
            // row i must use the CSS class "level" + i.
            this.MenuRows = new DynMenue.MenueRow[3];
            MenuRows[0] = new MenueRow("level0");
            MenuRows[1] = new MenueRow("level1");
            MenuRows[2] = new MenueRow("level2");

            // These checks compare enum values, so they depend on AccessLevels being ordered from
            // lowest to highest. The level is read when the menu is built, so a menu built earlier
            // keeps the entries of the level it saw then.
            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) MenuRows[0].Items[0] = new MenueItem(new cHtmlLink("", "service_fs.htm", "mainFrame", nWebBox.Webserver.Culture.cLanguage.t("Menue.Service")).ToHtmlString());

            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) MenuRows[2].Items[0] = new MenueItem(new cHtmlLink("", "debugger_fs.htm", "mainFrame", nWebBox.Webserver.Culture.cLanguage.t("Menue.Debugger")).ToHtmlString());

            // The developer entry uses a fixed label and is not translated.
            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER) MenuRows[1].Items[0] = new MenueItem(new cHtmlLink("", "developer_fs.htm", "mainFrame", "Developer").ToHtmlString());
        }

        /// <summary>
        /// Menu for special pages
        /// </summary>
        /// <param name="Location"></param>
        public DynMenue(string Location)
        {
            this.HomeCol = 6;
            this.Location = Location;
            this.MenuRows = new DynMenue.MenueRow[3];
            MenuRows[0] = new MenueRow("level0");
            MenuRows[1] = new MenueRow("level1");
            MenuRows[2] = new MenueRow("level2");

            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) MenuRows[0].Items[0] = new MenueItem(new cHtmlLink("", "service_fs.htm", "mainFrame", nWebBox.Webserver.Culture.cLanguage.t("Menue.Service")).ToHtmlString());

            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) MenuRows[2].Items[0] = new MenueItem(new cHtmlLink("", "debugger_fs.htm", "mainFrame", nWebBox.Webserver.Culture.cLanguage.t("Menue.Debugger")).ToHtmlString());

            if (nWebExchange.cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER) MenuRows[1].Items[0] = new MenueItem(new cHtmlLink("", "developer_fs.htm", "mainFrame", "Developer").ToHtmlString());
        }

        /// <summary>
        /// Returns or sets a item in the menue
        /// </summary>
        /// <param name="row">0-2</param>
        /// <param name="column">0-9</param>
        /// <returns></returns>
        public MenueItem this[Int32 row, Int32 column]
        {
            // row must be 0 to 2 and column 0 to MAX_ITEMS - 1; other values throw
            // IndexOutOfRangeException.
            get { return MenuRows[row].Items[column]; }
            set 
            {
                MenuRows[row].Items[column] = value;
                // Only a selected item moves the highlight. Storing an unselected item does not
                // clear an earlier selection in the same row.
                if (value.Selected) MenuRows[row].SelectedItem = column;
            }
        }
        
        /// <summary>
        /// Returns a HTML string of the menu table
        /// </summary>
        public string MenueTable
        {
            get
            {
                cHtmlTable menueTable = new cHtmlTable();
                menueTable.Class = "menue-table";
                cHtmlTableRow tableRow = new cHtmlTableRow();
                tableRow.Add(new cHtmlTableHeadData("banner1"));
                tableRow.Add(new cHtmlTableHeadData("banner2"));
                tableRow.Add(new cHtmlTableHeadData("banner3"));
                tableRow.Add(new cHtmlTableHeadData("location","7").Add(new cHtmlText(Location)));
                menueTable.Thead.Add(tableRow);

                for (Int32 i = 0; i < MenuRows.Length; i++)
                {
                    // A failure while building a row drops only that row; the remaining rows and
                    // the header are still returned.
                    try
                    {
                        tableRow.Clear();
                        tableRow.Class = MenuRows[i].CssClass;
                        for (Int32 j = 0; j < MAX_ITEMS; j++)
                        {
                            if (MenuRows[i].Items[j] != null)
                            {
                                // The highlighted slot uses the per-row selected class instead of
                                // the item's own CssClass.
                                if (j == MenuRows[i].SelectedItem)
                                {
                                    tableRow.Add(new cHtmlTableData(string.Format("level{0}_selected", i)).Add(new cHtmlText(MenuRows[i].Items[j].Content)));
                                }
                                else
                                {
                                    tableRow.Add(new cHtmlTableData(MenuRows[i].Items[j].CssClass).Add(new cHtmlText(MenuRows[i].Items[j].Content)));
                                }
                            }
                            else
                            {
                                tableRow.Add(new cHtmlTableData());
                            }
                        }
                        menueTable.Tbody.Add(tableRow);
                    }
                    catch (Exception)
                    {
                    }
                }
                return menueTable.ToHtmlString();
            }
        }
    }
}
