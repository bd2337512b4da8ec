/*
 * Sets up the report picker and two date pickers, then on Run checks the dates the chosen report
 * needs, asks the matching Report factory for the report and shows it. The constructor has to run
 * before Run_Click, since the click reads the selected enum value and dates it fills in. Every
 * case of the switch turns a ReportType into one Report call, and the result either fills the grid
 * and the totals line or clears both.
 */
using System;
using System.Windows;

namespace SelvoTec
{
    /// <summary>
    /// The window that App.xaml opens when /AutoPost is not given: runs one of the reports for the
    /// chosen dates and shows its rows and totals.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Enum.GetValues lists every ReportType member ordered by underlying value, so index 0
            // selects the lowest-valued member.
            ReportTypes.ItemsSource = Enum.GetValues(typeof(Report.ReportType));
            ReportTypes.SelectedIndex = 0;
            // Both pickers start on yesterday, so Run works at once as a one-day range ending the
            // day before today.
            StartDate.SelectedDate = DateTime.Today.AddDays(-1);
            EndDate.SelectedDate = DateTime.Today.AddDays(-1);
        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem holds the boxed enum value from the list, so this cast unboxes it.
            var reportType = (Report.ReportType)ReportTypes.SelectedItem;
            // AllTime needs no date and Daily only the start date; the rest cover a range.
            if (reportType != Report.ReportType.AllTime && StartDate.SelectedDate == null)
            {
                MessageBox.Show("Please choose a start date.", "TALTETRA Volumes Fetcher", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (reportType != Report.ReportType.AllTime && reportType != Report.ReportType.Daily && EndDate.SelectedDate == null)
            {
                MessageBox.Show("Please choose an end date.", "TALTETRA Volumes Fetcher", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // GetValueOrDefault gives DateTime.MinValue for an empty picker; the checks above let
            // that through only for AllTime, which uses neither date, or Daily's end date, which
            // it ignores.
            var start = StartDate.SelectedDate.GetValueOrDefault();
            var end = EndDate.SelectedDate.GetValueOrDefault();
            // Any ReportType without a case below leaves report null, so the window clears just as
            // for an unreachable database.
            Report report = null;
            switch (reportType)
            {
                case Report.ReportType.AllTime:
                    report = Report.GetAllTime();
                    break;
                case Report.ReportType.Daily:
                    report = Report.GetDaily(start);
                    break;
                case Report.ReportType.AverageRunTime:
                    report = Report.GetAverageRunTime(start, end);
                    break;
                case Report.ReportType.ProcessedByOutcome:
                    report = Report.GetProcessedByOutcome(start, end);
                    break;
                case Report.ReportType.ProcessedByOutcomeNoErrors:
                    report = Report.GetProcessedByOutcomeNoErrors(start, end);
                    break;
                case Report.ReportType.AdditionalMetrics:
                    report = Report.GetAdditionalMetrics(start, end);
                    break;
                case Report.ReportType.Billable:
                    report = Report.GetBillable(start, end);
                    break;
                case Report.ReportType.TotalOutcomes:
                    report = Report.GetTotalOutcomes(start, end);
                    break;
                case Report.ReportType.TotalOutcomesNoErrors:
                    report = Report.GetTotalOutcomesNoErrors(start, end);
                    break;
            }

            // A null report means DataStore has already told the user that the database could not
            // be reached.
            if (report == null)
            {
                // Clearing keeps the previous run's rows and totals from showing beside a run that
                // returned nothing.
                Results.ItemsSource = null;
                Totals.Text = string.Empty;
                return;
            }
            // The grid binds to the table's DataView rather than to the DataTable itself.
            Results.ItemsSource = report.Results.DefaultView;
            // For 16 processed and 3 skipped this shows "Processed: 16    Skipped: 3".
            Totals.Text = string.Format("Processed: {0}    Skipped: {1}", report.TotalProcessed, report.TotalSkipped);
        }
    }
}
