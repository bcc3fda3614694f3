namespace ZalvaVia.GlobalObjects
{
    public enum TaskType { Upload, Download, Delete, Versioning }

    /// <summary>
    /// Failed and Error are one state: jobs count a Failed task and the task manager keeps an
    /// Error task out of its completed list.
    /// </summary>
    public enum TaskState { Initialized, Downloading, Updated, Succeeded, Failed, Error = Failed }

    /// <summary>
    /// Info and Information are one level.
    /// </summary>
    public enum EventLevel { Error, Warning, Information, Info = Information, Verbose, Debug }

    public enum ErrEventID { EVENT_ID_INVALID_ARGUMENT = 1 }
}
