-- Processes: one monitoring row per run event, written by MonitoringProcess.ProcessDML.
-- Every column is text, as ProcessEntity keeps it.
CREATE TABLE IF NOT EXISTS Processes (
    ClientAlias TEXT,
    ExeName TEXT,
    Date TEXT,
    MessageType TEXT,
    Message TEXT,
    NoOfFiles TEXT,
    LogFilePath TEXT,
    StartTime TEXT,
    EstimatedEndTime TEXT,
    EndTime TEXT,
    SMSTime TEXT,
    Project TEXT
);
