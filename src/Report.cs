/*
 * Builds report tables from the work-item database. Each public getter trims its dates to whole
 * days and passes a report type to Execute, which picks one SQL text for that type; for some types
 * the client name chooses among variants. Execute runs the query through a DataStore and copies
 * each returned row into a DataTable of string columns. For the daily, all-time and billable
 * reports only, it also sums the processed and skipped counts. An end day becomes an exclusive
 * bound one day later, so that day is included, and a failed query yields null rather than an
 * empty Report.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace SelvoTec
{
    public class Report
    {
        #region Properties
        /// <summary>
        /// Every query column becomes a string column, with rows kept in query order. When no row
        /// comes back the table has no columns at all.
        /// </summary>
        public DataTable Results { get; private set; }

        /// <summary>
        /// Filled only for Daily and AllTime, from the Processed column, and for Billable, from the
        /// Billable column. Every other report leaves it at 0.
        /// </summary>
        public int TotalProcessed { get; private set; }

        /// <summary>
        /// Counterpart of TotalProcessed, taken from the Skipped or NonBillable column for the same
        /// report types.
        /// </summary>
        public int TotalSkipped { get; private set; }
        #endregion

        #region Report Types
        /// <summary>
        /// Each value has one case in the switch in Execute. A value without a case would leave the
        /// reader null, and Execute would return null.
        /// </summary>
        public enum ReportType
        {
            Daily,
            AllTime,
            AverageRunTime,
            ProcessedByOutcome,
            ProcessedByOutcomeNoErrors,
            AdditionalMetrics,
            Billable,
            TotalOutcomes,
            TotalOutcomesNoErrors
        }
        #endregion

        #region Public Methods
        public static Report GetAllTime()
        {
            // AllTime ignores both dates: its query has no placeholders and is sent without
            // arguments.
            return Execute(ReportType.AllTime, DateTime.MinValue, DateTime.MinValue);
        }

        public static Report GetDaily(DateTime Date)
        {
            // Only Date is used. The Daily query runs from the first of that month to the end of
            // the given day, so 15 March covers 1 to 15 March, and the MinValue end is never read.
            return Execute(ReportType.Daily, Date.Date, DateTime.MinValue);
        }

        public static Report GetAverageRunTime(DateTime StartDate, DateTime EndDate)
        {
            // Both dates are cut to midnight and the end day is included. For example, 1 March to
            // 7 March selects items stopped from 1 March 00:00 up to, but not including, 8 March
            // 00:00.
            return Execute(ReportType.AverageRunTime, StartDate.Date, EndDate.Date);
        }

        public static Report GetProcessedByOutcome(DateTime StartDate, DateTime EndDate)
        {
            // Yields one row per workflow with outcome counts, an error count and a success rate
            // over the same inclusive day range.
            return Execute(ReportType.ProcessedByOutcome, StartDate.Date, EndDate.Date);
        }
        public static Report GetProcessedByOutcomeNoErrors(DateTime StartDate, DateTime EndDate)
        {
            // Same day range as above, but the rows carry no error count and errors are left out
            // of the total.
            return Execute(ReportType.ProcessedByOutcomeNoErrors, StartDate.Date, EndDate.Date);
        }

        public static Report GetAdditionalMetrics(DateTime StartDate, DateTime EndDate)
        {
            // The range here filters work items on their start time, not their stop time.
            return Execute(ReportType.AdditionalMetrics, StartDate.Date, EndDate.Date);
        }

        public static Report GetBillable(DateTime StartDate, DateTime EndDate)
        {
            // One row per script with billable and non-billable counts, which also fill the report
            // totals.
            return Execute(ReportType.Billable, StartDate.Date, EndDate.Date);
        }

        public static Report GetTotalOutcomes(DateTime StartDate, DateTime EndDate)
        {
            // A single summary row with totals and rates over every workflow in the range.
            return Execute(ReportType.TotalOutcomes, StartDate.Date, EndDate.Date);
        }

        public static Report GetTotalOutcomesNoErrors(DateTime StartDate, DateTime EndDate)
        {
            // A single summary row like the one above, with errors left out of the total.
            return Execute(ReportType.TotalOutcomesNoErrors, StartDate.Date, EndDate.Date);
        }
        #endregion

        #region Private Methods

        // Method for SQL queries for the reports
        private static Report Execute(ReportType ReportType, DateTime Date, DateTime EndDate)
        {
            // Stays empty when the query returns no rows, and is the only table the Report
            // receives.
            var results = new DataTable();

            // Get client name
            var ClientName = string.Empty;
            // A client name given on the command line wins over the ClientName application
            // setting; below, the name only chooses between query variants.
            if (!string.IsNullOrEmpty(App.CommandLineClientName))
            {
                ClientName = App.CommandLineClientName;
            }
            else
            {
                ClientName = ConfigurationManager.AppSettings["ClientName"];
            }

            // variables
            var TotalProcessed = 0;
            var TotalSkipped = 0;

            // report execution
            using (var dataStore = DataStore.Create())
            {
                // Stays null if no case matches or if Select fails; both lead to the null return
                // after the switch.
                DataReader reader = null;
                switch (ReportType)
                {
                    //All Time report
                    case ReportType.AllTime:
                        // Returns one row per script and stop day for items that have stopped. Any
                        // item whose BillableOutcomeString is not 'Billable', NULL included,
                        // counts as Skipped.
                        reader = dataStore.Select("SELECT (SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId) As Workflow, SUM(CASE WHEN BillableOutcomeString='Billable' THEN 1 ELSE 0 END) AS Processed, SUM(CASE WHEN BillableOutcomeString='Billable' THEN 0 ELSE 1 END) AS Skipped, CONVERT(date, DateStopped) AS 'Date' FROM WorkItems WHERE DateStopped IS NOT NULL GROUP BY ScriptId, CONVERT(date, DateStopped) ORDER BY CONVERT(date, DateStopped);");
                        break;

                    //Daily report
                    case ReportType.Daily:
                        // Both placeholders become DateTime2 parameters. The lower bound is the
                        // first day of Date's month and the upper bound is the day after Date, so
                        // Date 15 March gives items stopped from 1 March to the end of 15 March,
                        // for jobs run in Production only.
                        reader = dataStore.Select(@"SELECT a.Workflows as Workflow, SUM(CASE WHEN bos = 'Billable' THEN 1 ELSE 0 END) AS Processed, SUM(CASE WHEN bos = 'Billable' THEN 0 ELSE 1 END) AS Skipped FROM (SELECT Scripts.Name as Workflows, Scripts.Id as idScript, WorkItems.DateStopped as ds, WorkItems.BillableOutcomeString as bos FROM Scripts, Jobs, WorkItems Where   DateStopped >= DATEADD(month, DATEDIFF(month, 0, '{0}'), 0) AND DateStopped < DATEADD(Day, 0, DATEDIFF(Day, 0, '{1}')) and  Scripts.Id = WorkItems.ScriptId and WorkItems.JobId = Jobs.Id and Jobs.RunEnvironment = 'Production' ) as a group by a.workflows", Date, Date.AddDays(1));
                        break;
                    //Average Run Time report
                    case ReportType.AverageRunTime:
                        // A lowercased substring test, so the name matches in any capitalisation.
                        // This variant lists 'SkipProcessing' in place of 'Skipped'.
                        if (ClientName.ToLower().Contains("privono"))
                        {
                            // DATEDIFF counts unit boundaries crossed, and AVG over integers keeps
                            // whole numbers, so inMinutes is not inSeconds divided by 60. An item
                            // running from 10:00:50 to 10:01:10 gives 1 minute but 20 seconds.
                            reader = dataStore.Select(@"SELECT Scripts.Name as Workflow, workitems.OutcomeString as Outcome, avg(DATEDIFF(minute, datestarted, datestopped)) as  inMinutes, avg(DATEDIFF(second, datestarted, datestopped)) as inSeconds, Count(*) as Items 
            FROM Workitems
            Join scripts on scripts.id = workitems.scriptid
            where DateStopped >= '{0}' and DateStopped < '{1}' and DateStopped > DateStarted and workitems.statusstring = 'Completed' and (workitems.outcomestring = 'Success' or workitems.outcomestring = 'Pended' or  workitems.outcomestring = 'SkipProcessing' or workitems.outcomestring = 'ManualReview') group by workitems.OutcomeString, Scripts.Name", Date, EndDate.AddDays(1)); 
                        }
                        else
                        {
                            // Same averages as above over completed items with outcome Success,
                            // Pended, Skipped or ManualReview. Items whose stop is not after their
                            // start are left out.
                            reader = dataStore.Select(@"SELECT Scripts.Name as Workflow, workitems.OutcomeString as Outcome, avg(DATEDIFF(minute, datestarted, datestopped)) as  inMinutes, avg(DATEDIFF(second, datestarted, datestopped)) as inSeconds, Count(*) as Items 
            FROM Workitems
            Join scripts on scripts.id = workitems.scriptid
            where DateStopped >= '{0}' and DateStopped < '{1}' and DateStopped > DateStarted and workitems.statusstring = 'Completed' and (workitems.outcomestring = 'Success' or workitems.outcomestring = 'Pended' or  workitems.outcomestring = 'Skipped' or workitems.outcomestring = 'ManualReview') group by workitems.OutcomeString, Scripts.Name", Date, EndDate.AddDays(1));
                        }
                        break;
                    //Processed by Workflow report - totals process
                    case ReportType.ProcessedByOutcome:
                        if (ClientName.ToLower().Contains("privono"))
                        {
                            // SuccessRate rounds the ratio to two decimals before multiplying by
                            // 100, so 2 successes out of 3 give 0.67, shown as '67.00%', and a
                            // Total of 0 shows '0.00%'. In this variant Skipped also counts
                            // 'SkipProcessing' and Error also counts 'ErrorOccured'.
                            reader = dataStore.Select(@"WITH Outcomes (Workflow, Success, Pended, Skipped, ManualReview, Error, Total) 
        AS 
        ( SELECT 
        		(SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId),
        		SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString= 'SkipProcessing' THEN 1 ELSE 0 END),
                SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' or OutcomeString = 'ErrorOccured' THEN 1 ELSE 0 END),
        		(SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END)+
        		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END)+
                SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString= 'SkipProcessing' THEN 1 ELSE 0 END)+
                SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END)+
        		SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' or OutcomeString = 'ErrorOccured' THEN 1 ELSE 0 END)
        		) FROM WorkItems JOIN Scripts on Scripts.Id = WorkItems.ScriptId WHERE DateStopped >='{0}' AND DateStopped<'{1}' GROUP BY ScriptId ) 
        Select Workflow, Success, Pended, Skipped, ManualReview, Error, Total, CASE WHEN Total=0 THEN '0.00%' ELSE CAST(CAST(CAST(Success as float) / CAST(Total as float) as decimal(6,2))*100 as varchar(6))+'%' END as SuccessRate
        FROM Outcomes order by Workflow asc", Date, EndDate.AddDays(1));
                        // Each variant of this case ends in its own break, which leaves the
                        // switch.
                        break;
                    }
                    else
                    {
                        // Here the Skipped and Error columns, and so Total, leave out the
                        // 'SkipProcessing' and 'ErrorOccured' outcomes.
                        reader = dataStore.Select(@"WITH Outcomes (Workflow, Success, Pended, Skipped, ManualReview, Error, Total) 
        AS 
        ( SELECT 
        		(SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId),
        		SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END),
                SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END),
        		SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' THEN 1 ELSE 0 END),
        		(SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END)+
        		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END)+
                SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END)+
                SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END)+
        		SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' THEN 1 ELSE 0 END)
        		) FROM WorkItems JOIN Scripts on Scripts.Id = WorkItems.ScriptId WHERE DateStopped >='{0}' AND DateStopped<'{1}' GROUP BY ScriptId ) 
        Select Workflow, Success, Pended, Skipped, ManualReview, Error, Total, CASE WHEN Total=0 THEN '0.00%' ELSE CAST(CAST(CAST(Success as float) / CAST(Total as float) as decimal(6,2))*100 as varchar(6))+'%' END as SuccessRate
        FROM Outcomes order by Workflow asc", Date, EndDate.AddDays(1));
                        break;
                    }
                    //Processed by Workflow report
                    case ReportType.ProcessedByOutcomeNoErrors:
                        if (ClientName.ToLower().Contains("privono"))
                        {
                            // Same per-workflow layout without the Error column. Errored items are
                            // not in Total, so the rate is Success over the four listed outcomes:
                            // 8 of 10 gives '80.00%'.
                            reader = dataStore.Select(@"WITH Outcomes (Workflow, Success, Pended, Skipped, ManualReview, Total) 
AS 
( SELECT 
		(SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId),
		SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END),
		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END),
		SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString= 'SkipProcessing' THEN 1 ELSE 0 END),
        SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END),
		(SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END)+
		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END)+
        SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString= 'SkipProcessing' THEN 1 ELSE 0 END)+
        SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END)
		)FROM WorkItems 
        JOIN Scripts on Scripts.Id = WorkItems.ScriptId 
        WHERE DateStopped >='{0}' AND DateStopped<'{1}' GROUP BY ScriptId) 
Select Workflow, Success, Pended, Skipped, ManualReview, Total, CASE WHEN Total=0 THEN '0.00%' ELSE CAST(CAST(CAST(Success as float) / CAST(Total as float) as decimal(6,2))*100 as varchar(6))+'%' END as SuccessRate FROM Outcomes order by Workflow asc", Date, EndDate.AddDays(1));
                        }
                        else
                        { 
                            // As above, but only 'Skipped' counts as skipped.
                            reader = dataStore.Select(@"WITH Outcomes (Workflow, Success, Pended, Skipped, ManualReview, Total) 
AS 
( SELECT 
		(SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId),
		SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END),
		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END),
		SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END),
        SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END),
		(SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END)+
		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END)+
        SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END)+
        SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END)
		)FROM WorkItems 
        JOIN Scripts on Scripts.Id = WorkItems.ScriptId 
        WHERE DateStopped >='{0}' AND DateStopped<'{1}' GROUP BY ScriptId) 
Select Workflow, Success, Pended, Skipped, ManualReview, Total, CASE WHEN Total=0 THEN '0.00%' ELSE CAST(CAST(CAST(Success as float) / CAST(Total as float) as decimal(6,2))*100 as varchar(6))+'%' END as SuccessRate FROM Outcomes order by Workflow asc", Date, EndDate.AddDays(1));
                        }
                        break;

                    //Additional metrics report
                    case ReportType.AdditionalMetrics:
                        // AvgTotalRunTimeofJob falls back to the summed item minutes when no
                        // per-job span is found, and both values are in hours. For example, 150
                        // minutes gives 2.50. The machine count strips the '.MASON' suffix before
                        // counting distinct names, so both spellings of one machine count once.
                        // An item joins once per attempt, so it is counted, and its minutes summed,
                        // on its first attempt row alone.
                        reader = dataStore.Select(@"SELECT fullDataSet.Workflow,
(CASE WHEN AVG(actualMin) IS NULL THEN CAST(ROUND(AVG(totalMin)/60.0, 2) AS DECIMAL(9,2)) ELSE CAST(ROUND(AVG(actualMin)/60.0, 2) AS DECIMAL(9,2)) END) AS AvgTotalRunTimeofJob,
CAST(ROUND(AVG(totalMin)/60.0, 2) AS DECIMAL(9,2)) AS AvgAggregatedWorkItemProcessingTimes,
AVG(numWorkItems) AS AvgNumberofWorkItems,
AVG(numMachines) AS AvgNumberofMachines
FROM (SELECT Scripts.Name AS 'Workflow',
       COUNT(DISTINCT WorkItems.Id) AS numWorkItems,
       COUNT(DISTINCT REPLACE(MachineName, '.MASON', '')) AS numMachines,
       (SELECT MAX(jobRunTime) FROM
		(SELECT DATEDIFF(mi , MIN(WorkItems.DateStarted), MAX(WorkItems.DateStopped)) AS jobRunTime, Scripts.Name AS JobDescription
		FROM WorkItems (NOLOCK)
		LEFT OUTER JOIN Jobs (NOLOCK) ON Jobs.Id = WorkItems.JobId
		LEFT OUTER JOIN Scripts (NOLOCK) ON Scripts.Id = Jobs.ScriptId
		WHERE Jobs.RunEnvironment='Production'
			AND WorkItems.DateStarted>='{0}'
			AND WorkItems.DateStopped<'{1}'
			AND WorkItems.DateStarted<WorkItems.DateStopped
			AND WorkItems.DateStopped<=CONVERT(DATETIME, (SELECT AVG(CONVERT(float, DateStopped)) + STDEV(CONVERT(float, DateStopped)) FROM WorkItems (NOLOCK) WHERE WorkItems.JobId = Jobs.Id))
		GROUP BY Scripts.Name, CONVERT(VARCHAR(10),DATEADD(mi, DATEDIFF(mi, GETUTCDATE(), GETDATE()), WorkItems.DateStarted),10)) jobRunTimes
	WHERE jobRunTimes.JobDescription = Scripts.Name) AS actualMin,
	SUM(CASE WHEN WorkItemAttempts.AttemptRow = 1 THEN DATEDIFF(mi , WorkItems.DateStarted, DateStopped) END) AS totalMin
	FROM WorkItems (NOLOCK)
	LEFT OUTER JOIN (SELECT WorkItemId, MachineName, ROW_NUMBER() OVER (PARTITION BY WorkItemId ORDER BY MachineName) AS AttemptRow FROM WorkItemAttempts WHERE MachineName IS NOT NULL AND MachineName!='UNKNOWN') WorkItemAttempts ON WorkItems.Id = WorkItemAttempts.WorkItemId 
	LEFT OUTER JOIN Jobs ON Jobs.Id = WorkItems.JobId 
	LEFT OUTER JOIN Scripts ON WorkItems.ScriptId = Scripts.Id 
	WHERE WorkItemAttempts.MachineName IS NOT NULL
    AND WorkItemAttempts.MachineName!='UNKNOWN'
    AND Jobs.RunEnvironment='Production'
	AND WorkItems.DateStarted IS NOT NULL
	AND WorkItems.DateStopped IS NOT NULL
	AND WorkItems.DateStarted<WorkItems.DateStopped
	AND WorkItems.DateStarted>='{0}'
	AND WorkItems.DateStarted<'{1}'
	GROUP BY Scripts.Name) fullDataSet
GROUP BY fullDataSet.Workflow;", Date, EndDate.AddDays(1));
                        break;

                    //Billable report
                    case ReportType.Billable:
                        // Each item falls in exactly one of the two sums, so Billable plus
                        // NonBillable equals the items stopped in the range for that script. A
                        // NULL BillableOutcomeString counts as NonBillable.
                        reader = dataStore.Select(@"SELECT (SELECT Name FROM Scripts Where Scripts.Id=WorkItems.ScriptId) As Workflow, SUM(CASE WHEN BillableOutcomeString='Billable' THEN 1 ELSE 0 END) AS Billable, SUM(CASE WHEN BillableOutcomeString='Billable' THEN 0 ELSE 1 END) AS NonBillable FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}' GROUP BY ScriptId;", Date, EndDate.AddDays(1));
                        break;

                    //Totals with errors
                    case ReportType.TotalOutcomes:
                        // This test runs before the 'privono' one, so a name containing both
                        // texts takes this branch.
                        if (ClientName.ToLower().Contains("brinorix"))
                        {
                            // The first expression sums each outcome over the range into one row,
                            // the second adds these into TotalProcessed, and the constant ID of 1
                            // joins the two single rows. This variant merges Pended into
                            // TotalSuccess and Error into TotalManualReview. Its rates multiply by
                            // 100 before rounding, so 2 of 3 shows '66.67%'.
                            reader = dataStore.Select(@"WITH TotalOutcomes (TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalError, ID) AS 
(SELECT SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' THEN 1 ELSE 0 END), 1 
FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}' ), 
TotalValues (TotalProcessed, ID) AS(SELECT (TotalSuccess+TotalPended+TotalSkipped+TotalManualReview+TotalError), 1 
FROM TotalOutcomes)
Select TotalSuccess + TotalPended as TotalSuccess, TotalSkipped, TotalManualReview + TotalError as TotalManualReview, TotalProcessed, CAST(CAST(CAST((SELECT TotalSuccess + TotalPended) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SuccessRate, 
CAST(CAST(CAST((SELECT TotalSkipped) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SkipRate, CAST(CAST(CAST((SELECT TotalManualReview + TotalError) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2))as varchar(6)) + '%' AS ManualReviewRate 
FROM TotalOutcomes o JOIN TotalValues v ON o.ID = v.ID", Date, EndDate.AddDays(1));
                        }
                        else if (ClientName.ToLower().Contains("privono"))
                        {
                            // Adds 'SkipProcessing' to the skipped count and 'ErrorOccured' to the
                            // error count, and gives one rate for each of the five outcomes, each
                            // taken over TotalProcessed.
                            reader = dataStore.Select(@"WITH TotalOutcomes (TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalError, ID) AS 
(SELECT SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString = 'SkipProcessing' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' or OutcomeString = 'ErrorOccured' THEN 1 ELSE 0 END), 1 
FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}' ), 
TotalValues (TotalProcessed, ID) AS(SELECT(TotalSuccess+TotalPended+TotalSkipped+TotalManualReview+TotalError), 1 
FROM TotalOutcomes)
Select TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalError, TotalProcessed, CAST(CAST(CAST((SELECT TotalSuccess) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SuccessRate, 
CAST(CAST(CAST((SELECT TotalPended) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS PendRate, CAST(CAST(CAST((SELECT TotalSkipped) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SkipRate, CAST(CAST(CAST((SELECT TotalManualReview) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2))as varchar(6)) + '%' AS ManualReviewRate,
CAST(CAST(CAST((SELECT TotalError) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2))as varchar(6)) + '%' AS ErrorRate 
FROM TotalOutcomes o JOIN TotalValues v ON o.ID = v.ID", Date, EndDate.AddDays(1));
                        }

                        else
                        {
                            // Same five rates as above, counting only 'Skipped' and the four
                            // listed error outcomes.
                            reader = dataStore.Select(@"WITH TotalOutcomes (TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalError, ID) AS 
(SELECT SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END), SUM(CASE WHEN OutcomeString= 'Error' or OutcomeString = 'Unsuccessful' or OutcomeString = 'Unknown' or OutcomeString = 'TimedOut' THEN 1 ELSE 0 END), 1 
FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}' ), 
TotalValues (TotalProcessed, ID) AS(SELECT(TotalSuccess+TotalPended+TotalSkipped+TotalManualReview+TotalError), 1 
FROM TotalOutcomes)
Select TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalError, TotalProcessed, CAST(CAST(CAST((SELECT TotalSuccess) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SuccessRate, 
CAST(CAST(CAST((SELECT TotalPended) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS PendRate, CAST(CAST(CAST((SELECT TotalSkipped) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2)) as varchar(6)) + '%' AS SkipRate, CAST(CAST(CAST((SELECT TotalManualReview) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2))as varchar(6)) + '%' AS ManualReviewRate,
CAST(CAST(CAST((SELECT TotalError) as float)/CAST((SELECT TotalProcessed) as float)*100 as decimal(6,2))as varchar(6)) + '%' AS ErrorRate 
FROM TotalOutcomes o JOIN TotalValues v ON o.ID = v.ID", Date, EndDate.AddDays(1));
                        }
                        break;
                    //Totals without errors
                    case ReportType.TotalOutcomesNoErrors:
                        // With no item in the listed outcomes the rates are left empty rather than
                        // dividing by a TotalProcessed of zero.
                        if (ClientName.ToLower().Contains("privono"))
                        {
                            // Errors are left out of TotalProcessed, so the rates are shares of
                            // the four listed outcomes only: 3 Success and 1 Skipped give '75.00%'
                            // and '25.00%'.
                            reader = dataStore.Select(@"WITH TotalOutcomes (TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, ID) AS 
(SELECT SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END), 
	SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END), 
	SUM(CASE WHEN OutcomeString= 'Skipped' or OutcomeString = 'SkipProcessing' THEN 1 ELSE 0 END), 
	SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END), 
    1 FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}'), 
TotalValues (TotalProcessed, ID) AS (SELECT(TotalSuccess+TotalPended+TotalSkipped+TotalManualReview),1 FROM TotalOutcomes)
Select TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalProcessed, CAST(CAST(CAST((SELECT TotalSuccess) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS SuccessRate, CAST(CAST(CAST((SELECT TotalPended) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS PendRate, CAST(CAST(CAST((SELECT TotalSkipped) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS SkipRate, CAST(CAST(CAST((SELECT TotalManualReview) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2))as varchar(6)) + '%' AS ManualReviewRate 
FROM TotalOutcomes o JOIN TotalValues v ON o.ID = v.ID", Date, EndDate.AddDays(1));
                        }
                        
                        else
                        {
                            // As above, without 'SkipProcessing' in the skipped count.
                            reader = dataStore.Select(@"WITH TotalOutcomes (TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, ID) AS ( SELECT 
		SUM(CASE WHEN OutcomeString='Success' THEN 1 ELSE 0 END), 
		SUM(CASE WHEN OutcomeString='Pended' THEN 1 ELSE 0 END), 
		SUM(CASE WHEN OutcomeString= 'Skipped' THEN 1 ELSE 0 END), 
        SUM(CASE WHEN OutcomeString= 'ManualReview' THEN 1 ELSE 0 END), 
        1 FROM WorkItems WHERE DateStopped>='{0}' AND DateStopped<'{1}' ), 
TotalValues (TotalProcessed, ID) AS (SELECT(TotalSuccess+TotalPended+TotalSkipped+TotalManualReview),1 FROM TotalOutcomes)
Select TotalSuccess, TotalPended, TotalSkipped, TotalManualReview, TotalProcessed, CAST(CAST(CAST((SELECT TotalSuccess) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS SuccessRate, 
CAST(CAST(CAST((SELECT TotalPended) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS PendRate, CAST(CAST(CAST((SELECT TotalSkipped) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2)) as varchar(6)) + '%' AS SkipRate, CAST(CAST(CAST((SELECT TotalManualReview) as float)/NULLIF(CAST((SELECT TotalProcessed) as float), 0)*100 as decimal(6,2))as varchar(6)) + '%' AS ManualReviewRate 
FROM TotalOutcomes o JOIN TotalValues v ON o.ID = v.ID", Date, EndDate.AddDays(1));
                        }
                        break;
                }
                // Select returns null when its command failed; the caller gets null rather than
                // an empty report.
                if (reader == null)
                    return null;


                // Column names come from the first row only, so a query with no rows leaves the
                // table without columns and both totals at 0.
                List<string> columns = null;
                // HasRows is tested before each Read, so an empty result skips the loop at once.
                while (reader.HasRows && reader.Read())
                {
                    if (columns == null)
                    {
                        columns = reader.Columns;
                        foreach (var column in columns)
                            results.Columns.Add(column, typeof(string));
                    }
                    var row = new List<object>();
                    foreach (var column in columns)
                        row.Add(reader[column].AsString(string.Empty));

                    // Daily and AllTime both name their counts Processed and Skipped, so they
                    // share this branch.
                    if ((ReportType == ReportType.Daily) || (ReportType == ReportType.AllTime))
                    {
                        TotalProcessed += reader["Processed"].AsInt(0);
                        TotalSkipped += reader["Skipped"].AsInt(0);
                    }

                    else if (ReportType == ReportType.Billable)
                    {
                        // The Billable report names the same two counts Billable and NonBillable.
                        TotalProcessed += reader["Billable"].AsInt(0);
                        TotalSkipped += reader["NonBillable"].AsInt(0);
                    }

                    // The array holds one value per column, in the same order the columns were
                    // added to results.
                    results.Rows.Add(row.ToArray());
                }
            }
            // The store, and with it the reader, is disposed when the using block ends, so
            // everything the caller needs has already been copied into results.
            return new Report
            {
                Results = results,
                TotalProcessed = TotalProcessed,
                TotalSkipped = TotalSkipped
            };
        }
        #endregion
    }
}
