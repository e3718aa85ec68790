/*
 * Carries the twelve columns of one Processes row as strings, including counts and times, which
 * ProcessDML formats before storing and compares as text when updating.
 */
namespace MonitoringProcess
{
    public class ProcessEntity
    {
        private string clientAlias;
        private string exeName;
        private string date;
        private string messageType;
        private string message;
        /// <summary>
        /// The file count is kept as text; ProcessDML parses it back with int.Parse when averaging
        /// earlier Alert runs.
        /// </summary>
        private string noOfFiles;
        private string logFilePath;
        private string startTime;
        /// <summary>
        /// Read back together with startTime to work out how many minutes a run was expected to
        /// take.
        /// </summary>
        private string estimatedEndTime;
        /// <summary>
        /// Stays empty until a run finishes; ProcessDML updates EndTime only on rows where it is
        /// still empty.
        /// </summary>
        private string endTime;
        /// <summary>
        /// Likewise stays empty until an SMS time is recorded for the row.
        /// </summary>
        private string smsTime;
        private string project;


        public string ClientAlias
        {
            get { return clientAlias; }
            set { clientAlias = value; }
        }

        public string ExeName
        {
            get { return exeName; }
            set { exeName = value; }
        }

        public string Date
        {
            get { return date; }
            set { date = value; }
        }

        public string MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string NoOfFiles
        {
            get { return noOfFiles; }
            set { noOfFiles = value; }
        }

        public string LogFilePath
        {
            get { return logFilePath; }
            set { logFilePath = value; }
        }

        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public string EstimatedEndTime
        {
            get { return estimatedEndTime; }
            set { estimatedEndTime = value; }
        }

        public string EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public string SMSTime
        {
            get { return smsTime; }
            set { smsTime = value; }
        }

        public string Project
        {
            get { return project; }
            set { project = value; }
        }
    }
}
