using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using Tvsukernel.Logic;
using Tvsu.Beans;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for History.xaml
    /// </summary>
    public partial class History : System.Windows.Controls.UserControl, FocusScreen
    {
        #region members
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        private static string installedtext;
        private static string installfailedtext;
        private static string downloadfailedtext;

        /// <summary>
        /// Cache the column header being sorted
        /// </summary>
        private GridViewColumnHeader _CurSortCol = null;
        /// <summary>
        /// Cache the sort adorner of the sorted column
        /// </summary>
        private SortAdorner _CurAdorner = null;
        private ObservableCollection<MiniUpdate> updateCollection = new ObservableCollection<MiniUpdate>();
        #endregion

        #region field accessors

        /// <summary>
        /// Collection of all updates shown in the history
        /// </summary>
        public ObservableCollection<MiniUpdate> UpdateCollection
        {
            get { return updateCollection; }
        }

        #endregion

        #region Constructors
        public History(Update[] ud)
        {
            InitializeComponent();
            // The status strings must be loaded before BindingData runs, because each MiniUpdate
            // reads them through ParseStatus while it is being built.
            SetNLSTexts();
            BindingData(ud);
        }
        #endregion

        #region static utility functions

        /// <summary>
        /// Maps an update status to its localised label. The labels are static and filled by the
        /// last History constructed, so before any History exists they are null. An installed
        /// co-requisite shows as installed. Statuses other than those listed show the literal
        /// "Unknown", which is not localised.
        /// </summary>
        public static string ParseStatus(UpdateStatus status)
        {
            string statusstring = "Unknown";
            switch (status)
            {
                case UpdateStatus.INSTALL_FINISHED:
                case UpdateStatus.COREQUISITED: statusstring = installedtext; break;
                case UpdateStatus.INSTALL_FAILED: statusstring = installfailedtext; break;
                case UpdateStatus.DOWNLOAD_FAILED: statusstring = downloadfailedtext; break;
                default: break;
            }
            return statusstring;
        }
        #endregion

        #region screen functions

        public void SetFocusScreen()
        {
            this.lv_history.Focus();
        }

        private void SetNLSTexts()
        {
            this.tb_title.Text = ResourceManager.GetString("HISTORY_HEADING_TEXT");
            this.head_name.Content = ResourceManager.GetString("NAME_TEXT");
            this.head_version.Content = ResourceManager.GetString("HISTORY_VERSION_TEXT");
            this.head_date.Content = ResourceManager.GetString("DATE_TEXT");
            this.head_status.Content = ResourceManager.GetString("HISTORY_STATUS_TEXT");

            // These statics are shared by every History instance and by MiniUpdate. Constructing a
            // new History overwrites them for all.
            History.installedtext = ResourceManager.GetString("INSTALLED_TEXT");
            History.installfailedtext = ResourceManager.GetString("INSTALL_FAILED_TEXT");
            History.downloadfailedtext = ResourceManager.GetString("DOWNLOAD_FAILED_TEXT");
        }

        private void BindingData(Update[] updates)
        {
            // Each Update becomes a MiniUpdate, so the grid binds to the property names that the
            // column header Tags use.
            foreach (Update ud in updates)
            {
                updateCollection.Add(new MiniUpdate(ud));
            }
        }
        #endregion eventhandler

        /// <summary>
        /// Handles the sorting of the columns
        /// </summary>
       
        void SortClick(Object sender, RoutedEventArgs e)
        {
            // The header's Tag must name a MiniUpdate property (Name, UpdateVersion, Date or
            // Status). SortDescription sorts by that property name.
            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
            String field = headerClicked.Tag as string;
            // Only one column is sorted at a time. The previous arrow and sort are removed before
            // the new one is applied.
            if (this._CurSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(this._CurSortCol).Remove(this._CurAdorner);
                lv_history.Items.SortDescriptions.Clear();
            }
            ListSortDirection newDir = ListSortDirection.Ascending;
            // Clicking the same column while it is ascending switches it to descending. Any other
            // click, including a click on a new column, sorts ascending. _CurAdorner is non-null
            // here because it is always set together with _CurSortCol.
            if (this._CurSortCol == headerClicked && this._CurAdorner.Direction == newDir)
            {
                newDir = ListSortDirection.Descending;
            }
            this._CurSortCol = headerClicked;
            this._CurAdorner = new SortAdorner(this._CurSortCol, newDir);
            AdornerLayer.GetAdornerLayer(this._CurSortCol).Add(this._CurAdorner);
            lv_history.Items.SortDescriptions.Add(new SortDescription(field, newDir));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MainFrame.Instance.btn_1.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;
            // Loaded sorts by date ascending on first display. If Loaded fires again, the same
            // header is clicked a second time and the sort flips to descending.
            this.SortClick(this.head_date, null);
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            
        }
    }

    #region datamodel

    /// <summary>
    /// A simple wrapper class for the data-model. The purpose of this is that
    /// the actual data accessed matches the column names specified in the 
    /// ListView tags. 
    /// </summary>
    public class MiniUpdate
    {
        private string name;
        private string updateVersion;
        private DateTime date;
        private String status;

        /// <summary>
        /// Consructor, converting data from Update object to parseable values in MiniUpdate
        /// </summary>
        /// <param name="ud">Object of type Update</param>
        public MiniUpdate(Update ud)
        {
            name = ud.Title;
            updateVersion = ud.Package.Version;
            // InstallDate is taken as a tick count, in 100-nanosecond units since 0001-01-01. For
            // example, 621355968000000000 gives 1970-01-01 00:00.
            date = new DateTime(ud.InstallDate);
            // The status is stored as display text, so sorting the Status column orders by the
            // localised label, not by the enum value.
            status = History.ParseStatus(ud.Status);
        }

        #region field accessors

        /// <summary>
        /// Getter for Name field
        /// </summary>
        public string Name
        {
            get { return name; }
            /// <summary>
            /// Setter for Name field
            /// </summary>
            set { name = value; }
        }

        /// <summary>
        /// Getter for UpdateVersion field
        /// </summary>
        public string UpdateVersion
        {
            get { return updateVersion; }
            /// <summary>
            /// Setter for UpdateVersion field
            /// </summary>
            set { updateVersion = value; }
        }

        /// <summary>
        /// Getter for Date field
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            /// <summary>
            /// Setter for Date field
            /// </summary>
            set { date = value; }
        }

        /// <summary>
        /// Getter for Status field
        /// </summary>
        public String Status
        {
            get { return status; }
            /// <summary>
            /// Setter for Status field
            /// </summary>
            set { status = value; }
        }

        #endregion
    }
    #endregion



    /// <summary>
    /// Custom Adorner for sorting Clicked-Columns
    /// </summary>
    public class SortAdorner : Adorner{
        
        /// <summary>
        /// This is read by SortClick to decide whether the next click on the same header reverses
        /// the order.
        /// </summary>
        public ListSortDirection Direction { get; private set; }

        /// <summary>
        /// data for the specified arrow
        /// </summary>
        private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        /// <summary>
        /// Both triangles are 10 wide and 5 high, so OnRender can place them with fixed offsets.
        /// </summary>
        private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="element">Element that has been clicked, in this case header cell</param>
        /// <param name="dir">Sorting Direction</param>
        public SortAdorner(UIElement element, ListSortDirection dir) : base(element) {
            this.Direction = dir;
        }
        
        /// <summary>
        /// Called when sorted, drawing according arrow.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            Size size = this.AdornedElement.RenderSize;
            // Headers narrower than 20 units get no arrow. The arrow is 10 wide and sits 15 from
            // the right edge, so it would overlap the header text or fall outside.
            if (size.Width < 20) return;
            // This places the arrow 5 units in from the right edge and centres it vertically. For
            // a 100x25 header the offset is (85, 10).
            drawingContext.PushTransform(
                new TranslateTransform(
                    this.AdornedElement.RenderSize.Width - 15,
                    (this.AdornedElement.RenderSize.Height - 5) / 2));
            // Ascending draws the shape whose apex is at the top; descending draws the one whose
            // apex is at the bottom.
            drawingContext.DrawGeometry(Brushes.Black, null, this.Direction == ListSortDirection.Ascending ? _DescGeometry : _AscGeometry);
            drawingContext.Pop();
        }
    }
}
