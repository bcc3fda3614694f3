namespace ZalvaVia.JobManager {
    /// <summary>
    /// Job status
    /// </summary>
    public enum JobStatus { init, running, stopped, completed, deleted, error }
}
